using System;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using Obvivel.Gui.Utilities.Messages;

namespace Obvivel.Gui.Utilities
{
    /// <summary>
    /// Runs work off the UI thread, one piece at a time in the order given (the database file
    /// lets in one open at a time), and reports through IsBusyMessage while any work runs.
    /// </summary>
    public static class ServiceDispatcher
    {
        private static readonly object Gate = new object();
        private static Task _last = Task.CompletedTask;
        private static int _running;

        public static Task InvokeAsync(Action work)
        {
            Interlocked.Increment(ref _running);
            Messenger.Default.Send(new IsBusyMessage { IsBusy = true });
            lock (Gate)
            {
                return _last = _last.ContinueWith(_ =>
                {
                    try
                    {
                        work();
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e);
                    }
                    finally
                    {
                        Messenger.Default.Send(new IsBusyMessage { IsBusy = Interlocked.Decrement(ref _running) > 0 });
                    }
                }, TaskScheduler.Default);
            }
        }
    }
}
