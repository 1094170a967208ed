/*
 * Exposes one SQL Server Compact connection for the plugin database.
 */
using System.Data.SqlServerCe;

namespace RevitPlugin.Services.Data.Database
{
	public interface IRevitPluginDatabase
	{
		SqlCeConnection GetInstance { get; }
    }
}
