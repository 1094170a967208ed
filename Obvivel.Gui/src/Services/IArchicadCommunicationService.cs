/*
 * Contract for exchanging data with Archicad: queue or reset outgoing text, start Archicad from a
 * path with a callback for incoming text, stop it, and update returned data asynchronously.
 */
using System;
using System.Threading.Tasks;


namespace Obvivel.Gui.Services
{
    public interface IArchicadCommunicationService
    {
        void AddToQueue(string data);

        void ResetQueue();

        void StopArchicad();

        Task StartArchicadAsync(string archicadPath, Action<string> callback);

        Task<string> UpdateReturnedDataAsync(string data);
    }
}
