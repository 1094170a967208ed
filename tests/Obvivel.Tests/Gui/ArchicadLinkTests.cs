/*
 * Runs the communication service as a real net.tcp WCF host on a free local port and calls it
 * through a client channel standing in for the Archicad add-on. The test checks that queued items
 * come back one per call in queue order and that only non-empty data from the add-on reaches the
 * service's callback.
 */
using System;
using System.Collections.Concurrent;
using System.ServiceModel;
using Obvivel.Gui.Services;
using Xunit;

namespace Obvivel.Tests.Gui
{
	public class ArchicadLinkTests : IDisposable
	{
		/// <summary>
		/// Collects whatever the service passes to its callback, so the test can wait on it.
		/// </summary>
		private readonly BlockingCollection<string> _fromArchicad = new BlockingCollection<string>();
		private readonly CommunicationService _service;
		private readonly ChannelFactory<IArchicadConnector> _factory;
		private readonly IArchicadConnector _addOn;

		public ArchicadLinkTests()
		{
			// The connector needs the service and the service needs the connector; the Lazy reads
			// the captured variable only on first use, after it is assigned below.
			IArchicadCommunicationService service = null;
			_service = new CommunicationService(new ArchicadConnector(new Lazy<IArchicadCommunicationService>(() => service)));
			service = _service;
			var address = $"net.tcp://127.0.0.1:{NetTcpTestHost.FreePort()}/ARCHICAD";
			_service.Start(new NetTcpBinding(SecurityMode.None), address, _fromArchicad.Add);
			_factory = new ChannelFactory<IArchicadConnector>(new NetTcpBinding(SecurityMode.None), address);
			_addOn = _factory.CreateChannel();
		}

		public void Dispose()
		{
			_factory.Abort();
			_service.StopArchicad();
		}

		/// <summary>
		/// Calls the asynchronous Begin/End pair of the contract synchronously.
		/// </summary>
		private string DoCommand(string data) => _addOn.EndDoCommand(_addOn.BeginDoCommand(data, null, null));

		[Fact]
		public void TheAddOnGetsTheQueuedItemsInOrderAndItsDataReachesTheCallback()
		{
			_service.AddToQueue("{\"name\":\"first\"}");
			_service.AddToQueue("{\"name\":\"second\"}");

			// Each call returns the next queued item; with the queue empty the answer is an empty
			// string.
			Assert.Equal("{\"name\":\"first\"}", DoCommand("drawn"));
			Assert.Equal("{\"name\":\"second\"}", DoCommand(""));
			Assert.Equal("", DoCommand(null));

			// Only "drawn" reaches the callback; the empty and null data of the later calls do
			// not, as the empty collection shows.
			Assert.True(_fromArchicad.TryTake(out var data, TimeSpan.FromSeconds(10)));
			Assert.Equal("drawn", data);
			Assert.Empty(_fromArchicad);
		}

	}
}
