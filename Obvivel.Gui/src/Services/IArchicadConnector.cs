/*
 * WCF service contract that sends a command string to Archicad and receives a string reply, using
 * the Begin/End asynchronous pattern on a channel that requires a session and applies no message
 * protection.
 */
using System;
using System.ServiceModel;
using System.Net.Security;


namespace Obvivel.Gui.Services
{
    [ServiceContract(Namespace = "http://BimEdge/Archicad", SessionMode = SessionMode.Required, ProtectionLevel = ProtectionLevel.None)]
    public interface IArchicadConnector
    {
        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginDoCommand(string data, AsyncCallback callback, object asyncState);
        string EndDoCommand(IAsyncResult result);
    }
}
