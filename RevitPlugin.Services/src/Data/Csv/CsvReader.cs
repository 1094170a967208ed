using System.Collections.Generic;
using System.IO;
using LINQtoCSV;
using RevitPlugin.Services.Data.Csv;

namespace RevitPlugin.Services.Data.Csv
{
	/// <summary>
	/// Implements a .csv file reader.
	/// </summary>
	public static class CsvReader
	{
		/// <summary>
		/// Each thread has its own copy of these fields, and each read on it replaces them.
		/// </summary>
		[System.ThreadStatic]
		private static CsvFileDescription _inputFileDescription;

		[System.ThreadStatic]
		private static CsvContext _csvContext;

		/// <summary>
		/// Reads data from a .csv file
		/// </summary>
		/// <typeparam name="TEntity">Return type</typeparam>
		/// <param name="pathToCsv">The full path to the csv</param>
		/// <param name="seperatorChar">Optional seperator character</param>
		/// <param name="firstLineHasColumnNames">True if it includes column names</param>
		public static IEnumerable<TEntity> ReadCsv<TEntity>(string pathToCsv, char seperatorChar = ',', bool firstLineHasColumnNames = false) where TEntity : class, new()
		{
			InitializeCsvParser(seperatorChar, firstLineHasColumnNames);
			// LINQtoCSV reads lazily, so the file is opened and parsed only when the result is
			// enumerated.
			return _csvContext.Read<TEntity>(pathToCsv, _inputFileDescription);
		}

		/// <summary>
		/// Reads data from a .csv file
		/// </summary>
		/// <typeparam name="TEntity">Return type</typeparam>
		/// <param name="streamToCsv">The stream to the .csv file</param>
		/// <param name="seperatorChar">Optional seperator character</param>
		/// <param name="firstLineHasColumnNames">True if it includes column names</param>
		public static IEnumerable<TEntity> ReadCsv<TEntity>(StreamReader streamToCsv, char seperatorChar = ',', bool firstLineHasColumnNames = false) where TEntity : class, new()
		{
			InitializeCsvParser(seperatorChar, firstLineHasColumnNames);
			return _csvContext.Read<TEntity>(streamToCsv, _inputFileDescription);
		}

		/// <summary>
		/// Initializes the reader with the necessary variables
		/// </summary>
		private static void InitializeCsvParser(char seperatorChar, bool firstLineHasColumnNames)
		{
			_inputFileDescription = GetFileDescription(seperatorChar, firstLineHasColumnNames);
			// A fresh context is created on every call.
			_csvContext = new CsvContext();
		}

		/// <summary>
		/// Define the file format of the .csv
		/// </summary>
		/// <param name="seperatorChar">Optional seperator character</param>
		/// <param name="firstLineHasColumnNames">True if it includes column names</param>
		private static CsvFileDescription GetFileDescription(char seperatorChar, bool firstLineHasColumnNames)
		{
			return new CsvFileDescription
			{
				SeparatorChar = seperatorChar,
				FirstLineHasColumnNames = firstLineHasColumnNames,
				EnforceCsvColumnAttribute = !firstLineHasColumnNames
			};
		}
	}
}
