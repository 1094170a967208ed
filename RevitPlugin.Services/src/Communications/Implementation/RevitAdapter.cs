/*
 * Sends commands to a Revit-side service over a duplex named pipe. The channel factory is built
 * lazily on first use and needs the callback context set by SetResponseCallback. The proxy is then
 * created on demand and shared under a lock. Commands run one-way on background tasks, while
 * GetRevitData waits for a reply. A communication failure drops the proxy, so the next call opens
 * a fresh channel and calls can resume after Revit restarts.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Threading.Tasks;
using RevitPlugin.Services.Utility;

namespace RevitPlugin.Services.Communications.Implementation
{
    public class RevitAdapter : IRevitAdapter
    {
        private const string EndPointBaseAddress = "net.pipe://localhost";
        private const string EndPointPipeName = "RevitConnector";
        /// <summary>
        /// Set by SetResponseCallback and read once when the lazy factory is built; replacing it
        /// later does not reach a factory that already exists.
        /// </summary>
        private InstanceContext _revitCallbackInstanceContext;
        private readonly object _connectorProxyLock = new object();
        private readonly Lazy<IChannelFactory<IRevitConnector>> _channelFactory;
        private IRevitConnector _connectorProxy;
        private readonly string _pid;

        private IChannelFactory<IRevitConnector> ChannelFactory => _channelFactory.Value;

        private IRevitConnector RevitConnectorProxy
        {
            get
            {
                // The lock makes concurrent background tasks share one proxy instead of each
                // creating its own channel.
                lock (_connectorProxyLock)
                {
                    if (_connectorProxy == null)
                    {
                        // See if there is a duplex channel available
                        var duplexChannelFactory = ChannelFactory as DuplexChannelFactory<IRevitConnector>;
                        // A duplex factory already carries its endpoint and callback context; any
                        // other factory, such as one passed to the internal constructor, is given
                        // the pipe address here.
                        _connectorProxy = duplexChannelFactory != null ? duplexChannelFactory.CreateChannel() : ChannelFactory.CreateChannel(new EndpointAddress(GetEndpointAddress()));
                    }
                    return _connectorProxy;
                }
            }
            set
            {
                lock (_connectorProxyLock)
                {
                    _connectorProxy = value;
                }
            }
        }

        /// <summary>
        /// Yields the RevitAction names: Save, Paint, Cancel and GetAvailableMaterials.
        /// </summary>
        public static IEnumerable<string> AvailableCommands => System.Enum.GetNames(typeof(RevitAction));

        /// <summary>
        /// Main revit adapter communication implementation
        /// </summary>
        public RevitAdapter()
        {
            _channelFactory = new Lazy<IChannelFactory<IRevitConnector>>(CreateChannelFactory, LazyThreadSafetyMode.ExecutionAndPublication);
            _pid = RevitApp.RevitProcessId;
        }

        internal RevitAdapter(IChannelFactory<IRevitConnector> channelFactoryMock)
        {
            _channelFactory = new Lazy<IChannelFactory<IRevitConnector>>(() => channelFactoryMock, LazyThreadSafetyMode.ExecutionAndPublication);
            // An empty process id selects the pipe address without a process segment.
            _pid = "";
        }

        public void SetResponseCallback(IRevitCallback responseCallback)
        {
            var context = new InstanceContext(responseCallback);
            Interlocked.Exchange(ref _revitCallbackInstanceContext, context);
        }

        public void DoRevitAction<T>(RevitAction action, T dataObj, IRevitDataExporter<T> exporter, Dictionary<string, string> additionalData) where T: IRevitExportable
        {
            // The exporter also runs inside the background task, so any exception it throws other
            // than CommunicationException never reaches the caller.
            TryAsyncWithReconnect(
                () => RevitConnectorProxy.DoCommand(action, exporter.ExportData(dataObj), additionalData)
                );
        }

        public string GetRevitData(RevitAction action)
        {
            try
            {
                return RevitConnectorProxy.GetCommand(action);
            }
            catch (CommunicationException e)
            {
                // Clearing the proxy makes the next access build a new channel; the caller gets
                // null instead of an exception.
                RevitConnectorProxy = null;
                System.Console.Write(e);
                return default(string);
            }
        }

        public void Cancel()
        {
            TryAsyncWithReconnect(() => RevitConnectorProxy.DoCommand(RevitAction.Cancel, new Dictionary<string, string>(), null));
        }

        private string GetEndpointAddress()
        {
            return _pid == null || string.IsNullOrWhiteSpace(_pid) ? $"{EndPointBaseAddress}/{EndPointPipeName}" : $"{EndPointBaseAddress}/{_pid}/{EndPointPipeName}";
        }

        private ChannelFactory<IRevitConnector> CreateChannelFactory()
        {
            // This runs on the first ChannelFactory access, so SetResponseCallback must be called
            // before any action or data request.
            if (_revitCallbackInstanceContext == null)
            {
                throw new System.InvalidOperationException("SetResponseCallback must be used prior to creating a channel.");
            }

            return new DuplexChannelFactory<IRevitConnector>(
                _revitCallbackInstanceContext,
                new NetNamedPipeBinding(),
                new EndpointAddress(GetEndpointAddress()));
        }

        /// <summary>
        /// Tries the action parameter and reconnects if communication exception was raised (Highly for revit crashes and restarts)
        /// </summary>
        private void TryAsyncWithReconnect(System.Action action)
        {
            // The task is neither awaited nor returned, so the caller returns before the command
            // is sent.
            Task.Factory.StartNew(
                () =>
                {
                    try
                    {
                        action.Invoke();
                    }
                    catch (CommunicationException e)
                    {
                        RevitConnectorProxy = null;
                        System.Console.Write(e);
                    }
                });
        }
    }
}
