/*
 * Supplies the option lists used for filtering: fire ratings, plus MasColFixItem lists for
 * masonry, column, fixing, edge profile, wall height/ceiling pressure, building class, stud width,
 * framing configuration and flooring.
 */
using System.Collections.Generic;
using Obvivel.Gui.Models;


namespace Obvivel.Gui.Services
{
    public interface IFilterService
    {
        IList<FireRating> GetFireRating();
        IList<MasColFixItem> GetMasonaryType();
        IList<MasColFixItem> GetColumnType();
        IList<MasColFixItem> GetFixingType();
        IList<MasColFixItem> GetEdgeProfile();
        IList<MasColFixItem> GetWallHeightCeilingPressure();
        IList<MasColFixItem> GetBcaBuildingClass();
        IList<MasColFixItem> GetStudWidth();
        IList<MasColFixItem> GetFramingConfiguration();
        IList<MasColFixItem> GetFlooringType();
    }
}
