/*
 * Turns element records read from a LiteDB store into RevitElement objects, each with a parameter
 * map and an ordered list of wall layers. The two element converters take either a BsonDocument or
 * a plain dictionary. They copy every non-boundary field into ParameterList as text and pass one
 * JSON boundary blob to ConvertRawJsonToRevitEleLayer. That method flattens the Exterior, Core and
 * Interior groups into numbered layers. The Mark field picks Wall or Ceiling through
 * GetBsonEleType, and two further public methods build single layers from JSON that names its own
 * boundary, using ConvertStringToBoundaryName.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LiteDB;
using Newtonsoft.Json;

namespace Obvivel.Revit2020.Worker.ReadDB
{
    public class Program
    {
        /// <summary>
        /// Any key that parses as an integer holds a boundary JSON blob, and every other key,
        /// including RevitFamilyTypeName, Model and Mark, is also kept as a parameter. If several
        /// integer keys exist, each one replaces the previous blob, so only the last one read is
        /// turned into layers.
        /// </summary>
        public static RevitElement ConvertRawDbObjectToRevitElement(BsonDocument bsonDoc)
        {
            var revitElement = new RevitElement();
            revitElement.RevitFamilyTypeName = bsonDoc["RevitFamilyTypeName"].ToString();
            revitElement.SystemName = bsonDoc["Model"].ToString();
            // Mark must be numeric text, or Convert.ToInt32 inside GetBsonEleType throws a
            // FormatException.
            revitElement.RevitElementType = GetBsonEleType(bsonDoc["Mark"].ToString());
            var parameters = new Dictionary<string, string>();

            var boundaryWithValues = new Dictionary<string, Dictionary<string, Dictionary<string, string>>>();
            foreach (var key in bsonDoc.Keys)
            {
                int layerNumber = -1;
                // The -1 check matters only for a key that is literally "-1", which TryParse
                // accepts, so that key falls through to the parameter list. For example, key "0"
                // goes to boundaries and key "Model" goes to parameters.
                if (int.TryParse(key,out layerNumber) && layerNumber != -1)
                {
                    boundaryWithValues = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, Dictionary<string, string>>>>(bsonDoc[key].ToString());
                }
                else
                {
                    // add all the other values to the RevitElement
                    parameters.Add(key, bsonDoc[key].ToString());
                }
            }
            
            // deal with boundaries
            List<RevitElementLayer> layers = new List<RevitElementLayer>();
            // An element without boundary JSON, or with an empty JSON object, ends up with an
            // empty but non-null LayerList.
            if (boundaryWithValues.Any())
            {
                layers = ConvertRawJsonToRevitEleLayer(boundaryWithValues);
            }

            revitElement.LayerList = layers;
            revitElement.ParameterList = parameters;
            return revitElement;
        }
        
        /// <summary>
        /// Layer numbers come from one counter shared across all boundary groups, so they never
        /// restart. An Exterior group with two layers followed by a Core group with one gives
        /// numbers 0, 1 and 2, in the enumeration order of the deserialized dictionaries.
        /// </summary>
        private static List<RevitElementLayer> ConvertRawJsonToRevitEleLayer(Dictionary<string, Dictionary<string, Dictionary<string, string>>> boundaries)
        {
            var revitElmLayers = new List<RevitElementLayer>();
            int counter = 0;
            foreach (var item in boundaries) // boundaries: Exterior, Core, Interior
            {
                // get the Wall boundary layer
                RevitData.WallBoundaryLayer wallBoundaryLayer;
                // Boundary names match ignoring case, so "exterior" and "CORE" are recognised. Any
                // other key still yields layers, tagged None.
                if (RevitData.WallBoundaryLayer.Exterior.ToString().Equals(item.Key,StringComparison.InvariantCultureIgnoreCase))
                {
                    wallBoundaryLayer = RevitData.WallBoundaryLayer.Exterior;
                }else if (RevitData.WallBoundaryLayer.Core.ToString().Equals(item.Key,StringComparison.InvariantCultureIgnoreCase))
                {
                    wallBoundaryLayer = RevitData.WallBoundaryLayer.Core;
                }else if (RevitData.WallBoundaryLayer.Interior.ToString().Equals(item.Key,StringComparison.InvariantCultureIgnoreCase))
                {
                    wallBoundaryLayer = RevitData.WallBoundaryLayer.Interior;
                }
                else
                {
                    wallBoundaryLayer = RevitData.WallBoundaryLayer.None;
                }
                    
                // item - is layers with key, value properties
                foreach (var entry in item.Value) // each boundary < Layer Name, key value>
                {
                    var newRevitEle = new RevitElementLayer();
                    newRevitEle.WallBoundaryLayer = wallBoundaryLayer;
                    newRevitEle.Thickness = 0;
                    newRevitEle.LayerName = entry.Key;
                    // Membrane layers are recognised by name alone, ignoring case, and they keep
                    // thickness 0 because the Thickness branch below skips them.
                    if (entry.Key.Equals("weatherproof wrap", StringComparison.InvariantCultureIgnoreCase) ||
                        entry.Key.Equals("insulation", StringComparison.InvariantCultureIgnoreCase))
                    {
                        newRevitEle.IsLayerMembraneLayer= true;
                        newRevitEle.Thickness = 0;
                    }
                    else
                    {
                        newRevitEle.IsLayerMembraneLayer = false;
                    }
                        
                    Dictionary<string, string> layerProperties = new Dictionary<string, string>();
                    // This looks up the same key that is being enumerated, so layerProperties ends
                    // up equal to entry.Value.
                    item.Value.TryGetValue(entry.Key, out layerProperties);

                    // Process each Layer properties
                    foreach (var prop in layerProperties)
                    {
                        // Property names here are case-sensitive. Keys other than Function,
                        // Material and Thickness are ignored, and a missing Function or Material
                        // leaves that field null.
                        if (prop.Key == "Function")
                        {
                            newRevitEle.Function = prop.Value;
                        }else if (prop.Key == "Material")
                        {
                            newRevitEle.Material = prop.Value;
                        }else if (!newRevitEle.IsLayerMembraneLayer && prop.Key == "Thickness")
                        {
                            newRevitEle.Thickness = Convert.ToDouble(prop.Value);
                        }
                    }
                    
                    newRevitEle.LayerNumber = counter;
                    // The stored layer is a separate object built from newRevitEle's values.
                    revitElmLayers.Add(new RevitElementLayer()
                    {
                        Function = newRevitEle.Function,
                        Material = newRevitEle.Material,
                        Thickness = newRevitEle.Thickness,
                        IsLayerMembraneLayer = newRevitEle.IsLayerMembraneLayer,
                        LayerNumber = newRevitEle.LayerNumber,
                        LayerName = newRevitEle.LayerName,
                        WallBoundaryLayer = newRevitEle.WallBoundaryLayer
                    });
                    counter ++;
                }

            }
            return revitElmLayers;
        }
        /// <summary>
        /// Follows the same flow as ConvertRawDbObjectToRevitElement, except that the boundary blob
        /// sits under a key named Boundaries, matched ignoring case. Every other key, numeric ones
        /// included, becomes a parameter. A missing RevitFamilyTypeName, Model or Mark key throws
        /// KeyNotFoundException from the dictionary indexer, and a null value throws on ToString.
        /// </summary>
        public static RevitElement ConvertDbObjectToRevitElement(Dictionary<string, object> bsonDoc)
        {
            var revitElement = new RevitElement();
            revitElement.RevitFamilyTypeName = bsonDoc["RevitFamilyTypeName"].ToString();
            revitElement.SystemName = bsonDoc["Model"].ToString();
            revitElement.RevitElementType = GetBsonEleType(bsonDoc["Mark"].ToString());
            var parameters = new Dictionary<string, string>();

            var boundaryWithValues = new Dictionary<string, Dictionary<string, Dictionary<string, string>>>();
            foreach (var key in bsonDoc.Keys)
            {
                if (key.Equals("Boundaries",StringComparison.InvariantCultureIgnoreCase))
                {
                    boundaryWithValues = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, Dictionary<string, string>>>>(bsonDoc[key].ToString());
                }
                else
                {
                    // add all the other values to the RevitElement
                    parameters.Add(key, bsonDoc[key].ToString());
                }
            }
            
            // deal with boundaries
            List<RevitElementLayer> layers = new List<RevitElementLayer>();
            if (boundaryWithValues.Any())
            {
                layers = ConvertRawJsonToRevitEleLayer(boundaryWithValues);
            }

            revitElement.LayerList = layers;
            revitElement.ParameterList = parameters;
            return revitElement;
        }

        /// <summary>
        /// Marks up to 28, including zero and negatives, and marks 39 to 42 map to Wall. Everything
        /// else, such as 29 or 43, maps to Ceiling.
        /// </summary>
        private static RevitData.RevitElementType GetBsonEleType(string mark)
        {
            var markNumber = Convert.ToInt32(mark);
            switch (markNumber)
            {
                case <=28:
                case 39:
                case 40:
                case 41:
                case 42:
                    return RevitData.RevitElementType.Wall;
                default:
                    return RevitData.RevitElementType.Ceiling;
            }
        }
        /// <summary>
        /// Reads one layer whose value is a JSON object carrying its own layerName, BoundaryName,
        /// Function, Material, IsLayerMembraneLayer and Thickness, and stamps it with the caller's
        /// number. Without an IsLayerMembraneLayer entry the method returns null, so callers must
        /// check the result.
        /// </summary>
        public static RevitElementLayer ConvertRawBsonToRevitEleLayer(KeyValuePair<string, BsonValue> layerBson, int number)
        {
            var revitElmLayer = new RevitElementLayer();
            var layerProperties =  JsonConvert.DeserializeObject<Dictionary<string, object>>(layerBson.Value.ToString());
            layerProperties.TryGetValue("IsLayerMembraneLayer", out var propertyValue);
            if (propertyValue != null)
            {
                var membraneStatus = propertyValue.ToString();
                propertyValue = null;
                layerProperties.TryGetValue("layerName", out propertyValue);
                // Once IsLayerMembraneLayer is present, a missing layerName, BoundaryName,
                // Function or Material leaves propertyValue null, and ToString then throws a
                // NullReferenceException.
                revitElmLayer.LayerName = propertyValue.ToString();
                
                propertyValue = null;
                layerProperties.TryGetValue("BoundaryName", out propertyValue);
                revitElmLayer.WallBoundaryLayer = ConvertStringToBoundaryName(propertyValue.ToString());
                
                propertyValue= null;
                layerProperties.TryGetValue("Function", out propertyValue);
                revitElmLayer.Function = propertyValue.ToString();
                
                propertyValue= null;
                layerProperties.TryGetValue("Material", out propertyValue);
                revitElmLayer.Material = propertyValue.ToString();
                
                propertyValue= null;
                layerProperties.TryGetValue("Function", out propertyValue);
                revitElmLayer.Function = propertyValue.ToString();
                
                // Json.NET reads a JSON boolean as a boxed bool, whose ToString gives "True" or
                // "False". A string value in another casing, such as "true", matches neither case
                // and leaves the layer non-membrane with thickness 0.
                switch (membraneStatus)
                {
                    case "True":
                        revitElmLayer.IsLayerMembraneLayer = true;
                        revitElmLayer.Thickness = 0;
                        break;
                    case "False":
                        revitElmLayer.IsLayerMembraneLayer = false;
                        layerProperties.TryGetValue("Thickness", out var thickness);
                        revitElmLayer.Thickness = Convert.ToDouble(thickness);
                        break;
                }

                revitElmLayer.LayerNumber = number;
            }
            else
            {
                return null;
            }

            return revitElmLayer;
        }
        /// <summary>
        /// Does the same work as ConvertRawBsonToRevitEleLayer for an entry held as a plain object.
        /// It reads the same keys, throws the same exceptions and returns null when
        /// IsLayerMembraneLayer is absent.
        /// </summary>
        public static RevitElementLayer ConvertBsonToRevitEleLayer(KeyValuePair<string, object> layerBson, int number)
        {
            var revitElmLayer = new RevitElementLayer();
            var layerProperties =  JsonConvert.DeserializeObject<Dictionary<string, object>>(layerBson.Value.ToString());
            
            layerProperties.TryGetValue("IsLayerMembraneLayer", out var propertyValue);
            if (propertyValue != null)
            {
                var membraneStatus = propertyValue.ToString();
                propertyValue = null;
                layerProperties.TryGetValue("layerName", out propertyValue);
                revitElmLayer.LayerName = propertyValue.ToString();
                
                propertyValue = null;
                layerProperties.TryGetValue("BoundaryName", out propertyValue);
                revitElmLayer.WallBoundaryLayer = ConvertStringToBoundaryName(propertyValue.ToString());
                
                propertyValue= null;
                layerProperties.TryGetValue("Function", out propertyValue);
                revitElmLayer.Function = propertyValue.ToString();
                
                propertyValue= null;
                layerProperties.TryGetValue("Material", out propertyValue);
                revitElmLayer.Material = propertyValue.ToString();
                
                propertyValue= null;
                layerProperties.TryGetValue("Function", out propertyValue);
                revitElmLayer.Function = propertyValue.ToString();
                
                switch (membraneStatus)
                {
                    case "True":
                        revitElmLayer.IsLayerMembraneLayer = true;
                        revitElmLayer.Thickness = 0;
                        break;
                    case "False":
                        revitElmLayer.IsLayerMembraneLayer = false;
                        layerProperties.TryGetValue("Thickness", out var thickness);
                        revitElmLayer.Thickness = Convert.ToDouble(thickness);
                        break;
                }

                revitElmLayer.LayerNumber = number;
            }
            else
            {
                return null;
            }

            return revitElmLayer;
        }
        /// <summary>
        /// This is an exact, case-sensitive match, unlike the boundary lookup in
        /// ConvertRawJsonToRevitEleLayer. Any other text, null included, gives None.
        /// </summary>
        public static RevitData.WallBoundaryLayer ConvertStringToBoundaryName(string name)
        {
             switch (name)
                {
                    case "Exterior":
                        return RevitData.WallBoundaryLayer.Exterior;
                    case "Core":
                        return RevitData.WallBoundaryLayer.Core;
                    case "Interior":
                        return RevitData.WallBoundaryLayer.Interior;
                    default:
                        return RevitData.WallBoundaryLayer.None;
                }

        }

        /// <summary>
        /// Result of the element converters, which set both LayerList and ParameterList on every
        /// element they return, though LayerList may be empty.
        /// </summary>
        public class RevitElement
        {
            public string SystemName { get; set; }
            public string RevitFamilyTypeName { get; set; }
            public RevitData.RevitElementType RevitElementType { get; set; }
            public List<RevitElementLayer> LayerList { get; set; }
            public Dictionary<string, string> ParameterList { get; set; }
        }
        public class RevitElementLayer
        {
            public RevitElementLayer()
            {
            }

            /// <summary>
            /// Copy constructor whose fields are all value types or strings, so the copy shares no
            /// mutable state with its source.
            /// </summary>
            public RevitElementLayer(RevitElementLayer revitLayer)
            {
                Function = revitLayer.Function;
                Material = revitLayer.Material;
                Thickness = revitLayer.Thickness;
                IsLayerMembraneLayer = revitLayer.IsLayerMembraneLayer;
                LayerNumber = revitLayer.LayerNumber;
                LayerName = revitLayer.LayerName;
                WallBoundaryLayer = revitLayer.WallBoundaryLayer;
            }
            
            public string Function { get; set; }
            public string Material { get; set; }
            /// <summary>
            /// Zero for membrane layers, otherwise parsed from stored data.
            /// </summary>
            public double Thickness { get; set; }
            public bool IsLayerMembraneLayer { get; set; }
            public int LayerNumber { get; set; }
            public string LayerName { get; set; }
            public RevitData.WallBoundaryLayer WallBoundaryLayer { get; set; }
        }

        /// <summary>
        /// Only groups the two enums and has no members of its own.
        /// </summary>
        public class RevitData
        {
            public enum RevitElementType
            {
                Wall,
                Ceiling
            }

            public enum WallBoundaryLayer
            {
                None,
                Exterior,
                Core,
                Interior
            }
        }
    }   
}
