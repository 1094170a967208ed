using System.Collections.Generic;

namespace RevitPlugin.Services.Communications
{
	/// <summary>
	/// Determines how revit data is exported
	/// </summary>
	public interface IRevitDataExporter<in TIn> : IDataExporter<Dictionary<string, string>, TIn> where TIn : IRevitExportable
		{ }

	/// <summary>
	/// Defines a Data Exporter that handles the conversion of any Exportable object to the desired export format
	/// </summary>
	/// <typeparam name="TOut">The export result</typeparam>
	/// <typeparam name="TExportable">The object type to be parsed</typeparam>
	public interface IDataExporter<out TOut, in TExportable> where TExportable : IDataExportable<TOut>
	{
		/// <summary>
		/// Exports as the TOut object
		/// </summary>
		/// <param name="obj">The expotable object to export</param>
		/// <returns>The exported value</returns>
		TOut ExportData(TExportable obj);
	}
}
