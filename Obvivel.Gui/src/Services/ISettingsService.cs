/*
 * Reads and updates user settings: custom type-name fields for walls and for ceilings, and general
 * settings such as auto-minimize, showing help on startup and showing the export button, plus a
 * separate SaveUpdate call.
 */
using Obvivel.Gui.Models;


namespace Obvivel.Gui.Services
{
    public interface ISettingsService
    {
        CustomTypeName GetWallNameFields();
        CustomTypeName GetCeilingNameFields();
        GeneralSettings GetGeneralSettings();
        void UpdateWallNameFields(CustomTypeName nameFields);
        void UpdateCeilingNameFields(CustomTypeName nameFields);
        void UpdateAutoMinimizeField(GeneralSettings generalSettings);
        void UpdateShowHelpOnStartupField(bool showHelpOnStartup);
        void UpdateShowExportButton(GeneralSettings generalSettings);
        void SaveUpdate();
    }
}
