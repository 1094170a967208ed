/*
 * Builds a one-sheet Excel workbook in memory that describes a single wall or ceiling system, and
 * returns it as bytes. Each kind of system has a map from column header to property selector, and
 * that map decides both the header row and the value row. GenerateExcelProductFile picks the map
 * from the isCeiling flag and the system's Mark, and writes the composite name under the fixed
 * first header. It then writes one column per map entry. Entries with no selector print "---", and
 * blank or "n/a" values print "n/a", so every header has a value beneath it.
 */
using System;
using System.Collections.Generic;
using Obvivel.Gui.Models;
using OfficeOpenXml;

namespace Obvivel.Gui.Services
{
    public class ExcelService : IExcelService
    {
        /// <summary>
        /// Holds one header-to-selector map per kind of system; all three maps take a Wall, so
        /// ceilings are read from the same model type as walls.
        /// </summary>
        private struct ExcelFieldsType
        {
            /// <summary>
            /// Selectors for wall systems; the tile, span, grid and other columns that the ceiling
            /// maps fill are null here.
            /// </summary>
            public Dictionary<string, Func<Wall, string>> Wall;
            /// <summary>
            /// Selectors for ceilings; wall-only columns such as Track Width, Height Limiting
            /// Factor and Max Wall Height are null here.
            /// </summary>
            public Dictionary<string, Func<Wall, string>> Ceiling;
            /// <summary>
            /// Currently maps the same keys to the same selectors as Ceiling, entry for entry, so a
            /// change meant for both ceiling sheets has to be made in both maps.
            /// </summary>
            public Dictionary<string, Func<Wall, string>> AcousticCeiling;
        }

        /// <summary>
        /// Each key is printed verbatim as a row-1 header, and each selector pulls the row-2 value
        /// from the Wall. A null selector marks a column that does not apply to that kind of
        /// system; the entry is kept so the column still appears and shows "---". The maps share
        /// most keys, but Ceiling and AcousticCeiling also carry "Obvivel_Load Bearing System
        /// Type", which Wall lacks, so a wall sheet has one fewer column.
        /// </summary>
        private ExcelFieldsType ExcelFields = new ExcelFieldsType
        {
            Wall = new Dictionary<string, Func<Wall, string>>
            {
                { "Obvivel_Model", x => x.Model },
                { "Obvivel_Acoustic Basis", x => x.AcousticBasis },
                { "Obvivel_Acoustic Notes", x => x.AcousticNotes },
                { "Obvivel_Acoustic Rating", x => x.Acoustic },
                { "Obvivel_ASTM E84 Properties", null },
                { "Obvivel_Avg Recycled Content", null },
                { "Obvivel_Brand", x => x.Brand },
                { "Obvivel_Contact", x => x.ObvivelContact },
                { "Obvivel_Description", x => x.Description },
                { "Obvivel_Discontinuous", x => x.Discontinuous },
                { "Obvivel_Early Fire Reaction ASNZA 3837", null },
                { "Obvivel_Edge Profile", null },
                { "Obvivel_Fire Resistance Level", x => x.FireRating_ANZRS },
                { "Obvivel_FRL Basis", x => x.FRLBasis },
                { "Obvivel_Function", x => x.AC_Function },
                { "Obvivel_GECA Greentag Certification", x => x.GECA_GREENTAG_Certification },
                { "Obvivel_Grid Type", null },
                { "Obvivel_Height Limiting Factor", x => x.HeightLimitingFactor },
                { "Obvivel_Impact Resistant Linings", x => x.ImpactResistantLinings },
                { "Obvivel_ISO 5660 Parts 1 and 2", null },
                { "Obvivel_Load Bearing Notes", x => x.LoadBearingNotes },
                { "Obvivel_LR Rating", null },
                { "Obvivel_Manual Reference", x => x.TypeComments },
                { "Obvivel_Manufacturer", x => x.Manufacturer },
                { "Obvivel_Max Span", null },
                { "Obvivel_Max Span per Midspan Point Load", null },
                { "Obvivel_Max Wall Height - NLB", x => x.MaxWallHeight_NLB },
                { "Obvivel_Min Total R Value", x => x.MinTotalR_Value },
                { "Obvivel_Modified Issue", x => x.ModifiedIssue_ANZRS },
                { "Obvivel_Moisture Resistant Linings", x => x.MoistureResistantLinings },
                { "Obvivel_Mould Resistant Linings", x => x.MouldResistantLinings },
                { "Obvivel_Roof Type", null },
                { "Obvivel_Structural Spacing", x => x.StructuralSpacing },
                { "Obvivel_Stud BMT", x => x.StudBMT },
                { "Obvivel_System", x => x.Ref },
                { "Obvivel_System Notes", x => x.SystemNotes },
                { "Obvivel_System Type", x => x.SystemType },
                { "Obvivel_Tile Pattern", null },
                { "Obvivel_Tile Price", null },
                { "Obvivel_Tile Size", null },
                { "Obvivel_Tile Texture", null },
                { "Obvivel_Tile Weight", null },
                { "Obvivel_Track Width", x => x.TrackWidth },
                { "Obvivel_URL", x => x.URL },
                { "Obvivel_VOC Emissions", null }
            },
            Ceiling = new Dictionary<string, Func<Wall, string>>
            {
                { "Obvivel_Model", x => x.Model },
                { "Obvivel_Acoustic Basis", x => x.AcousticBasis },
                { "Obvivel_Acoustic Notes", x => x.AcousticNotes },
                { "Obvivel_Acoustic Rating", x => x.Acoustic },
                { "Obvivel_ASTM E84 Properties", x => x.ASTM_E84_Properties },
                { "Obvivel_Avg Recycled Content", x => x.AvgRecycledContent },
                { "Obvivel_Brand", x => x.Brand },
                { "Obvivel_Contact", x => x.ObvivelContact },
                { "Obvivel_Description", x => x.Description },
                { "Obvivel_Discontinuous", null },
                { "Obvivel_Early Fire Reaction ASNZA 3837", x => x.EarlyFireReaction_ASNZS_3837 },
                { "Obvivel_Edge Profile", x => x.EdgeProfile },
                { "Obvivel_Fire Resistance Level", x => x.FireRating_ANZRS },
                { "Obvivel_FRL Basis", x => x.FRLBasis },
                { "Obvivel_Function", x => x.AC_Function },
                { "Obvivel_GECA Greentag Certification", x => x.GECA_GREENTAG_Certification },
                { "Obvivel_Grid Type", x => x.GridType },
                { "Obvivel_Height Limiting Factor", null },
                { "Obvivel_Impact Resistant Linings", x => x.ImpactResistantLinings },
                { "Obvivel_ISO 5660 Parts 1 and 2", x => x.ISO_5660_Parts_1_2 },
                { "Obvivel_Load Bearing Notes", null },
                { "Obvivel_Load Bearing System Type", null },
                { "Obvivel_LR Rating", x => x.LR_Rating },
                { "Obvivel_Manual Reference", x => x.TypeComments },
                { "Obvivel_Manufacturer", x => x.Manufacturer },
                { "Obvivel_Max Span", x => x.MaxSpan },
                { "Obvivel_Max Span per Midspan Point Load", x => x.MaxSpan_MidspanPointLoad },
                { "Obvivel_Max Wall Height - NLB", null },
                { "Obvivel_Min Total R Value", x => x.MinTotalR_Value },
                { "Obvivel_Modified Issue", x => x.ModifiedIssue_ANZRS },
                { "Obvivel_Moisture Resistant Linings", x => x.MoistureResistantLinings },
                { "Obvivel_Mould Resistant Linings", x => x.MouldResistantLinings },
                { "Obvivel_Roof Type", x => x.RoofType },
                { "Obvivel_Structural Spacing", x => x.StructuralSpacing },
                { "Obvivel_Stud BMT", x => x.StudBMT },
                { "Obvivel_System", x => x.Ref },
                { "Obvivel_System Notes", x => x.SystemNotes },
                { "Obvivel_System Type", x => x.SystemType },
                { "Obvivel_Tile Pattern", x => x.TilePattern },
                { "Obvivel_Tile Price", x => x.TilePrice },
                { "Obvivel_Tile Size", x => x.TileSize },
                { "Obvivel_Tile Texture", x => x.TileTexture },
                { "Obvivel_Tile Weight", x => x.TileWeight },
                { "Obvivel_Track Width", null },
                { "Obvivel_URL", x => x.URL },
                { "Obvivel_VOC Emissions", x => x.VOC_Emissions }
            },
            AcousticCeiling = new Dictionary<string, Func<Wall, string>>
            {
                { "Obvivel_Model", x => x.Model },
                { "Obvivel_Acoustic Basis", x => x.AcousticBasis },
                { "Obvivel_Acoustic Notes", x => x.AcousticNotes },
                { "Obvivel_Acoustic Rating", x => x.Acoustic },
                { "Obvivel_ASTM E84 Properties", x => x.ASTM_E84_Properties },
                { "Obvivel_Avg Recycled Content", x => x.AvgRecycledContent },
                { "Obvivel_Brand", x => x.Brand },
                { "Obvivel_Contact", x => x.ObvivelContact },
                { "Obvivel_Description", x => x.Description },
                { "Obvivel_Discontinuous", null },
                { "Obvivel_Early Fire Reaction ASNZA 3837", x => x.EarlyFireReaction_ASNZS_3837 },
                { "Obvivel_Edge Profile", x => x.EdgeProfile },
                { "Obvivel_Fire Resistance Level", x => x.FireRating_ANZRS },
                { "Obvivel_FRL Basis", x => x.FRLBasis },
                { "Obvivel_Function", x => x.AC_Function },
                { "Obvivel_GECA Greentag Certification", x => x.GECA_GREENTAG_Certification },
                { "Obvivel_Grid Type", x => x.GridType },
                { "Obvivel_Height Limiting Factor", null },
                { "Obvivel_Impact Resistant Linings", x => x.ImpactResistantLinings },
                { "Obvivel_ISO 5660 Parts 1 and 2", x => x.ISO_5660_Parts_1_2 },
                { "Obvivel_Load Bearing Notes", null },
                { "Obvivel_Load Bearing System Type", null },
                { "Obvivel_LR Rating", x => x.LR_Rating },
                { "Obvivel_Manual Reference", x => x.TypeComments },
                { "Obvivel_Manufacturer", x => x.Manufacturer },
                { "Obvivel_Max Span", x => x.MaxSpan },
                { "Obvivel_Max Span per Midspan Point Load", x => x.MaxSpan_MidspanPointLoad },
                { "Obvivel_Max Wall Height - NLB", null },
                { "Obvivel_Min Total R Value", x => x.MinTotalR_Value },
                { "Obvivel_Modified Issue", x => x.ModifiedIssue_ANZRS },
                { "Obvivel_Moisture Resistant Linings", x => x.MoistureResistantLinings },
                { "Obvivel_Mould Resistant Linings", x => x.MouldResistantLinings },
                { "Obvivel_Roof Type", x => x.RoofType },
                { "Obvivel_Structural Spacing", x => x.StructuralSpacing },
                { "Obvivel_Stud BMT", x => x.StudBMT },
                { "Obvivel_System", x => x.Ref },
                { "Obvivel_System Notes", x => x.SystemNotes },
                { "Obvivel_System Type", x => x.SystemType },
                { "Obvivel_Tile Pattern", x => x.TilePattern },
                { "Obvivel_Tile Price", x => x.TilePrice },
                { "Obvivel_Tile Size", x => x.TileSize },
                { "Obvivel_Tile Texture", x => x.TileTexture },
                { "Obvivel_Tile Weight", x => x.TileWeight },
                { "Obvivel_Track Width", null },
                { "Obvivel_URL", x => x.URL },
                { "Obvivel_VOC Emissions", x => x.VOC_Emissions }
            }
        };


        /// <summary>
        /// wall must be non-null, because its Mark is read for ceilings and every non-null selector
        /// dereferences it. The result is a complete xlsx package held only in memory; nothing is
        /// written to disk.
        /// </summary>
        public byte[] GenerateExcelProductFile(Wall wall, bool isCeiling, string compositeName)
        {
            Dictionary<string, Func<Wall, string>> fields;
            if (isCeiling)
            {
                // Only the exact, case-sensitive marks "37" and "38" are routed to the
                // AcousticCeiling map; a null Mark or a value such as " 37" falls through to
                // Ceiling.
                if (wall.Mark == "37" || wall.Mark == "38")
                {
                    fields = ExcelFields.AcousticCeiling;
                }
                else
                {
                    fields = ExcelFields.Ceiling;
                }
            }
            else
            {
                // When isCeiling is false the wall map is used whatever the Mark is.
                fields = ExcelFields.Wall;
            }

            using (var package = new ExcelPackage())
            {

                // The sheet name is fixed, so each call yields a workbook with one sheet named
                // Products.
                var ws = package.Workbook.Worksheets.Add("Products");

                // EPPlus cells are 1-based, and column 1 is reserved for the composite name, which
                // is why the loop below starts filling at column 2.
                ws.Cells[1, 1].Value = "Building Material / Composite / Profile / Fill";
                ws.Cells[2, 1].Value = compositeName;
                int col = 2;
                // Columns follow the dictionary's enumeration order. A header and its value always
                // share a column because col advances once per entry: the first enumerated entry,
                // Obvivel_Model, lands in B1 with its value in B2, the next in C1 and C2, and so
                // on.
                foreach (var kvp in fields)
                {
                    ws.Cells[1, col].Value = kvp.Key;
                    string value = null;
                    // A null selector means the column does not apply to this kind of system; it
                    // is shown as "---" to set it apart from a value that applies but is missing.
                    if (kvp.Value == null)
                    {
                        value = "---";
                    }
                    else
                    {
                        value = kvp.Value(wall);
                        // Null, empty and whitespace-only results, and "n/a" in any casing such as
                        // "N/A", are all written as lowercase "n/a". Every other value passes
                        // through unchanged, including any surrounding whitespace.
                        if (string.IsNullOrWhiteSpace(value) || value.ToLower() == "n/a")
                        {
                            value = "n/a";
                        }
                    }
                    ws.Cells[2, col].Value = value;
                    col++;
                }

                // Set the first row to bold
                using (ExcelRange rng = ws.Cells[1, 1, 1, 16384])
                {
                    // The range spans the whole first row (16384 is the xlsx column limit), so the
                    // bold style covers however many headers the chosen map adds.
                    rng.Style.Font.Bold = true;
                }

                // Adjust column widths
                ws.Cells.AutoFitColumns(0d);

                // The column auto-fit above runs before serialising, so the fitted widths are
                // saved. The byte array is produced before the using block disposes the package.
                return package.GetAsByteArray();
            }
        }
    }
}
