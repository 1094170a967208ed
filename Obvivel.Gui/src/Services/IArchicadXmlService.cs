/*
 * Declares saving a wall or ceiling as XML, with a flag marking ceilings.
 */
using Obvivel.Gui.Models;
using Obvivel.Gui.Utilities;

namespace Obvivel.Gui.Services
{
    public interface IArchicadXmlService
    {
        void SaveXmlForWall(Wall wall, bool isCeiling);
    }
}
