/*
 * Reads the solutions workbook from the shipped data and checks each row's class, stories, framing
 * and title, and that only filled recommendations appear, keyed by a name that contains "%".
 */
using System.Linq;
using Obvivel.Gui.Utilities;
using Xunit;

namespace Obvivel.Tests.Gui
{
	public class SolutionsWorkbookTests
	{
		public SolutionsWorkbookTests()
		{
			GuiData.Init();
		}

		[Fact]
		public void EachRowGivesItsAnswersAndTheModelsOfItsFilledRecommendations()
		{
			var rows = ExcelHelper.ExtractExcel();

			Assert.Equal(new[] { "1", "1", "2", "2", "5", "5", "5" }, rows.Select(r => r.Class));
			// The fifth row is the first of the class 5 rows.
			var offices = rows[4];
			Assert.Equal(("1", "Steel"), (offices.Stories, offices.Framing));
			Assert.Equal("Class 5 offices of one level with steel framing", offices.ResultsTitle);
			Assert.Equal("OBV-EW-01", offices.Recommendations["External Wall%Recommended"]);
			// An empty recommendation cell adds no key.
			Assert.False(offices.Recommendations.ContainsKey("Internal Wall%Economical"));
			Assert.All(rows.SelectMany(r => r.Recommendations.Keys), key => Assert.Contains("%", key));
		}
	}
}
