/*
 * Exercises the LiteDB-backed Repository by writing documents with AddDocument or AddDocuments and
 * reading them back through its wall and ceiling queries. Each test starts with emptied Walls,
 * WallFilters and CeilingFilters collections. The tests pin down that marks are compared as
 * strings, that empty or null model names are ignored, and that a missing mark gives an empty
 * document rather than null.
 */
using System.IO;
using System.Linq;
using LiteDB;
using Obvivel.DataAccessLayer;
using Xunit;

namespace Obvivel.Tests
{
	public class RepositoryTests
	{
		private readonly Repository _repository;

		/// <summary>
		/// xUnit builds a new instance for every test, so dropping the three collections here keeps
		/// one test's documents out of the next.
		/// </summary>
		public RepositoryTests()
		{
			TestEnvironment.Init();
			_repository = new Repository();
			_repository.DropCollection("Walls");
			_repository.DropCollection("WallFilters");
			_repository.DropCollection("CeilingFilters");
		}

		/// <summary>
		/// FileName is the model plus ".rfa", so "W2" becomes "W2.rfa", the name
		/// GetSampleWallByName is asked for. Mark is a BsonValue so a test can store it as a string
		/// or a number.
		/// </summary>
		private static BsonDocument Wall(string model, BsonValue mark) => new BsonDocument { ["Model"] = model, ["Mark"] = mark, ["FileName"] = model + ".rfa" };

		[Fact]
		public void AddedDocumentsAreReadBackFromTheFile()
		{
			_repository.AddDocuments(new[] { Wall("W1", "12"), Wall("W2", "13") }, "Walls");
			_repository.AddDocument(new BsonDocument { ["Walldropdownmenuname"] = "Internal Wall", ["Mark"] = "12&13" }, "WallFilters");
			_repository.SetIndexes("Walls", new[] { "Mark", "Model" });

			Assert.True(File.Exists(Path.Combine(TestEnvironment.BimWizardFolder, "Obvivel.Tests.db")));
			// The one document returned here is the filter added to WallFilters; CeilingFilters
			// holds nothing, so the ceiling list is empty.
			Assert.Equal("Internal Wall", _repository.GetWallTypes().Single()["Walldropdownmenuname"].ToString());
			Assert.Empty(_repository.GetCeilingTypes());
			Assert.Equal("W2", _repository.GetSampleWallByName(new[] { "W2.rfa" })["Model"].ToString());
		}

		[Fact]
		public void MarksMatchAsStrings()
		{
			_repository.AddDocuments(new[] { Wall("Text", "12"), Wall("Number", 12) }, "Walls");

			// The integer 12 matches only the wall whose Mark was stored as the string "12"; the
			// wall with the numeric mark 12 is left out.
			Assert.Equal(new[] { "Text" }, _repository.GetWallsByMarks(new[] { 12 }).Select(d => d["Model"].ToString()));
			Assert.Equal("Text", _repository.GetSampleWallByMark(new[] { 12 })["Model"].ToString());
		}

		[Fact]
		public void EmptyModelsAreDropped()
		{
			_repository.AddDocuments(new[] { Wall("", "1"), Wall("W1", "2") }, "Walls");

			// The "" and null entries match nothing, even though a wall with an empty Model is
			// stored, so only "W1" comes back.
			Assert.Equal(new[] { "W1" }, _repository.GetWallsByModels(new[] { "", null, "W1" }).Select(d => d["Model"].ToString()));
			Assert.Empty(_repository.GetWallsByModels(new[] { "" }));
		}

		[Fact]
		public void NoMatchingMarkGivesAnEmptyDocument()
		{
			_repository.AddDocument(Wall("W1", "1"), "Walls");

			// No wall has mark 99, and the result is an empty, non-null BsonDocument.
			var document = _repository.GetSampleWallByMark(new[] { 99 });

			Assert.NotNull(document);
			Assert.Empty(document);
		}
	}
}
