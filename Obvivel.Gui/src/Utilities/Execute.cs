using System;
using System.Windows.Threading;

namespace Obvivel.Gui.Utilities
{
    /// <summary>
    /// Runs actions on the UI thread, whose dispatcher is taken by InitializeWithDispatcher.
    /// </summary>
    public static class Execute
    {
        private static Dispatcher _dispatcher;

        public static void InitializeWithDispatcher()
        {
            _dispatcher = Dispatcher.CurrentDispatcher;
        }

        /// <summary>
        /// Runs the action at once on the UI thread (or when no dispatcher was taken), otherwise
        /// waits for the UI thread to run it.
        /// </summary>
        public static void OnUIThread(Action action)
        {
            if (_dispatcher == null || _dispatcher.CheckAccess())
                action();
            else
                _dispatcher.Invoke(action);
        }
    }
}
