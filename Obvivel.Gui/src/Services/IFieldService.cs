/*
 * Supplies read-only lists of field descriptions, one list for walls and one for ceilings.
 */
using System.Collections.Generic;
using Obvivel.Gui.Models;


namespace Obvivel.Gui.Services
{
    public interface IFieldService
    {
        IReadOnlyList<FieldInfo> GetWallFields();
        IReadOnlyList<FieldInfo> GetCeilingFields();
    }
}
