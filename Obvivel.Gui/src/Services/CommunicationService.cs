using System;
using System.Collections.Concurrent;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;

namespace Obvivel.Gui.Services
{
    /// <summary>
    /// The link with the ArchiCAD add-on, which polls: it calls the hosted ArchicadConnector's
    /// DoCommand with its own data (passed to the callback) and receives the next queued item.
    /// </summary>
    public class CommunicationService : IArchicadCommunicationService
    {
        private const string EndPointBaseAddress = "net.pipe://localhost/";
        private readonly ArchicadConnector _connector;
        private readonly ConcurrentQueue<string> _queue = new ConcurrentQueue<string>();
        private Action<string> _callback;
        private ServiceHost _host;

        public CommunicationService(ArchicadConnector connector)
        {
            _connector = connector;
        }

        public void AddToQueue(string data)
        {
            _queue.Enqueue(data);
        }

        public void ResetQueue()
        {
            while (_queue.TryDequeue(out _))
            {
            }
        }

        public void StopArchicad()
        {
            _host?.Abort();
            _host = null;
        }

        /// <summary>
        /// Hosts the connector on the named pipe net.pipe://localhost/{archicadPath}.
        /// </summary>
        public Task StartArchicadAsync(string archicadPath, Action<string> callback)
        {
            return Task.Run(() => Start(new NetNamedPipeBinding(NetNamedPipeSecurityMode.None), EndPointBaseAddress + archicadPath, callback));
        }

        internal void Start(Binding binding, string address, Action<string> callback)
        {
            _callback = callback;
            _host = new ServiceHost(_connector);
            _host.AddServiceEndpoint(typeof(IArchicadConnector), binding, address);
            _host.Open();
        }

        public Task<string> UpdateReturnedDataAsync(string data)
        {
            if (!string.IsNullOrEmpty(data))
            {
                _callback?.Invoke(data);
            }
            return Task.FromResult(_queue.TryDequeue(out var next) ? next : string.Empty);
        }
    }
}
