/*
 * Rebuilds a sample LiteDB database from JSON files and prints what the repository's lookups
 * return. BuildSampleDatabase refills three collections, each from its same-named file, and
 * returns the Repository. Main passes that Repository to each lookup and gives every result to
 * Print.
 */
using System;
using System.IO;
using System.Linq;
using LiteDB;
using Obvivel.DataAccessLayer;
using Obvivel.DataAccessLayer.DataTypes;

namespace Obvivel.DataAccessLayer.Example
{
    /// <summary>
    /// Builds the sample database at %ProgramW6432%\BELRITRO\BIMWizard\ from the GUI's sample JSON
    /// (Walls, WallFilters, CeilingFilters), then prints what the repository's lookups return.
    /// </summary>
    public class Program
    {
        static void Main(string[] args)
        {
            // The JSON folder is the first argument, or else a Database folder beside the
            // executable.
            var repository = BuildSampleDatabase(args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Database"));

            Print("GetWallTypes", repository.GetWallTypes(), "Walldropdownmenuname");
            Print("GetCeilingTypes", repository.GetCeilingTypes(), "Walldropdownmenuname");
            Print("GetWallsByMarks(1, 2)", repository.GetWallsByMarks(new[] { 1, 2 }), "Model");
            Print("GetWallsByModels(OBV-EW-01, OBV-CL-01)", repository.GetWallsByModels(new[] { "OBV-EW-01", "OBV-CL-01" }), "Model");
            // The single-document lookups are wrapped in a collection so Print can handle them. A
            // lookup with no match still counts as one document, because it returns an empty
            // Document rather than null.
            Print("GetSampleWallByMark(40)", new DocumentCollection { repository.GetSampleWallByMark(new[] { 40 }) }, "Model");
            Print("GetSampleWallByName(OBV-AT-01)", new DocumentCollection { repository.GetSampleWallByName(new[] { "OBV-AT-01" }) }, "Model");
        }

        /// <summary>
        /// Fills the collections Walls, WallFilters and CeilingFilters anew from the JSON files of
        /// the same names in jsonFolder.
        /// </summary>
        public static Repository BuildSampleDatabase(string jsonFolder)
        {
            // The folder must exist first, because every Repository call opens the database file
            // inside it.
            Directory.CreateDirectory(Path.Combine(Environment.GetEnvironmentVariable("ProgramW6432"), "BELRITRO", "BIMWizard"));

            var repository = new Repository();
            foreach (var collection in new[] { "Walls", "WallFilters", "CeilingFilters" })
            {
                // Dropping first means a rerun replaces the documents instead of duplicating them.
                repository.DropCollection(collection);
                // Each file must hold a JSON array of objects.
                var documents = LiteDB.JsonSerializer.Deserialize(File.ReadAllText(Path.Combine(jsonFolder, collection + ".json"))).AsArray.Select(d => d.AsDocument);
                repository.AddDocuments(documents, collection);
                repository.SetIndexes(collection, new[] { "Mark", "Model", "FileName" });
            }
            return repository;
        }

        private static void Print(string title, DocumentCollection documents, string field)
        {
            Console.WriteLine($"{title}: {documents.Count} document(s)");
            foreach (var document in documents)
                Console.WriteLine($"  {field} = {document[field]}, Mark = {document["Mark"]}");
        }
    }
}
