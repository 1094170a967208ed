using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Obvivel.Gui.Models
{
    public class CustomTypeName
    {
        /// <summary>
        /// List of parts that make up the type name. Each of the parts can be a custom
        /// static string, or a predetermined column. For more information see the
        /// CustomTypeNamePart class.
        /// </summary>
        public List<CustomTypeNamePart> Parts { get; set; }

        public CustomTypeName()
        {
            Parts = new List<CustomTypeNamePart>();
        }

        public CustomTypeName(
            ObservableCollection<CustomTypeNamePart> parts
        )
        {
            // Copies the parts into a new list, so later adds or removes in the observable
            // collection do not change this name.
            Parts = parts.ToList();
        }

        public ObservableCollection<CustomTypeNamePart> ToObservableCollection()
        {
            // The new collection shares the same part objects: adding or removing there leaves
            // Parts unchanged, but editing a part changes it in both.
            return new ObservableCollection<CustomTypeNamePart>(Parts);
        }
    }
}
