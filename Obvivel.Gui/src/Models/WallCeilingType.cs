using GalaSoft.MvvmLight;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace Obvivel.Gui.Models
{
    public class WallCeilingType : ObservableObject
    {
        private readonly ImmutableArray<string> _propertyNames;
        private readonly Dictionary<string, bool> _activeFilters;

        public WallCeilingType()
        {
            // The field is readonly, so this dictionary is never replaced; only its entries
            // change.
            _activeFilters = new Dictionary<string, bool>();
            // A fixed, ordered list built once per instance that can't be changed afterwards.
            // Adding or reordering names changes what every caller of PropertyNames sees.
            _propertyNames = ImmutableArray.Create
            (
                "FRL",
                "AcousticR1",
                "AcousticR2",
                "AcousticI1",
                "AcousticI2",
                "Width",
                "Length",
                "Pressure",
                "HeightSpan",
                "Spacing",
                "BMT",
                "Masonry",
                "Column",
                "Fixing",
                "Impact1",
                "Impact2",
                "Moisture1",
                "Moisture2",
                "Mould1",
                "Mould2",
                "NotReq",
                "AcousticTile",
                "EdgeProfile",
                "NRC",
                "CAC",
                "LRRating",
                "RecycledContent",
                "StudWidth",
                "FramingConfiguration",
                "Linings"
            );

        }

        public ImmutableArray<string> PropertyNames => _propertyNames;

        public string Name { get; set; }
        public IEnumerable<int> Mark { get; set; }

        /// <summary>
        /// Determines the number that is given to wall types created
        /// with filter. The position starts at 1 and is a one based index.
        /// For example, if the position is '2', the first wall type will have
        /// '02.01' and the next will have '02.02' after.
        /// </summary>
        public int ListPosition { get; set; }

        public Dictionary<string, bool> ActiveFilters => _activeFilters;
    }
}
