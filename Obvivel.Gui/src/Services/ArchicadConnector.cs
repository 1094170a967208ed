using System;
using System.ServiceModel;
using System.Threading.Tasks;

namespace Obvivel.Gui.Services
{
    /// <summary>
    /// The service that this program hosts for the ArchiCAD add-on. Each DoCommand hands the
    /// add-on's data to the communication service and answers with the next queued item ("" when
    /// the queue is empty).
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class ArchicadConnector : IArchicadConnector
    {
        private readonly Lazy<IArchicadCommunicationService> _communicationService;

        public ArchicadConnector(Lazy<IArchicadCommunicationService> communicationService)
        {
            _communicationService = communicationService;
        }

        public IAsyncResult BeginDoCommand(string data, AsyncCallback callback, object asyncState)
        {
            var completion = new TaskCompletionSource<string>(asyncState);
            _communicationService.Value.UpdateReturnedDataAsync(data).ContinueWith(task =>
            {
                if (task.IsFaulted)
                    completion.TrySetException(task.Exception.InnerExceptions);
                else
                    completion.TrySetResult(task.Result);
                callback?.Invoke(completion.Task);
            });
            return completion.Task;
        }

        public string EndDoCommand(IAsyncResult result)
        {
            return ((Task<string>)result).GetAwaiter().GetResult();
        }
    }
}
