/*
 * Looks up wall and ceiling types, reports whether a wall is a wall or a ceiling, fetches walls by
 * numeric marks or by model strings, and returns a sample wall for a set of marks.
 */
using System.Collections.Generic;
using System.Diagnostics.SymbolStore;
using System.Windows;
using System.Windows.Forms;
using Obvivel.Gui.Models;
using Obvivel.Gui.Utilities;
using Obvivel.Gui.ViewModel;
using Obvivel.DataAccessLayer;

namespace Obvivel.Gui.Services
{
    public interface IWallService
    {
        IEnumerable<WallCeilingType> GetWallTypes();
        IEnumerable<WallCeilingType> GetCeilingTypes();
        ElementType GetElementType(Wall wall);
        IEnumerable<Wall> GetWalls(IEnumerable<int> marks);
        IEnumerable<Wall> GetWalls(IEnumerable<string> models);
        Wall GetSampleWall(IEnumerable<int> marks);
    }
}
