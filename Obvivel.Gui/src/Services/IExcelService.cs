/*
 * Produces a product spreadsheet for a wall or ceiling as a byte array.
 */
using Obvivel.Gui.Models;


namespace Obvivel.Gui.Services
{
    public interface IExcelService
    {
        byte[] GenerateExcelProductFile(Wall wall, bool isCeiling, string compositeName);
    }
}
