/*
 * Reads and writes the application's user settings through the generated Settings.Default object.
 * Each Update method copies one value in and saves at once, so nothing waits for a later save
 * call.
 */
using System;
using System.Reflection;
using Obvivel.Gui.Models;
using Obvivel.Gui.Properties;

namespace Obvivel.Gui.Services
{
    public class SettingsService: ISettingsService
    {
        public CustomTypeName GetWallNameFields()
        {
            return Settings.Default.WallNameFields;
        }

        public CustomTypeName GetCeilingNameFields()
        {
            return Settings.Default.CeilingNameFields;
        }

        /// <summary>
        /// Returns a new snapshot object. Later Update calls do not change one already handed out.
        /// </summary>
        public GeneralSettings GetGeneralSettings()
        {
            return new GeneralSettings()
            {
                IsAutoMinimized = Settings.Default.IsAutoMinimize,
                ShowHelpOnStartup = Settings.Default.ShowHelpOnStartup,
                IsUpgrade = Settings.Default.IsUpgrade,
                ShowExportButton = Settings.Default.ShowExportButton
            };
        }

        /// <summary>
        /// ApplicationSettingsBase.Upgrade migrates user settings stored by an earlier
        /// installation. IsUpgrade is then cleared and saved, so GetGeneralSettings reports false
        /// from then on.
        /// </summary>
        public void SaveUpdate()
        {
            var ver = Assembly.GetEntryAssembly().GetName().Version.ToString();
            Settings.Default.Upgrade();
            Settings.Default.IsUpgrade = false;
            Settings.Default.Save();
        }

        /// <summary>
        /// Only IsAutoMinimized is read from the passed settings; its other fields are ignored.
        /// </summary>
        public void UpdateAutoMinimizeField(GeneralSettings generalSettings)
        {
            Settings.Default.IsAutoMinimize = generalSettings.IsAutoMinimized;
            Settings.Default.Save();
        }

        public void UpdateShowHelpOnStartupField(bool showHelpOnStartup)
        {
            Settings.Default.ShowHelpOnStartup = showHelpOnStartup;
            Settings.Default.Save();
        }

        public void UpdateShowExportButton(GeneralSettings generalSettings)
        {
            Settings.Default.ShowExportButton = generalSettings.ShowExportButton;
            Settings.Default.Save();
        }

        public void UpdateWallNameFields(CustomTypeName nameFields)
        {
            Settings.Default.WallNameFields = nameFields;
            Settings.Default.Save();
        }

        public void UpdateCeilingNameFields(CustomTypeName nameFields)
        {
            Settings.Default.CeilingNameFields = nameFields;
            Settings.Default.Save();
        }
    }
}
