/*
 * Adds lookups of Material elements to a Revit document. Every call runs a new collector over the
 * whole document, the predicate overloads filter that result lazily, and FetchMaterial returns
 * null when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace RevitPlugin.Adapter.R2020.Helpers
{
    public static class DocumentExtensions
    {
        public static IEnumerable<Material> FetchMaterials(this Document document)
        {
            return new FilteredElementCollector(document).OfClass(typeof(Material)).ToElements().Cast<Material>();
        } 
        
        public static IEnumerable<Material> FetchMaterials(this Document document, Func<Material, bool> predicate)
        {
            return FetchMaterials(document).Where(predicate);
        }         
        
        public static Material FetchMaterial(this Document document, Func<Material, bool> predicate)
        {
            return FetchMaterials(document).FirstOrDefault(predicate);
        }

    }
}
