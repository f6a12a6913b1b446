using System.Runtime.InteropServices;

namespace PRIRORA.Utils.NativeInterop.Win32
{
  /// <summary>
  /// The privilege structures that the Advapi32 token calls take.
  /// </summary>
  public static class ProgramPrivileges
  {
    /// <summary>
    /// The Win32 LUID: the locally unique identifier that LookupPrivilegeValue gives for a
    /// privilege name.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct LUID
    {
      public uint LowPart;
      public int HighPart;
    }

    /// <summary>
    /// The Win32 TOKEN_PRIVILEGES holding one privilege (LUID_AND_ATTRIBUTES), as
    /// AdjustTokenPrivileges takes it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct TOKEN_PRIVILEGES
    {
      public uint PrivilegeCount;
      public LUID Luid;
      public uint Attributes;
    }
  }
}
