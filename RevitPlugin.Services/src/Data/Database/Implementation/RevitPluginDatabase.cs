/*
 * Holds one SQL Server Compact connection, which is opened on first access to GetInstance and
 * stays open until Dispose.
 */
using System;
using System.Data.SqlServerCe;

namespace RevitPlugin.Services.Data.Database.Implementation
{
	internal class RevitPluginDatabase : IDisposable, IRevitPluginDatabase
	{
		private string ConnectionString { get; set; }

		private SqlCeConnection _connection;

		public SqlCeConnection GetInstance { get { return _connection ?? (_connection = OpenNewConnection(ConnectionString)); } }

		public RevitPluginDatabase(string connectionString)
		{
			ConnectionString = connectionString;
		}

		public void Dispose()
		{
			_connection?.Dispose();
		}

		private SqlCeConnection OpenNewConnection(string connectionString)
		{
			var connection = new SqlCeConnection(connectionString);
			// If Open throws, the unopened connection is disposed and the field stays null, so the
			// next GetInstance tries again.
			try
			{
				connection.Open();
			}
			catch
			{
				connection.Dispose();
				throw;
			}
			return connection;
		}
	}
}
