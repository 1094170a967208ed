using System.Collections.Generic;

namespace RevitPlugin.Services.Communications
{
    /// <summary>
    /// Defines an entity that can export it's values for revit
    /// </summary>
	public interface IRevitExportable: IDataExportable<Dictionary<string, string>>
	{
	}

    /// <summary>
    /// Defines an interface for exporting
    /// </summary>
    /// <typeparam name="T">The exported type</typeparam>
    public interface IDataExportable<out T>
    {
        /// <summary>
        /// Exports data as T
        /// </summary>
        T ExportData();
    }
}
