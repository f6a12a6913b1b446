/*
 * Runs an action on the WPF application's UI thread: directly when the caller is already on it,
 * otherwise synchronously through the dispatcher at the given priority; with no current
 * Application nothing runs.
 */
#region usings

using System;
using System.Windows;
using System.Windows.Threading;

#endregion

namespace PRIRORA.UtilsLib
{
    public static partial class DispatcherHelper
    {
        #region Methods

        public static void InvokeOnUI(Action action, DispatcherPriority priority = DispatcherPriority.Normal)
        {
            if (Application.Current == null) return;

            if (Application.Current.Dispatcher.CheckAccess())
                action();
            else
                Application.Current.Dispatcher.Invoke(action, priority);
        }

        #endregion
    }
}
