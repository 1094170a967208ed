/*
 * Holds the field names that wall and ceiling documents are read and written by, as plain strings
 * with no logic or instance state. Members either are constants or are static fields that are not
 * readonly. A reassigned static field changes the key for every reader in the process from then
 * on. C# copies a constant's value into each assembly that uses it at compile time, so changing a
 * constant only takes effect in assemblies that are rebuilt.
 */
namespace Obvivel.DataAccessLayer
{
    /// <summary>
    /// Field names used as keys in wall and ceiling documents; a value must equal the stored field
    /// name exactly, including case.
    /// </summary>
    public class WallPropertyNames
    {
        public const string SheetNumber = "SheetNumber";
        /// <summary>
        /// The stored name carries the "External" suffix that the field name drops, so this key and
        /// SideTwo below differ only by that tail.
        /// </summary>
        public const string SideOne = "SideOneExternal";
        public const string SideTwo = "SideTwoInternal";
        /// <summary>
        /// StudWidth and StudW share the value "StudW", so both names read the same field.
        /// </summary>
        public const string StudWidth = "StudW";
        /// <summary>
        /// The stored spelling capitalises "NRC", so a lookup built from the field name's casing
        /// would miss it.
        /// </summary>
        public const string RwNrc = "RwNRC";
        public const string RwCtr = "RwCtr";
        /// <summary>
        /// This name and Width below are lower case in the stored data, and "insul" is shortened,
        /// so neither can be derived from its field name.
        /// </summary>
        public const string Insulation = "insul";
        public const string Width = "width";
        public const string FireRating_ANZRS = "FireRating_ANZRS";
        public const string Masonry = "Masonry";
        public const string TypeImage = "TypeImage";
        public const string Description = "Description";
        /// <summary>
        /// MaxWallHeight and MaxWallHeight_NLB both map to "MaxWallHeight_NLB".
        /// </summary>
        public const string MaxWallHeight = "MaxWallHeight_NLB";
        public const string Boundaries = "Boundaries";
        public const string Layers = "Layers";
        /// <summary>
        /// The stored name contains a hyphen, which a C# identifier cannot hold, so this constant
        /// is the only way to spell the key in code.
        /// </summary>
        public const string Recyclefilter = "Recycle-filter";
        public const string MaxWallHeight_NLB = "MaxWallHeight_NLB";
        /// <summary>
        /// The key is the short "TrueW", not "TrueWidth", and it is separate from the "width" key
        /// above.
        /// </summary>
        public const string TrueWidth = "TrueW";
        /// <summary>
        /// From here on the names are static fields rather than constants, so they can be
        /// reassigned at run time and cannot be used where a constant is required.
        /// </summary>
        public static string System = "System";
        public static string MasonryColumnType = "MasonryColumnType";
        public static string Fixing = "Fixing";
        public static string Column = "Column";
        /// <summary>
        /// "EdgeP" and "EdgeProfile" below are two different keys, so each reads its own field
        /// despite the similar names.
        /// </summary>
        public static string EdgeP = "EdgeP";
        public static string EdgeProfile = "EdgeProfile";
        public static string Texture = "Texture";
        public static string TilePrice = "TilePrice";
        public static string EarlyFireReaction_ASNZS_3837 = "EarlyFireReaction_ASNZS_3837";
        /// <summary>
        /// The field name adds "Roof", but the stored key is just "TopLining".
        /// </summary>
        public static string TopLiningRoof = "TopLining";
        public static string BottomLining = "BottomLining";
        public static string TileTexture = "TileTexture";
        public static string MinTotalR_Value = "MinTotalR_Value";
        public static string AvgRecycledContent = "AvgRecycledContent";
        public static string AcousticRating_ANZRS = "AcousticRating_ANZRS";
        public static string AcousticBasis = "AcousticBasis";
        public static string AcousticNotes = "AcousticNotes";
        /// <summary>
        /// This static field holds the same text as the constant StudWidth, but it can be
        /// reassigned, and then the two would read different fields.
        /// </summary>
        public static string StudW = "StudW";
        public static string SWidth = "SWidth";
        public static string FConfig = "FConfig";
        public static string FlrType = "FlrType";
        public static string Model = "Model";
        public static string RevitFamilyTypeName = "RevitFamilyTypeName";
        public static string Mark = "Mark";
        /// <summary>
        /// This key is separate from "AC23_Index" at the end of the class, and each one reads only
        /// its own field.
        /// </summary>
        public static string AC_Index = "AC_Index";
        public static string Brand = "Brand";
        public static string ASTM_E84_Properties = "ASTM_E84_Properties";
        public static string Discontinuous = "Discontinuous";
        public static string USGBContact = "USGBContact";
        public static string RepresentativeFRL = "RepresentativeFRL";
        public static string FRLBasis = "FRLBasis";
        public static string AC_Function = "AC_Function";
        public static string Function = "Function";
        public static string GECA_GREENTAG_Certification = "GECA_GREENTAG_Certification";
        public static string GridType = "GridType";
        public static string ImpactResistantLinings = "ImpactResistantLinings";
        public static string ISO_5660_Parts_1_2 = "ISO_5660_Parts_1_2";
        public static string LoadBearingNotes = "LoadBearingNotes";
        public static string Manufacturer = "Manufacturer";
        public static string ModifiedIssue_ANZRS = "ModifiedIssue_ANZRS";
        public static string MoistureResistantLinings = "MoistureResistantLinings";
        public static string MouldResistantLinings = "MouldResistantLinings";
        public static string RoofType = "RoofType";
        public static string StructuralSpacing = "StructuralSpacing";
        public static string StudBMT = "StudBMT";
        public static string SystemNotes = "SystemNotes";
        public static string SystemType = "SystemType";
        public static string TilePattern = "TilePattern";
        public static string TileSize = "TileSize";
        public static string TileWeight = "TileWeight";
        public static string TrackWidth = "TrackWidth";
        public static string URL = "URL";
        public static string VOC_Emissions = "VOC_Emissions";
        public static string TypeComments = "TypeComments";
        public static string BCABuildingClass = "BCABuildingClass";
        public static string TileL = "TileL";        
        /// <summary>
        /// "AcousticR" is its own key and does not alias AcousticRating_ANZRS.
        /// </summary>
        public static string AcousticR = "AcousticR";
        public static string LR_Rating = "LR_Rating";
        public static string HeightLimitingFactor = "HeightLimitingFactor";
        public static string MaxSpan = "MaxSpan";
        public static string BlankOr2 = "BlankOr2";
        public static string MaxSpan_MidspanPointLoad = "MaxSpan_MidspanPointLoad";
        /// <summary>
        /// From here, the names are built from a prefix (InMxSp, InMnT or WallH), a digit group
        /// (000, 025 or 035) and a Lo or Hi suffix. Each digit group has all six combinations, so a
        /// new group needs six new entries to keep the set complete.
        /// </summary>
        public static string InMxSp000Hi = "InMxSp000Hi";
        public static string InMxSp000Lo = "InMxSp000Lo";
        public static string InMnT000Lo = "InMnT000Lo";
        public static string InMnT000Hi = "InMnT000Hi";
        public static string WallH000Lo = "WallH000Lo";
        public static string WallH000Hi = "WallH000Hi";
        public static string InMxSp025Lo = "InMxSp025Lo";
        public static string InMxSp025Hi = "InMxSp025Hi";
        public static string InMnT025Lo = "InMnT025Lo";
        public static string InMnT025Hi = "InMnT025Hi";
        public static string WallH025Lo = "WallH025Lo";
        public static string WallH025Hi = "WallH025Hi";
        public static string InMxSp035Lo = "InMxSp035Lo";
        public static string InMxSp035Hi = "InMxSp035Hi";
        public static string InMnT035Lo = "InMnT035Lo";
        public static string InMnT035Hi = "InMnT035Hi";
        public static string WallH035Lo = "WallH035Lo";
        public static string WallH035Hi = "WallH035Hi";
        public static string NoAcoustic = "NoAcoustic";
        /// <summary>
        /// RwNRC has the same value as the constant RwNrc above.
        /// </summary>
        public static string RwNRC = "RwNRC";
        /// <summary>
        /// "RwCtrCAC" is a separate key from the constant RwCtr, and LnwCICAC likewise differs from
        /// LnwCI.
        /// </summary>
        public static string RwCtrCAC = "RwCtrCAC";
        public static string LnwCICAC = "LnwCICAC";
        public static string LnwCI = "LnwCI";
        /// <summary>
        /// The stored name is "FireRatingnonload", with a lower-case tail, unlike the field name.
        /// </summary>
        public static string FireRatingNonLoad = "FireRatingnonload";
        /// <summary>
        /// "FireRating" is a separate key from "FireRatingnonload" above and from
        /// "FireRating_ANZRS".
        /// </summary>
        public static string FireRating = "FireRating";

        /// <summary>
        /// These six use the same digit groups and Lo or Hi suffixes as the InMxSp, InMnT and WallH
        /// names above, with InNoTick as the prefix.
        /// </summary>
        public static string InNoTick000Lo = "InNoTick000Lo";
        public static string InNoTick000Hi = "InNoTick000Hi";
        public static string InNoTick025Lo = "InNoTick025Lo";
        public static string InNoTick025Hi = "InNoTick025Hi";
        public static string InNoTick035Lo = "InNoTick035Lo";
        public static string InNoTick035Hi = "InNoTick035Hi";

        public static string Priority = "Priority";
        public static string Products = "Products";
        public static string Thief = "Thief";

        /// <summary>
        /// These two names are upper case in the stored data.
        /// </summary>
        public static string FS_Core = "FS_CORE";
        public static string SL_Core = "SL_CORE";
        /// <summary>
        /// This name is mixed case and not upper case like the two before it.
        /// </summary>
        public static string AC23_Index = "AC23_Index";
    }
}
