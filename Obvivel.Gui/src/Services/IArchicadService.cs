using Obvivel.Gui.Models;


namespace Obvivel.Gui.Services
{
    public interface IArchicadService
    {
        /// <summary>
        /// Returns JSON text. performingAction and customIndexNumber are passed into that output as
        /// given.
        /// </summary>
        string TransformWallToArchicadJson(Wall wall, bool isCeiling, int performingAction, string customIndexNumber);
    }
}
