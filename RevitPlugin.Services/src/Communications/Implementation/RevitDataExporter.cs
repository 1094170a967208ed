/*
 * Exports any Revit-exportable object by returning the dictionary from that object's own
 * ExportData.
 */
using System.Collections.Generic;

namespace RevitPlugin.Services.Communications.Implementation
{
	/// <summary>
	/// Revit Data exporter
	/// </summary>
	public class RevitDataExporter : IRevitDataExporter<IRevitExportable>
	{
		public Dictionary<string, string> ExportData(IRevitExportable obj)
		{
			return obj.ExportData();
		}
	}
}
