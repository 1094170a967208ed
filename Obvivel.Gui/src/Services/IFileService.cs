/*
 * Exports an object to a text file and imports it back. Each direction has two overloads: one
 * chosen by a known type (wall or ceiling type names) and one by an explicit file name, extension
 * or optional filter.
 */
namespace Obvivel.Gui.Services
{
    public interface IFileService
    {
        bool ExportToTextFile<T>(T obj, ImportExportFileType type) where T : class;
        bool ExportToTextFile<T>(T obj, string fileName, string fileExtension) where T : class;
        T ImportFromTextFile<T>(ImportExportFileType type) where T : class;
        T ImportFromTextFile<T>(string fileExtensionToFilterBy = null) where T : class;
    }

    public enum ImportExportFileType
    {
        WallTypeName,
        CeilingTypeName
    }
}
