/*
 * Carries an Archicad element's Obvivel property values as plain strings. Newtonsoft.Json's
 * JsonProperty attribute binds each C# property to a JSON key that keeps the spaces and
 * punctuation a C# name cannot hold. The attribute string, not the property name, is what appears
 * in the JSON. Renaming a property therefore leaves the data format unchanged, while editing an
 * attribute string breaks the match with existing data. ArchicadComposite holds one instance of
 * this class per composite.
 */
using Newtonsoft.Json;

namespace Obvivel.Gui.Models
{
    public class ArchicadElementProperties
    {
        /// <summary>
        /// Every key here carries the same "Obvivel_" prefix. When reading, a JSON key whose
        /// spelling or spacing differs from the attribute string is not bound, and the property
        /// stays null.
        /// </summary>
        [JsonProperty("Obvivel_FRL Basis")]
        public string OBRITRO_FRLBasis { get; set; }
        [JsonProperty("Obvivel_Fire Resistance Level")]
        public string OBRITRO_FireResistanceLevel { get; set; }
        [JsonProperty("Obvivel_Acoustic Rating")]
        public string OBRITRO_AcousticRating { get; set; }
        [JsonProperty("Obvivel_Acoustic Basis")]
        public string OBRITRO_AcousticBasis { get; set; }
        [JsonProperty("Obvivel_Acoustic Notes")]
        public string OBRITRO_AcousticNotes { get; set; }
        [JsonProperty("Obvivel_ASTM E84 Properties")]
        public string OBRITRO_ASTME84Properties { get; set; }
        [JsonProperty("Obvivel_ISO 5660 Parts 1 and 2")]
        public string OBRITRO_ISO5660Parts1and2 { get; set; }
        [JsonProperty("Obvivel_Early Fire Reaction ASNZA 3837")]
        public string OBRITRO_EarlyFireReactionASNZA3837 { get; set; }
        /// <summary>
        /// Values that look numeric, such as this R value, tile weight and price, and the spans,
        /// are still typed as string. Any unit or text in the source therefore passes through
        /// unparsed, and a JSON number is read in as its text.
        /// </summary>
        [JsonProperty("Obvivel_Min Total R Value")]
        public string OBRITRO_MinTotalRValue { get; set; }
        [JsonProperty("Obvivel_LR Rating")]
        public string OBRITRO_LRRating { get; set; }
        [JsonProperty("Obvivel_Model")]
        public string OBRITRO_Model { get; set; }
        [JsonProperty("Obvivel_System")]
        public string OBRITRO_System { get; set; }
        [JsonProperty("Obvivel_Brand")]
        public string OBRITRO_Brand { get; set; }
        [JsonProperty("Obvivel_Description")]
        public string OBRITRO_Description { get; set; }
        [JsonProperty("Obvivel_System Type")]
        public string OBRITRO_SystemType { get; set; }
        [JsonProperty("Obvivel_Tile Size")]
        public string OBRITRO_TileSize { get; set; }
        [JsonProperty("Obvivel_Edge Profile")]
        public string OBRITRO_EdgeProfile { get; set; }
        [JsonProperty("Obvivel_Tile Pattern")]
        public string OBRITRO_TilePattern { get; set; }
        [JsonProperty("Obvivel_Tile Texture")]
        public string OBRITRO_TileTexture { get; set; }
        [JsonProperty("Obvivel_Tile Weight")]
        public string OBRITRO_TileWeight { get; set; }
        [JsonProperty("Obvivel_Tile Price")]
        public string OBRITRO_TilePrice { get; set; }
        [JsonProperty("Obvivel_Manufacturer")]
        public string OBRITRO_Manufacturer { get; set; }
        [JsonProperty("Obvivel_Manual Reference")]
        public string OBRITRO_ManualReference { get; set; }
        [JsonProperty("Obvivel_Impact Resistant Linings")]
        public string OBRITRO_ImpactResistantLinings { get; set; }
        [JsonProperty("Obvivel_Moisture Resistant Linings")]
        public string OBRITRO_MoistureResistantLinings { get; set; }
        [JsonProperty("Obvivel_Mould Resistant Linings")]
        public string OBRITRO_MouldResistantLinings { get; set; }
        /// <summary>
        /// Stored as an ordinary string, with no format check on the value.
        /// </summary>
        [JsonProperty("Obvivel_URL")]
        public string OBRITRO_URL { get; set; }
        [JsonProperty("Obvivel_Contact")]
        public string OBRITRO_Contact { get; set; }
        [JsonProperty("Obvivel_Modified Issue")]
        public string OBRITRO_ModifiedIssue { get; set; }
        [JsonProperty("Obvivel_Function")]
        public string OBRITRO_Function { get; set; }
        [JsonProperty("Obvivel_Discontinuous")]
        public string OBRITRO_Discontinuous { get; set; }
        [JsonProperty("Obvivel_Stud BMT")]
        public string OBRITRO_StudBMT { get; set; }
        [JsonProperty("Obvivel_Structural Spacing")]
        public string OBRITRO_StructuralSpacing { get; set; }
        [JsonProperty("Obvivel_Roof Type")]
        public string OBRITRO_RoofType { get; set; }
        [JsonProperty("Obvivel_Grid Type")]
        public string OBRITRO_GridType { get; set; }
        [JsonProperty("Obvivel_Track Width")]
        public string OBRITRO_TrackWidth { get; set; }
        [JsonProperty("Obvivel_GECA Greentag Certification")]
        public string OBRITRO_GECAGreentagCertification { get; set; }
        [JsonProperty("Obvivel_VOC Emissions")]
        public string OBRITRO_VOCEmissions { get; set; }
        [JsonProperty("Obvivel_Avg Recycled Content")]
        public string OBRITRO_AvgRecycledContent { get; set; }
        /// <summary>
        /// The JSON key includes " - NLB" with spaces and a hyphen, which the property name drops.
        /// Keep the attribute string exactly as written, or the value will not bind.
        /// </summary>
        [JsonProperty("Obvivel_Max Wall Height - NLB")]
        public string OBRITRO_MaxWallHeightNLB { get; set; }
        [JsonProperty("Obvivel_Height Limiting Factor")]
        public string OBRITRO_HeightLimitingFactor { get; set; }
        [JsonProperty("Obvivel_Load Bearing Notes")]
        public string OBRITRO_LoadBearingNotes { get; set; }
        [JsonProperty("Obvivel_Max Span")]
        public string OBRITRO_MaxSpan { get; set; }
        [JsonProperty("Obvivel_Max Span per Midspan Point Load")]
        public string OBRITRO_MaxSpanperMidspanPointLoad { get; set; }
        /// <summary>
        /// By default Newtonsoft.Json ignores JSON keys that match no property. A new Obvivel
        /// property therefore needs its own property and attribute here, or it is dropped on read.
        /// </summary>
        [JsonProperty("Obvivel_System Notes")]
        public string OBRITRO_SystemNotes { get; set; }
    }
}
