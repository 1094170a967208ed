/*
 * Checks RevitAdapter, which sends commands to an IRevitConnector, over a real WCF duplex channel.
 * NetTcpTestHost serves a RecordingConnector singleton on a free loopback port and supplies the
 * address and callback context. The test builds a DuplexChannelFactory from these and passes it to
 * RevitAdapter. Each test then waits on the connector's TaskCompletionSource for the command that
 * arrived. Dispose aborts the factory first and then the host.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading.Tasks;
using RevitPlugin.Services.Communications;
using RevitPlugin.Services.Communications.Implementation;
using Xunit;

namespace Obvivel.Tests
{
	/// <summary>
	/// The test's own IRevitConnector service: it records the command that reaches it. GetCommand is
	/// asked of the add-in's own RevitConnector instead (MaterialsReplacementServiceTests).
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
	class RecordingConnector : IRevitConnector
	{
		/// <summary>
		/// TrySetResult keeps only the first command that arrives; later ones are ignored instead
		/// of throwing.
		/// </summary>
		public readonly TaskCompletionSource<(RevitAction Action, Dictionary<string, string> Data, Dictionary<string, string> AdditionalData)> Received =
			new TaskCompletionSource<(RevitAction, Dictionary<string, string>, Dictionary<string, string>)>();

		public void DoCommand(RevitAction action, Dictionary<string, string> data, Dictionary<string, string> additionalData = null)
		{
			Received.TrySetResult((action, data, additionalData));
		}

		public string GetCommand(RevitAction action) => throw new NotSupportedException();
	}

	/// <summary>
	/// Receiving end of the duplex contract; responses are dropped because these tests only look at
	/// what reaches the service.
	/// </summary>
	class NoCallback : IRevitCallback
	{
		public void RecieveResponse(RevitAction action, string response) { }
	}

	class ExportableWall : IRevitExportable
	{
		public Dictionary<string, string> ExportData() => new Dictionary<string, string> { ["Model"] = "W1" };
	}

	/// <summary>
	/// Hosts a service over NetTcp on 127.0.0.1 (Mono has no duplex named-pipe client) and gives the
	/// duplex channel factory that RevitAdapter's test constructor takes.
	/// </summary>
	sealed class NetTcpTestHost : IDisposable
	{
		private readonly ServiceHost _host;
		

		public static int FreePort()
		{
			// Port 0 lets the operating system pick a free port, and the listener is stopped so
			// the service host can bind it.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		public NetTcpTestHost(object service, Type contract, object callback)
		{
			var address = $"net.tcp://127.0.0.1:{FreePort()}/Test";
			// A service type gets an instance per session; an object is the single instance.
			_host = service is Type type ? new ServiceHost(type) : new ServiceHost(service);
			// The factory in RevitAdapterTests uses the same NetTcpBinding with SecurityMode.None,
			// so both ends match.
			_host.AddServiceEndpoint(contract, new NetTcpBinding(SecurityMode.None), address);
			_host.Open();
			Address = new EndpointAddress(address);
			Callback = new InstanceContext(callback);
		}

		public EndpointAddress Address { get; }
		public InstanceContext Callback { get; }

		public void Dispose()
		{
			// Abort tears the host down without waiting for open sessions to close.
			_host.Abort();
		}
	}

	public class RevitAdapterTests : IDisposable
	{
		private readonly RecordingConnector _service = new RecordingConnector();
		private readonly NetTcpTestHost _host;
		private readonly DuplexChannelFactory<IRevitConnector> _factory;
		private readonly RevitAdapter _adapter;

		public RevitAdapterTests()
		{
			_host = new NetTcpTestHost(_service, typeof(IRevitConnector), new NoCallback());
			_factory = new DuplexChannelFactory<IRevitConnector>(_host.Callback, new NetTcpBinding(SecurityMode.None), _host.Address);
			_adapter = new RevitAdapter(_factory);
		}

		public void Dispose()
		{
			_factory.Abort();
			_host.Dispose();
		}

		private (RevitAction Action, Dictionary<string, string> Data, Dictionary<string, string> AdditionalData) Received()
		{
			// Delivery is asynchronous, so this waits up to 20 seconds and fails with the message
			// instead of hanging.
			Assert.True(_service.Received.Task.Wait(TimeSpan.FromSeconds(20)), "the service got no command");
			return _service.Received.Task.Result;
		}

		[Fact]
		public void DoRevitActionDeliversTheExportedDataAndTheAdditionalData()
		{
			// ExportableWall.ExportData supplies Model "W1", which arrives as the command's data
			// next to the additional data.
			_adapter.DoRevitAction(RevitAction.Paint, new ExportableWall(), new RevitDataExporter(), new Dictionary<string, string> { ["materialReplacements"] = "{}" });

			var received = Received();
			Assert.Equal(RevitAction.Paint, received.Action);
			Assert.Equal("W1", received.Data["Model"]);
			Assert.Equal("{}", received.AdditionalData["materialReplacements"]);
		}

		[Fact]
		public void CancelSendsCancelWithEmptyData()
		{
			_adapter.Cancel();

			var received = Received();
			Assert.Equal(RevitAction.Cancel, received.Action);
			Assert.Empty(received.Data);
		}

		[Fact]
		public void WithoutAResponseCallbackNoChannelIsBuilt()
		{
			// The parameterless constructor has no response callback, and GetRevitData then throws
			// InvalidOperationException.
			Assert.Throws<InvalidOperationException>(() => new RevitAdapter().GetRevitData(RevitAction.GetAvailableMaterials));
		}
	}
}
