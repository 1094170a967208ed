/*
 * A wall type whose attributes are string entries in the Properties dictionary. Most read-only
 * properties look up one key and return the stored text, or null when the key is absent. A few of
 * them parse, split or filter the value instead. Boundaries keeps further entries separate until
 * ExportData merges them into Properties for export. GenerateName builds a type name from
 * CustomTypeNamePart values, dropping characters that fail IsInvalidNameChar.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Obvivel.DataAccessLayer;
using GalaSoft.MvvmLight;
using System.Collections.Immutable;
using RevitPlugin.Services.Communications;

namespace Obvivel.Gui.Models
{
    public class Wall : ObservableObject, IRevitExportable
    {
        /// <summary>
        /// GenerateName strips these characters in addition to control characters. Editing this
        /// list changes both the generated names and the result of IsInvalidNameChar.
        /// </summary>
        private static readonly char[] _invalidChars = { '\\', ':', '{', '}', '[', ']', '|', ';', '<', '>', '?', '`', '~', '\'' };

        /// <summary>
        /// Both dictionaries start empty, so the lookup properties return their missing-key result
        /// until a caller fills or replaces the dictionaries.
        /// </summary>
        public Wall()
        {
            Properties = new Dictionary<string, string>();
            Boundaries = new Dictionary<string, string>();
        }
        
        /// <summary>
        /// Unlike most lookups, Ref never returns null. A missing key and a stored null both give
        /// the empty string.
        /// </summary>
        public string Ref => Properties.TryGetValue(WallPropertyNames.System, out string value) && value != null ? value : string.Empty;
        /// <summary>
        /// SideOne and SideTwo look up the literal keys "SideOneExternal" and "SideTwoInternal",
        /// which differ from the property names. When tracing data, search for the key text.
        /// </summary>
        public string SideOne => Properties.TryGetValue("SideOneExternal", out string value) ? value : null;
        public string SideTwo => Properties.TryGetValue("SideTwoInternal", out string value) ? value : null;
        public string TopLiningRoof => Properties.TryGetValue(WallPropertyNames.TopLiningRoof, out string value) ? value : null;
        public string BottomLining => Properties.TryGetValue(WallPropertyNames.BottomLining, out string value) ? value : null;
        public string FireRating_ANZRS => Properties.TryGetValue("FireRating_ANZRS", out string value) ? value : null;
        public string TileTexture => Properties.TryGetValue(WallPropertyNames.TileTexture, out string value) ? value : null;
        public string TilePrice => Properties.TryGetValue(WallPropertyNames.TilePrice, out string value) ? value : null;
        public string EarlyFireReaction_ASNZS_3837 => Properties.TryGetValue(WallPropertyNames.EarlyFireReaction_ASNZS_3837, out string value) ? value : null;
        public string StudW => Properties.TryGetValue(WallPropertyNames.StudW, out string value) ? value : null;
        public string AvgRecycledContent => Properties.TryGetValue(WallPropertyNames.AvgRecycledContent, out string value) ? value : null;
        public string MinTotalR_Value => Properties.TryGetValue(WallPropertyNames.MinTotalR_Value, out string value) ? value : null;
        /// <summary>
        /// RecycledContent reads the "Recycle-filter" entry, not the AvgRecycledContent key used
        /// above, so the two properties come from different entries.
        /// </summary>
        public string RecycledContent => Properties.TryGetValue("Recycle-filter", out string value) ? value : null;
        /// <summary>
        /// StudWidth reads the literal "StudW" key, while StudW above reads
        /// WallPropertyNames.StudW. The two agree only if that constant holds the same text.
        /// </summary>
        public string StudWidth => Properties.TryGetValue("StudW", out string value) ? value : null;
        public string Width => Properties.TryGetValue("width", out string value) ? value : null;
        /// <summary>
        /// The value is parsed with double.TryParse under the current culture. A missing key or
        /// unparseable text gives null rather than zero: "600" gives 600.0, and "abc" gives null.
        /// </summary>
        public double? TileL => Properties.TryGetValue(WallPropertyNames.TileL, out string value) && double.TryParse(value, out double tileL) ? tileL : default(double?);
        public string Rw => Properties.TryGetValue("Rw", out string value) ? value : null;
        public string RwCtr => Properties.TryGetValue("RwCtr", out string value) ? value : null;
        public string Acoustic => Properties.TryGetValue(WallPropertyNames.AcousticRating_ANZRS, out string value) ? value : null;
        public string Insulation => Properties.TryGetValue("insul", out string value) ? value : null;
        /// <summary>
        /// MaxWallHeight and MaxWallHeight_NLB read the same key. This one returns an empty stored
        /// string as it is, while MaxWallHeight_NLB turns it into null.
        /// </summary>
        public string MaxWallHeight => Properties.TryGetValue("MaxWallHeight_NLB", out string value) ? value : null;
        /// <summary>
        /// When TypeImage is missing, the interpolation inserts nothing. The result is then the
        /// bare images folder URI rather than null.
        /// </summary>
        public string Image => $"pack://application:,,,/Media/Images/{TryGetValue("TypeImage")}";
        public string Description => Properties.TryGetValue("Description", out string value) ? value : null;
        public string MasonryColumnType => Properties.TryGetValue(WallPropertyNames.MasonryColumnType, out string value) ? value : null;
        public string MasonryType => Properties.TryGetValue("Masonry", out string value) ? value : null;
        public string ColumnType => Properties.TryGetValue(WallPropertyNames.Column, out string value) ? value : null;
        public string BCABuildingClass => Properties.TryGetValue(WallPropertyNames.BCABuildingClass, out string value) ? value : null;
        public string FixingType => Properties.TryGetValue(WallPropertyNames.Fixing, out string value) ? value : null;
        public string MaxWallHeight_NLB => Properties.TryGetValue("MaxWallHeight_NLB", out string value) && !string.IsNullOrEmpty(value) ? value : null;
        /// <summary>
        /// Here and in MaxSpan_MidspanPointLoad an empty stored string becomes null, whereas
        /// MaxSpan returns it as stored.
        /// </summary>
        public string HeightLimitingFactor => Properties.TryGetValue(WallPropertyNames.HeightLimitingFactor, out string value) && !string.IsNullOrEmpty(value) ? value : null;
        public string MaxSpan => Properties.TryGetValue(WallPropertyNames.MaxSpan, out string value) ? value : null;
        public string MaxSpan_MidspanPointLoad => Properties.TryGetValue(WallPropertyNames.MaxSpan_MidspanPointLoad, out string value) && !string.IsNullOrEmpty(value) ? value : null;
        public string EdgeP => Properties.TryGetValue(WallPropertyNames.EdgeP, out string value) ? value : null;
        public string EdgeProfile => Properties.TryGetValue(WallPropertyNames.EdgeProfile, out string value) ? value : null;
        public string LR_Rating => Properties.TryGetValue(WallPropertyNames.LR_Rating, out string value) ? value : null;
        public string BlankOr2 => Properties.TryGetValue(WallPropertyNames.BlankOr2, out string value) ? value : null;
        public string NoAcoustic => Properties.TryGetValue(WallPropertyNames.NoAcoustic, out string value) ? value : null;
        public string RwNRC => Properties.TryGetValue(WallPropertyNames.RwNRC, out string value) ? value : null;
        public string RwCtrCAC => Properties.TryGetValue(WallPropertyNames.RwCtrCAC, out string value) ? value : null;
        public string LnwCICAC => Properties.TryGetValue(WallPropertyNames.LnwCICAC, out string value) ? value : null;
        public string LnwCI => Properties.TryGetValue(WallPropertyNames.LnwCI, out string value) ? value : null;
        public string Model => Properties.TryGetValue(WallPropertyNames.Model, out string value) ? value : null;
        public string RevitFamilyTypeName => Properties.TryGetValue(WallPropertyNames.RevitFamilyTypeName, out string value) ? value : null;
        /// <summary>
        /// The value is split on ';' with no trimming and no removal of empty entries, so "A; B;"
        /// gives "A", " B" and "". A missing key or a null value gives null, not an empty list. A
        /// new array is built on each get, so writes to the returned list never reach Properties.
        /// </summary>
        public IList<string> Products => Properties.TryGetValue(WallPropertyNames.Products, out string value) && value != null ? value.Split(';') : null;
        public string Mark => Properties.TryGetValue(WallPropertyNames.Mark, out string value) ? value : null;
        
        public string AC_Index => Properties.TryGetValue(WallPropertyNames.AC_Index, out string value) ? value : null;
        public string AcousticBasis => Properties.TryGetValue(WallPropertyNames.AcousticBasis, out string value) ? value : null;
        public string AcousticNotes => Properties.TryGetValue(WallPropertyNames.AcousticNotes, out string value) ? value : null;
        public string Brand => Properties.TryGetValue(WallPropertyNames.Brand, out string value) ? value : null;
        public string ASTM_E84_Properties => Properties.TryGetValue(WallPropertyNames.ASTM_E84_Properties, out string value) ? value : null;
        public string Discontinuous => Properties.TryGetValue(WallPropertyNames.Discontinuous, out string value) ? value : null;
        public string ObvivelContact => Properties.TryGetValue(WallPropertyNames.USGBContact, out string value) ? value : null;
        public string RepresentativeFRL => Properties.TryGetValue(WallPropertyNames.RepresentativeFRL, out string value) ? value : null;
        public string FRLBasis => Properties.TryGetValue(WallPropertyNames.FRLBasis, out string value) ? value : null;
        public string AC_Function => Properties.TryGetValue(WallPropertyNames.AC_Function, out string value) ? value : null;
        public string Function => Properties.TryGetValue(WallPropertyNames.Function, out string value) ? value : null;
        public string GECA_GREENTAG_Certification => Properties.TryGetValue(WallPropertyNames.GECA_GREENTAG_Certification, out string value) ? value : null;
        public string GridType => Properties.TryGetValue(WallPropertyNames.GridType, out string value) ? value : null;
        public string ImpactResistantLinings => Properties.TryGetValue(WallPropertyNames.ImpactResistantLinings, out string value) ? value : null;
        public string ISO_5660_Parts_1_2 => Properties.TryGetValue(WallPropertyNames.ISO_5660_Parts_1_2, out string value) ? value : null;
        public string LoadBearingNotes => Properties.TryGetValue(WallPropertyNames.LoadBearingNotes, out string value) ? value : null;
        public string Manufacturer => Properties.TryGetValue(WallPropertyNames.Manufacturer, out string value) ? value : null;
        public string ModifiedIssue_ANZRS => Properties.TryGetValue(WallPropertyNames.ModifiedIssue_ANZRS, out string value) ? value : null;
        public string MoistureResistantLinings => Properties.TryGetValue(WallPropertyNames.MoistureResistantLinings, out string value) ? value : null;
        public string MouldResistantLinings => Properties.TryGetValue(WallPropertyNames.MouldResistantLinings, out string value) ? value : null;
        public string RoofType => Properties.TryGetValue(WallPropertyNames.RoofType, out string value) ? value : null;
        public string StructuralSpacing => Properties.TryGetValue(WallPropertyNames.StructuralSpacing, out string value) ? value : null;
        public string StudBMT => Properties.TryGetValue(WallPropertyNames.StudBMT, out string value) ? value : null;
        public string SystemNotes => Properties.TryGetValue(WallPropertyNames.SystemNotes, out string value) ? value : null;
        public string SystemType => Properties.TryGetValue(WallPropertyNames.SystemType, out string value) ? value : null;
        public string TilePattern => Properties.TryGetValue(WallPropertyNames.TilePattern, out string value) ? value : null;
        public string TileSize => Properties.TryGetValue(WallPropertyNames.TileSize, out string value) ? value : null;
        public string TileWeight => Properties.TryGetValue(WallPropertyNames.TileWeight, out string value) ? value : null;
        public string TrackWidth => Properties.TryGetValue(WallPropertyNames.TrackWidth, out string value) ? value : null;
        public string URL => Properties.TryGetValue(WallPropertyNames.URL, out string value) ? value : null;
        public string VOC_Emissions => Properties.TryGetValue(WallPropertyNames.VOC_Emissions, out string value) ? value : null;
        public string TypeComments => Properties.TryGetValue(WallPropertyNames.TypeComments, out string value) ? value : null;

        /// <summary>
        /// The blocks for 000, 025 and 035 each read Lo and Hi entries for the same four measures.
        /// Each property name matches its WallPropertyNames constant, so a new suffix needs eight
        /// properties and eight constants.
        /// </summary>
        public string InNoTick000Lo => Properties.TryGetValue(WallPropertyNames.InNoTick000Lo, out string value) ? value : null;
        public string InNoTick000Hi => Properties.TryGetValue(WallPropertyNames.InNoTick000Hi, out string value) ? value : null;
        public string InMxSp000Lo => Properties.TryGetValue(WallPropertyNames.InMxSp000Lo, out string value) ? value : null;
        public string InMxSp000Hi => Properties.TryGetValue(WallPropertyNames.InMxSp000Hi, out string value) ? value : null;
        public string InMnT000Lo => Properties.TryGetValue(WallPropertyNames.InMnT000Lo, out string value) ? value : null;
        public string InMnT000Hi => Properties.TryGetValue(WallPropertyNames.InMnT000Hi, out string value) ? value : null;
        public string WallH000Lo => Properties.TryGetValue(WallPropertyNames.WallH000Lo, out string value) ? value : null;
        public string WallH000Hi => Properties.TryGetValue(WallPropertyNames.WallH000Hi, out string value) ? value : null;

        public string InNoTick025Lo => Properties.TryGetValue(WallPropertyNames.InNoTick025Lo, out string value) ? value : null;
        public string InNoTick025Hi => Properties.TryGetValue(WallPropertyNames.InNoTick025Hi, out string value) ? value : null;
        public string InMxSp025Lo => Properties.TryGetValue(WallPropertyNames.InMxSp025Lo, out string value) ? value : null;
        public string InMxSp025Hi => Properties.TryGetValue(WallPropertyNames.InMxSp025Hi, out string value) ? value : null;
        public string InMnT025Lo => Properties.TryGetValue(WallPropertyNames.InMnT025Lo, out string value) ? value : null;
        public string InMnT025Hi => Properties.TryGetValue(WallPropertyNames.InMnT025Hi, out string value) ? value : null;
        public string WallH025Lo => Properties.TryGetValue(WallPropertyNames.WallH025Lo, out string value) ? value : null;
        public string WallH025Hi => Properties.TryGetValue(WallPropertyNames.WallH025Hi, out string value) ? value : null;

        public string InNoTick035Lo => Properties.TryGetValue(WallPropertyNames.InNoTick035Lo, out string value) ? value : null;
        public string InNoTick035Hi => Properties.TryGetValue(WallPropertyNames.InNoTick035Hi, out string value) ? value : null;
        public string InMxSp035Lo => Properties.TryGetValue(WallPropertyNames.InMxSp035Lo, out string value) ? value : null;
        public string InMxSp035Hi => Properties.TryGetValue(WallPropertyNames.InMxSp035Hi, out string value) ? value : null;
        public string InMnT035Lo => Properties.TryGetValue(WallPropertyNames.InMnT035Lo, out string value) ? value : null;
        public string InMnT035Hi => Properties.TryGetValue(WallPropertyNames.InMnT035Hi, out string value) ? value : null;
        public string WallH035Lo => Properties.TryGetValue(WallPropertyNames.WallH035Lo, out string value) ? value : null;
        public string WallH035Hi => Properties.TryGetValue(WallPropertyNames.WallH035Hi, out string value) ? value : null;

        /// <summary>
        /// There are three outcomes. A missing key or a null or whitespace value gives null. Text
        /// that does not parse gives 0, which cannot be told apart from a stored "0". Parseable
        /// text gives its value, for example "2.5" gives 2.5 under a culture that uses '.' as the
        /// decimal separator.
        /// </summary>
        public double? Priority => Properties.TryGetValue(WallPropertyNames.Priority, out string value) && !string.IsNullOrWhiteSpace(value)
            ? double.TryParse(value, out double priority) ? priority : 0d
            : default(double?);

        /// <summary>
        /// These three read short key constants (SWidth, FConfig, FlrType) under longer property
        /// names.
        /// </summary>
        public string SimplifiedStudWidth => Properties.TryGetValue(WallPropertyNames.SWidth, out string value) ? value : null;

        public string FramingConfiguration => Properties.TryGetValue(WallPropertyNames.FConfig, out string value) ? value : null;

        public string FlooringType => Properties.TryGetValue(WallPropertyNames.FlrType, out string value) ? value : null;
        public string Thief => Properties.TryGetValue(WallPropertyNames.Thief, out string value) ? value : null;
        public string FS_Core => Properties.TryGetValue(WallPropertyNames.FS_Core, out string value) ? value : null;
        public string SL_Core => Properties.TryGetValue(WallPropertyNames.SL_Core, out string value) ? value : null;
        /// <summary>
        /// Advantage lives on the object itself rather than in Properties. ExportData therefore
        /// leaves it out, and ShallowCopy copies its current value.
        /// </summary>
        public string Advantage { get; set; }

        /// <summary>
        /// Removes commas, so "1,200" becomes "1200". A missing key or a null value returns null.
        /// </summary>
        public string AC23_Index =>
            Properties.TryGetValue(WallPropertyNames.AC23_Index, out string value)
                ? value?.Replace(",", "")
                : value;

        public string TrueWidth => Properties.TryGetValue("TrueW", out string value) ? value : null;

        /// <summary>
        /// Every lookup property reads this dictionary on each get. Assigning a new dictionary
        /// changes all of them at once, and assigning null makes them throw.
        /// </summary>
        public Dictionary<string,string> Properties { get; set; }
        /// <summary>
        /// The lookup properties do not see these entries until ExportData has copied them into
        /// Properties.
        /// </summary>
        public Dictionary<string,string> Boundaries { get; set; }

        /// <summary>
        /// Each boundary is written into Properties, overwriting any entry with the same key, and
        /// then the Properties dictionary itself is returned. For example, width "90" in Properties
        /// and "92" in Boundaries leaves "92" in both. Export thus changes the wall for good, and
        /// edits to the returned dictionary change this wall too. A repeated call rewrites the same
        /// values.
        /// </summary>
        public Dictionary<string,string> ExportData()
        {
            foreach(var boundary in Boundaries)
            {
                Properties[boundary.Key] = boundary.Value;
            }
            return Properties;
        }

        /// <summary>
        /// Gives access to keys that have no dedicated property. It cannot tell a missing key from
        /// a stored null.
        /// </summary>
        public string TryGetValue(string key)
        {
            return Properties.TryGetValue(key, out string value) ? value : null;
        }

        /// <summary>
        /// Each part's value for this wall is appended in order with no separator. Null values are
        /// skipped, and control characters and _invalidChars are dropped. For example, parts giving
        /// "W:1" and "&lt;A&gt;" yield "W1A". A null parts list returns null, while an empty list
        /// returns the empty string.
        /// </summary>
        public string GenerateName(IEnumerable<CustomTypeNamePart> nameParts)
        {
            if (nameParts == null) { return null; }

            var sb = new StringBuilder();
            foreach (var namePart in nameParts)
            {
                var value = namePart.GetValue(this);
                foreach (var nextChar in value ?? "")
                {
                    if (!IsInvalidNameChar(nextChar))
                    {
                        sb.Append(nextChar);
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// A null name passes null parts, so the result is null.
        /// </summary>
        public string GenerateName(CustomTypeName name)
        {
            return GenerateName(name?.Parts);
        }

        /// <summary>
        /// For example, a tab (a control character) and '?' are invalid, while '/' and '-' are
        /// kept.
        /// </summary>
        public static bool IsInvalidNameChar(char c) => char.IsControl(c) || _invalidChars.Contains(c);

        /// <summary>
        /// The copy shares the same Properties and Boundaries dictionaries, so edits or ExportData
        /// on either wall show through both.
        /// </summary>
        public Wall ShallowCopy()
        {
            return (Wall)MemberwiseClone();
        }
    }
}
