using System.Collections.Generic;
using System.IO;
using System.Linq;
using Obvivel.Gui.Models;
using OfficeOpenXml;

namespace Obvivel.Gui.Utilities
{
    /// <summary>
    /// Reads the solutions wizard workbook (Data/Solutions/SolutionsWizard.xlsx). Its first sheet
    /// has a header row: Class, Stories, Framing, ResultsTitle, then one column per recommendation
    /// headed "Type%Advantage" (e.g. "External Wall%Economical") whose cells hold a wall Model.
    /// </summary>
    public static class ExcelHelper
    {
        private const string SolutionsFile = "Data/Solutions/SolutionsWizard.xlsx";
        private const int FirstRecommendationColumn = 5;

        /// <summary>
        /// One row per filled data row; empty recommendation cells are left out.
        /// </summary>
        public static IList<SolutionAnswers> ExtractExcel()
        {
            using (var package = new ExcelPackage(new FileInfo(DirectoryHelper.BIMWizardPath + SolutionsFile)))
            {
                var sheet = package.Workbook.Worksheets.First();
                var columns = sheet.Dimension.End.Column;
                var rows = new List<SolutionAnswers>();
                for (var row = 2; row <= sheet.Dimension.End.Row; row++)
                {
                    if (string.IsNullOrWhiteSpace(sheet.Cells[row, 1].Text))
                        continue;
                    rows.Add(new SolutionAnswers
                    {
                        Class = sheet.Cells[row, 1].Text,
                        Stories = sheet.Cells[row, 2].Text,
                        Framing = sheet.Cells[row, 3].Text,
                        ResultsTitle = sheet.Cells[row, 4].Text,
                        Recommendations = Enumerable.Range(FirstRecommendationColumn, columns - FirstRecommendationColumn + 1)
                            .Where(column => !string.IsNullOrWhiteSpace(sheet.Cells[row, column].Text))
                            .ToDictionary(column => sheet.Cells[1, column].Text, column => sheet.Cells[row, column].Text)
                    });
                }
                return rows;
            }
        }
    }
}
