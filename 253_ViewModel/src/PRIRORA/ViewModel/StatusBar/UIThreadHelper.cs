using System;
using System.Windows;
using System.Windows.Threading;

namespace PRIRORA.ViewModel.StatusBar
{
    /// <summary>
    /// Runs an action on the UI thread and returns after it has run: at once when the caller is on
    /// that thread (or no WPF application runs), else through the application's dispatcher.
    /// </summary>
    public static class UIThreadHelper
    {
        public static void InvokeInUIThread(Action action, DispatcherPriority priority)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                action();
                return;
            }
            dispatcher.Invoke(action, priority);
        }
    }
}
