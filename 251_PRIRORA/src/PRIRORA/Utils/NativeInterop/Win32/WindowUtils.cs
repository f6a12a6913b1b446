using System;

namespace PRIRORA.Utils.NativeInterop.Win32
{
  /// <summary>
  /// Helpers built on the Gdi32 and User32 wrappers.
  /// </summary>
  public static class WindowUtils
  {
    /// <summary>
    /// Sets a window region.  This region is the area which is rendered on the screen.
    /// The area outside the region will not be rendered.
    /// </summary>
    /// <param name="windowHandle">Handle of the window to set region of.</param>
    /// <param name="left">Left offset from the window x.</param>
    /// <param name="top">Top offset from the window y.</param>
    /// <param name="right">Right offset from the window width.</param>
    /// <param name="bottom">Bottom offset from the window height.</param>
    /// <returns>True if region was set correctly. False if setting region
    /// failed for any reason.</returns>
    public static bool SetWindowRegion(IntPtr windowHandle, int left, int top, int right, int bottom)
    {
      // The four arguments are rectangle edges in window coordinates, not widths. For example, 0,
      // 0, 100, 50 gives a 100 by 50 region at the window's top-left corner.
      var regionPtr = Gdi32.NativeMethods.CreateRectRgn(left, top, right, bottom);
      if (regionPtr == IntPtr.Zero)
      {
        return false;
      }

      // Redraw is requested so that the clipped area takes effect at once.
      if (User32.SetWindowRgn(windowHandle, regionPtr, true) == 0)
      {
        // The region is deleted only on failure. After a successful SetWindowRgn the system owns
        // it, and deleting it then would be an error.
        Gdi32.NativeMethods.DeleteObject(regionPtr);
        return false;
      }
      // The region handle is intentionally not freed on this path, because the window now owns it.
      return true;
    }
  }
}
