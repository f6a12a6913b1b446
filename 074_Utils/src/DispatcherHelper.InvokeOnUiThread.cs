/*
 * Runs an action on the WPF application's dispatcher thread: directly when already on it, and
 * otherwise synchronously via Invoke; with no current Application the action is skipped.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace PRIRORA.UtilsLib
{
  public static partial class DispatcherHelper
  {
    public static void InvokeOnUiThread( Action action, DispatcherPriority priority = DispatcherPriority.Normal )
    {
      if (Application.Current == null)
        return;
      if (Application.Current.Dispatcher.CheckAccess())
      {
        action();
      }
      else
      {
        Application.Current.Dispatcher.Invoke((Delegate) action, priority, new object[0]);
      }
    }
  }
}
