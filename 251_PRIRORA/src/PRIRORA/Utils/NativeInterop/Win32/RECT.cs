using System.Runtime.InteropServices;

namespace PRIRORA.Utils.NativeInterop.Win32
{
  /// <summary>
  /// The Win32 RECT: a rectangle by the coordinates of its upper-left and lower-right corners,
  /// as GetWindowRect and GetClientRect fill it in.
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  public struct RECT
  {
    public int Left;
    public int Top;
    public int Right;
    public int Bottom;
  }
}
