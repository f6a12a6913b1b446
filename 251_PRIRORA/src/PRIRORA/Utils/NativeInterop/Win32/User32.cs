using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using PRIRORA.Severity;

namespace PRIRORA.Utils.NativeInterop.Win32
{
  /// <summary>
  /// Static wrappers over user32.dll. Calls that report failure with SetLastError log a warning
  /// through traceSource and return either the native result or the Win32 error code, so callers
  /// check the return value rather than catch exceptions.
  /// </summary>
  public static class User32
  {
    // 
    // This file imports the unmanaged Win32 functions.  
    // 

    const string DllName = "user32.dll";

    /// <summary>
    /// Only warnings and worse are emitted from this source, so the failure messages below are the
    /// only output it produces.
    /// </summary>
    static SeverityTraceSource traceSource = new SeverityTraceSource("User32", SourceLevels.Warning);

    /// <summary>
    /// Special values for hWndInsertAfter in SetWindowPos. They are IntPtr rather than an enum
    /// because the native parameter is a window handle, and -1 and -2 must keep their sign when
    /// widened to a 64-bit pointer.
    /// </summary>
    public static class SetWindowConstant
    {
      /// <summary>
      /// Places the window at the bottom of the Z order.  
      /// </summary>
      public static readonly IntPtr HWND_BOTTOM = new IntPtr(1);
      /// <summary>
      /// Removes the window from the always-on-top
      /// so that it can only be used normally, not above all other windows.
      /// </summary>
      public static readonly IntPtr HWND_NOTOPMOST = new IntPtr(-2);
      /// <summary>
      /// Places the window at the top of the Z order.
      /// </summary>
      public static readonly IntPtr HWND_TOP = new IntPtr(0);
      /// <summary>
      /// Places the window above all non-topmost windows, so that it stays above them even when deactivated.  
      /// </summary>
      public static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);
    }

    /// <summary>
    /// See: http://msdn.microsoft.com/en-us/library/windows/desktop/ms724385(v=vs.85).aspx
    /// </summary>
    public enum SystemMetrics
    {
      /// <summary>
      /// The system is shutting down.
      /// </summary>
      SM_SHUTTINGDOWN = 0x2000
    }

    /// <summary>
    /// See: http://msdn.microsoft.com/en-us/library/windows/desktop/ms633584%28v=vs.85%29.aspx
    /// </summary>
    public enum ShowWindowCommand
    {
      /// <summary>
      /// Hides the window and activates another window.
      /// </summary>
      SW_HIDE = 0,

      /// <summary>
      /// Activates and displays a window. If the window is minimized or 
      /// maximized, the system restores it to its original size and position.
      /// An application should specify this flag when displaying the window 
      /// for the first time.
      /// </summary>
      SW_NORMAL = 1,

      /// <summary>
      /// Displays a window in its most recent size and position. This value 
      /// is similar to <see cref="SW_SHOW"/>, except the window is not activated.
      /// </summary>
      SW_SHOWNOACTIVATE = 4,

      /// <summary>
      /// Activates the window and displays it in its current size and position. 
      /// </summary>
      SW_SHOW = 5,

      /// <summary>
      /// Activates and displays the window. If the window is minimized or 
      /// maximized, the system restores it to its original size and position.
      /// An application should specify this flag when restoring a minimized window.
      /// </summary>
      SW_RESTORE = 9,
    }

    /// <summary>
    /// <see cref="http://msdn.microsoft.com/en-us/library/ms644898%28v=vs.85%29.aspx"/>    
    /// </summary>
    [Flags]
    public enum SetWindowPosFlags : uint
    {
      /// <summary>
      /// Does not activate the window. If this flag is not set, the window is activated and moved
      /// to the top of either the topmost or non-topmost group.
      /// </summary>
      SWP_NOACTIVATE = 0x0010
    }

    /// <summary>
    /// Retrieves the specified system metric or system configuration setting.
    /// </summary>
    /// <param name="nIndex">The system metric or configuration setting to be retrieved.</param>
    /// <returns>The requested system metric or configuration setting.</returns>
    public static int GetSystemMetrics(SystemMetrics nIndex)
    {
      // The enum is cast to int because the native entry point takes a plain index. A value the
      // system does not recognise returns 0, which cannot be told apart from a real zero metric.
      return NativeMethods.GetSystemMetrics((int) nIndex);
    }

    /// <summary>
    /// Sets the position and size of the specified window.
    /// </summary>
    /// <param name="hWnd">Handle to the window.</param>
    /// <param name="hWndInsertAfter">
    /// Handle to the window to precede the positioned window in the Z order.
    /// This parameter must be a window handle or one of the following values.
    /// </param>
    /// <param name="X">The new position of the left side of the window, in client coordinates.</param>
    /// <param name="Y">The new position of the top of the window, in client coordinates.</param>
    /// <param name="cx">The new width of the window, in pixels.</param>
    /// <param name="cy">The new height of the window, in pixels.</param>
    /// <param name="uFlags">The window sizing and positioning flags.</param>
    /// <returns>
    /// Returns value of GetLastError after SetWindowPos is called.
    /// If SetWindowPos is successful, 0 is returned. Else, a value
    /// indicating the reason the function failed is returned.
    /// </returns>
    public static int SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, SetWindowPosFlags uFlags)
    {
      // The native call returns false on failure. The error code is read straight after it, before
      // any other call that sets the last error, so the logged and returned code belongs to
      // SetWindowPos.
      if (!NativeMethods.SetWindowPos(hWnd, hWndInsertAfter, X, Y, cx, cy, (uint) uFlags))
      {
        int lastError = Marshal.GetLastWin32Error();
        traceSource.TraceEvent(TraceEventType.Warning, 0, $"SetWindowPos failed with error code {lastError}");
        return lastError;
      }

      // A return of 0 means success, so callers compare against 0 and must not treat the result as
      // a bool.
      return 0;
    }

    /// <summary>
    /// See: https://msdn.microsoft.com/en-us/library/windows/desktop/ms633591(v=vs.85).aspx
    /// </summary>
    public enum SetWindowLongIndex
    {
      // GWL_HWNDOWNER identifies GWLP_HWNDOWNER, which sets the owner window for a specified window. 
      // A window that has an owner window is always above its owner in the Z order.
      GWL_HWNDOWNER = -8,
    }

    /// <summary>
    /// Changes an attribute of the specified window. The function also sets a value at the specified offset in the extra window memory. 
    /// When calling this function to change a value in the extra bytes at the end window, use the 64-bit version of this function.
    /// 
    /// Note that the 64-bit versions of these functions (SetWindowLongPtr) can only be called from a 64-bit application. To write code 
    /// that compiles as 32-bit and 64-bit and uses the most efficient method, see the example code for  <see cref="SetWindowLongPtr"/>.
    /// 
    /// https://msdn.microsoft.com/en-us/library/windows/desktop/ms633591(v=vs.85).aspx
    /// </summary>
    /// <param name="hWnd">
    /// A handle to the window and, indirectly, the class to which the window belongs.
    /// </param>
    /// <param name="nIndex">
    /// The zero-based offset to the value to be set. Valid values are in the range zero through the number of bytes of extra window memory, minus the size of an integer.
    /// </param>
    /// <param name="dwNewLong">
    /// The replacement value.
    /// </param>
    /// <returns>
    /// If the function succeeds, the return value is the previous value of the specified
    /// integer.
    ///
    /// If the function fails, the return value is zero.To get extended error information, call GetLastError.
    /// </returns>
    public static int SetWindowLongPtr(IntPtr hWnd, SetWindowLongIndex nIndex, IntPtr dwNewLong, out int errorCode)
    {
      // The native call is picked by IntPtr.Size. A 32-bit process uses SetWindowLong, and a
      // 64-bit process uses SetWindowLongPtr. Both declarations return int, so a 64-bit previous
      // value comes back truncated to its low 32 bits.
      int result;

      // Per http://www.pinvoke.net/default.aspx/user32/SetWindowLongPtr.html
      if (IntPtr.Size == 4)
      {
        // Is it 32-bit?
        result = NativeMethods.SetWindowLong(hWnd, (int) nIndex, dwNewLong);
      }
      else
      {
        // Is it 64-bit?
        result = NativeMethods.SetWindowLongPtr(hWnd, (int) nIndex, dwNewLong);
      }
      // Success is judged by the last error, not the result, because a previous value of 0 is also
      // a legal success. The error is read with no other interop call in between so it is not
      // overwritten.
      errorCode = Marshal.GetLastWin32Error();
      // A zero result with a nonzero error is treated as failure. A nonzero error left over from
      // an earlier call can also trigger this warning when the call itself succeeded.
      if (errorCode != 0)
      {
        traceSource.TraceEvent(TraceEventType.Warning, 0, $"SetWindowLongPtr returned {result} with error code {errorCode}");
      }

      return result;
    }

    /// <summary>
    /// Changes an attribute of the specified window. The function also sets a value at the specified offset in the extra window memory. 
    /// When calling this function to change a value in the extra bytes at the end window, use the 64-bit version of this function.
    /// 
    /// Note that the 64-bit versions of these functions (SetWindowLongPtr) can only be called from a 64-bit application. To write code 
    /// that compiles as 32-bit and 64-bit and uses the most efficient method, see the example code for  <see cref="SetWindowLongPtr"/>.
    /// 
    /// https://msdn.microsoft.com/en-us/library/windows/desktop/ms633591(v=vs.85).aspx
    /// </summary>
    /// <param name="hWnd">
    /// A handle to the window and, indirectly, the class to which the window belongs.
    /// </param>
    /// <param name="nIndex">
    /// The zero-based offset to the value to be set. Valid values are in the range zero through the number of bytes of extra window memory, minus the size of an integer.
    /// </param>
    /// <param name="dwNewLong">
    /// The replacement value.
    /// </param>
    /// <returns>
    /// If the function succeeds, the return value is the previous value of the specified
    /// integer.
    ///
    /// If the function fails, the return value is zero.To get extended error information, call GetLastError.
    /// </returns>
    public static int SetWindowLongPtr(IntPtr hWnd, SetWindowLongIndex nIndex, IntPtr dwNewLong)
    {
      // Overload for callers that do not need the error code. The warning is still logged by the
      // overload it calls.
      return SetWindowLongPtr(hWnd, nIndex, dwNewLong, out var _);
    }

    /// <summary>
    /// Sets the specified window's show state.
    /// </summary>
    /// <param name="hWnd">Handle to the window.</param>
    /// <param name="nCmdShow">Specifies how the window is to be shown.</param>
    /// <returns>
    /// <c>true</c> if the window was previously visible. <c>false</c> if the window was previously hidden.
    /// </returns>
    public static bool ShowWindow(IntPtr hWnd, ShowWindowCommand nCmdShow)
    {
      // The result reports whether the window was visible before the call, not whether the call
      // worked, so false is not an error.
      return NativeMethods.ShowWindow(hWnd, (int) nCmdShow);
    }

    /// <summary>
    /// Brings the thread that created the specified window into the foreground and
    /// activates the window. Keyboard input is directed to the window, and various
    /// visual cues are changed for the user. The system assigns a slightly higher
    /// priority to the thread that created the foreground window than it does to
    /// other threads.
    /// </summary>
    /// <param name="hwnd">
    /// A handle to the window that should be activated and brought to the foreground. 
    /// </param>
    /// <returns>
    /// If the window was brought into the foreground, the return value is <c>true</c>.
    /// If the window was not brought into the foreground, the return value is <c>false</c>.
    /// </returns>
    public static bool SetForegroundWindow(IntPtr hwnd)
    {
      // This call declares no SetLastError, so a false result cannot be explained through
      // GetLastWin32Error.
      return NativeMethods.SetForegroundWindow(hwnd);
    }

    /// <summary>
    /// Determines whether the specified window is minimized (iconic).
    /// </summary>
    /// <param name="hwnd">
    /// A handle to the window to be tested.
    /// </param>
    /// <returns>
    /// If the window is iconic, <c>true</c> otherwise, <c>false</c>.
    /// </returns>
    public static bool IsIconic(IntPtr hwnd)
    {
      return NativeMethods.IsIconic(hwnd);
    }

    /// <summary>
    /// Retrieves the current double-click time for the mouse. A double-click
    /// is a series of two clicks of the mouse button, the second occurring within
    /// a specified time after the first. The double-click time is the maximum
    /// number of milliseconds that may occur between the first and second click
    /// of a double-click.
    /// </summary>
    /// <returns>
    /// The return value specifies the current double-click time, in milliseconds.
    /// </returns>
    public static uint GetDoubleClickTime()
    {
      // Returns milliseconds and cannot fail, so there is no error check here.
      return NativeMethods.GetDoubleClickTime();
    }

    /// <summary>
    /// Retrieves the dimensions of the bounding rectangle of the specified window.
    /// </summary>
    /// <param name="hWnd">A handle to the window.</param>
    /// <param name="rect">A structure that receives the screen coordinates of the window.</param>
    /// <returns>
    /// Returns value of GetLastError after GetWindowRect is called.
    /// If GetWindowRect is successful, 0 is returned. Else, a value
    /// indicating the reason the function failed is returned.
    /// </returns>
    public static int GetWindowRect(IntPtr hWnd, out RECT rect)
    {
      // The native declaration returns int, so any nonzero value means success and maps to a
      // return of 0.
      if (NativeMethods.GetWindowRect(hWnd, out rect) != 0)
      {
        return 0;
      }

      // Read right after the failed call, so the code returned to the caller belongs to
      // GetWindowRect.
      int lastError = Marshal.GetLastWin32Error();
      traceSource.TraceEvent(TraceEventType.Warning, 0, $"GetWindowRect failed with error code {lastError}");
      return lastError;
    }

    /// <summary>
    /// Unlike GetWindowRect, this returns a bool success flag. The error code is only logged,
    /// together with the handle that failed.
    /// </summary>
    public static bool GetClientRect(IntPtr hWnd, out RECT rect)
    {
      // On failure rect holds no meaningful size and should be ignored.
      bool success = NativeMethods.GetClientRect(hWnd, out rect);
      if (!success)
      {
        int lastError = Marshal.GetLastWin32Error();
        traceSource.TraceEvent(TraceEventType.Warning, 0, $"GetClientRect failed with error code {lastError} for hWnd {hWnd}");
      }
      return success;
    }

    /// <summary>
    /// Copies the text of the specified window's title bar into a buffer. If the specified window is
    /// a control, the text of the control is copied. However, GetWindowText cannot retrieve the
    /// text of a control in another application
    /// </summary>
    /// <param name="hWnd">
    /// Handle to the window or control containing the text
    /// </param>
    /// <param name="lpString">Buffer that will receive the text.</param>
    /// <param name="nMaxCount">Maximum number of characters to copy to the buffer.</param>
    /// <returns>
    /// If the function succeeds, the return value is the length, in characters, 
    /// of the copied string, not including the terminating null character. 
    /// If the window has no text, the return value is zero.
    /// </returns>
    public static int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount)
    {
      // The result is the number of characters copied. It is at most nMaxCount - 1, because one
      // slot is kept for the terminating null.
      int result = NativeMethods.GetWindowText(hWnd, lpString, nMaxCount);
      // A return of 0 is ambiguous: the window may have no title, or the call may have failed.
      // Both cases are logged, so an empty title still produces a warning.
      if (result == 0)
      {
        int lastError = Marshal.GetLastWin32Error();
        traceSource.TraceEvent(TraceEventType.Warning, 0, $"GetWindowText failed with error code {lastError}");
      }
      return result;
    }

    /// <summary>
    /// Enables or disables a menu item. 
    /// </summary>
    /// <param name="hMenu">A handle to the menu whose menu-item state is to be set.</param>
    /// <param name="uIDEnableItem">
    /// The menu item that the function is to change, as determined by the value of the uEnable parameter.
    /// </param>
    /// <param name="uEnable">
    /// Controls the interpretation of the uIDEnableItem parameter and the action taken by the function. 
    /// This parameter consists of either MF_BYCOMMAND (the default) or MF_BYPOSITION, combined using 
    /// the bitwise-OR operator, with zero or more of the following values: MF_DISABLED, MF_ENABLED, 
    /// and MF_GRAYED. For more information, see Using Menus. 
    /// </param>
    /// <returns>
    /// If the menu item was previously enabled, the return value is <c>true</c>.
    /// If the menu item was previously disabled, the return value is <c>false</c>.
    /// </returns>
    public static bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable)
    {
      // The result is the previous item state, not success. The native declaration sets no last
      // error.
      return NativeMethods.EnableMenuItem(hMenu, uIDEnableItem, uEnable);
    }

    /// <summary>
    /// https://msdn.microsoft.com/en-us/library/windows/desktop/dd162905(v=vs.85).aspx
    /// </summary>
    public static bool IsWindowVisible(IntPtr hWnd)
    {
      // Hidden and failure both give false, because the native call returns false for an invalid
      // handle as well.
      return NativeMethods.IsWindowVisible(hWnd);
    }

    /// <summary>
    /// The SetWindowRgn function sets the window region of a window. The window region determines the area within the window where the operating system permits drawing. The operating system does not display any portion of a window that lies outside of the window region.
    /// </summary>
    /// <param name="hWnd">A handle to the window whose window region is to be set.</param>
    /// <param name="hRgn">A handle to a region. The function sets the window region of the window to this region. If hRgn is NULL, the function sets the window region to NULL.</param>
    /// <param name="bRedraw">If this parameter is TRUE, the operating system redraws the window after setting the window region. Otherwise, the operating system does not redraw the window.</param>
    public static int SetWindowRgn(IntPtr hWnd, IntPtr hRgn, bool bRedraw)
    {
      // A result of 0 means failure. On success the system takes ownership of hRgn, so the caller
      // must not delete it afterwards.
      return NativeMethods.SetWindowRgn(hWnd, hRgn, bRedraw);
    }

    /// <summary>
    /// Retrieves a handle to the top-level window whose class name and window name match
    /// the specified strings. This function does not search child windows. This
    /// function does not perform a case-sensitive search.
    /// </summary>
    /// <param name="lpClassName">The class name.</param>
    /// <param name="lpWindowName">The window name.</param>
    /// <returns>IntPtr.Zero if not found, otherwise handle to window.</returns>
    public static IntPtr FindWindow(string lpClassName, string lpWindowName)
    {
      // Passing null for either argument matches any class or any title.
      var handle = NativeMethods.FindWindow(lpClassName, lpWindowName);
      // A zero handle can just mean no matching window exists, so this logs a warning even when
      // nothing went wrong. The logged code can then be 0.
      if (handle == IntPtr.Zero)
      {
        // The error code is read only on this branch and only for the log message.
        int lastError = Marshal.GetLastWin32Error();
        traceSource.TraceEvent(TraceEventType.Warning, 0, $"FindWindow failed with error code {lastError}");
      }

      return handle;
    }

    /// <summary>
    /// Raw declarations. Only the ones that set SetLastError = true can be followed by a meaningful
    /// Marshal.GetLastWin32Error.
    /// </summary>
    internal static class NativeMethods
    {
      [DllImport(DllName, EntryPoint = nameof(GetSystemMetrics), ExactSpelling = true)]
      public static extern int GetSystemMetrics(int nIndex);

      /// <summary>
      /// CharSet.Unicode makes the marshaller bind to GetWindowTextW. The StringBuilder capacity
      /// must be at least nMaxCount, or the native call can write past the buffer.
      /// </summary>
      [DllImport(DllName, EntryPoint = nameof(GetWindowText), CharSet = CharSet.Unicode, SetLastError = true)]
      public static extern int GetWindowText(IntPtr hWnd,
                                             StringBuilder lpString,
                                             int nMaxCount);

      [DllImport(DllName, EntryPoint = nameof(SetWindowPos), ExactSpelling = true, SetLastError = true)]
      public static extern bool SetWindowPos(IntPtr hWnd,
                                             IntPtr hWndInsertAfter,
                                             Int32 X,
                                             Int32 Y,
                                             Int32 cx,
                                             Int32 cy,
                                             uint uFlags);

      /// <summary>
      /// GetWindowLongPtr is exported only by 64-bit user32, so calling it from a 32-bit process
      /// fails with EntryPointNotFoundException. This is why the wrapper branches on IntPtr.Size.
      /// </summary>
      [DllImport(DllName, EntryPoint = "GetWindowLong", SetLastError = true)]
      public static extern int GetWindowLong(IntPtr hWnd, int nIndex);

      [DllImport(DllName, EntryPoint = "SetWindowLong", SetLastError = true)]
      public static extern int SetWindowLong(IntPtr hWnd, int nIndex, IntPtr dwNewLong);

      [DllImport(DllName, EntryPoint = "GetWindowLongPtr", SetLastError = true)]
      public static extern int GetWindowLongPtr(IntPtr hWnd, int nIndex);

      [DllImport(DllName, EntryPoint = "SetWindowLongPtr", SetLastError = true)]
      public static extern int SetWindowLongPtr(IntPtr hWnd, int nIndex, IntPtr dwNewLong);

      [DllImport(DllName, EntryPoint = nameof(SetParent), ExactSpelling = true, SetLastError = true)]
      public static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

      [DllImport(DllName, EntryPoint = nameof(ShowWindow))]
      public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

      [DllImport(DllName, EntryPoint = nameof(SetForegroundWindow))]
      public static extern bool SetForegroundWindow(IntPtr hwnd);

      [DllImport(DllName, EntryPoint = nameof(IsIconic))]
      public static extern bool IsIconic(IntPtr hwnd);

      [DllImport(DllName, EntryPoint = nameof(GetDoubleClickTime))]
      public static extern uint GetDoubleClickTime();

      [DllImport(DllName, EntryPoint = nameof(GetCursorPos), SetLastError = true)]
      public static extern bool GetCursorPos(ref POINT lpPoint);

      [DllImport(DllName, EntryPoint = nameof(GetWindowRect), SetLastError = true)]
      public static extern int GetWindowRect(IntPtr hWnd, out RECT lpRect);

      [DllImport(DllName, EntryPoint = nameof(GetClientRect), SetLastError = true)]
      public static extern bool GetClientRect(IntPtr hWnd, out RECT lpRect);

      [DllImport(DllName, EntryPoint = nameof(GetSystemMenu))]
      public static extern IntPtr GetSystemMenu(IntPtr hwnd, bool bRevert);

      [DllImport(DllName, EntryPoint = nameof(EnableMenuItem))]
      public static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);

      [DllImport(DllName, EntryPoint = nameof(IsWindowVisible))]
      public static extern bool IsWindowVisible(IntPtr hwnd);

      [DllImport(DllName, EntryPoint = nameof(SetWindowRgn))]
      public static extern int SetWindowRgn(IntPtr hWnd, IntPtr hRgn, bool bRedraw);

      [DllImport(DllName, EntryPoint = nameof(FindWindow), CharSet = CharSet.Unicode, SetLastError = true)]
      public static extern IntPtr FindWindow(string lpClassName,
                                             string lpWindowName);
    }
  }
}
