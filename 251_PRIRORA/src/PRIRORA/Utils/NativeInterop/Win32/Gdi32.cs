using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace PRIRORA.Utils.NativeInterop.Win32
{
  /// <summary>
  /// Handles created here are GDI objects and must be released with DeleteObject unless their
  /// ownership passes to a window.
  /// </summary>
  public static class Gdi32
  {
    /// <summary>
    /// Gdi32.
    /// </summary>
    private const string DllName = "gdi32.dll";

    //
    // This file imports the unmanaged Win32 functions.  
    //

    internal static class NativeMethods
    {
      /// <summary>
      /// The CreateRectRgn function creates a rectangular region.
      /// 
      /// https://msdn.microsoft.com/en-us/library/windows/desktop/dd183514(v=vs.85).aspx
      /// </summary>
      [DllImport(DllName, ExactSpelling = true)]
      public static extern IntPtr CreateRectRgn(int nLeftRect,
                                                int nTopRect,
                                                int nRightRect,
                                                int nBottomRect);

      /// <summary>
      /// The DeleteObject function deletes a logical pen, brush, font, bitmap, region, or palette, freeing all system resources associated with the object. 
      /// After the object is deleted, the specified handle is no longer valid.
      /// 
      /// https://msdn.microsoft.com/en-us/library/windows/desktop/dd183539(v=vs.85).aspx
      /// </summary>
      /// <param name="hObject">A handle to a logical pen, brush, font, bitmap, region, or palette.</param>
      /// <returns>
      /// If the function succeeds, the return value is nonzero.
      /// If the specified handle is not valid or is currently selected into a device context,
      /// the return value is zero.
      /// </returns>
      [DllImport(DllName, ExactSpelling = true)]
      public static extern bool DeleteObject([In] IntPtr hObject);
    }
  }
}
