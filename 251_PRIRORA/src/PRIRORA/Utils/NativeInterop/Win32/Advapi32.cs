using System;
using System.Runtime.InteropServices;

namespace PRIRORA.Utils.NativeInterop.Win32
{
  /// <summary>
  /// Declarations used to adjust the privileges of the process token. The token returned by
  /// OpenProcessToken must later be closed with CloseHandle.
  /// </summary>
  public static class Advapi32
  {
    //
    // This file imports the unmanaged Win32 functions.  
    //

    const string DllName = "advapi32.dll";

    internal static class NativeMethods
    {
      /// <summary>
      /// Opens the access token associated with a process.
      /// </summary>
      /// <param name="processHandle">
      /// A handle to the process whose access token is opened.
      /// </param>
      /// <param name="access">
      /// The access level for the token. For more information, see: https://msdn.microsoft.com/en-us/library/windows/desktop/aa374905(v=vs.85).aspx
      /// </param>
      /// <param name="token">
      /// A pointer to a handle identifying the newly opened access token when the function returns.  
      /// </param>
      /// <returns>
      /// If the function succeeds, the return value is <c>true</c>.
      /// </returns>
      // https://msdn.microsoft.com/en-us/library/windows/desktop/aa379295(v=vs.85).aspx
      [DllImport(DllName,
                 EntryPoint = nameof(OpenProcessToken),
                 SetLastError = true)]
      public static extern bool OpenProcessToken(IntPtr processHandle,
                                                 int access,
                                                 out IntPtr token);

      /// <summary>
      /// No EntryPoint is given. With CharSet.Unicode the marshaller resolves
      /// LookupPrivilegeValueW. Passing null for lpSystemName looks up the privilege on the local
      /// machine.
      /// </summary>
      [DllImport(DllName,
                 CharSet = CharSet.Unicode,
                 SetLastError = true)]
      public static extern bool LookupPrivilegeValue(string lpSystemName,
                                                            string privilegeName,
                                                            ref ProgramPrivileges.LUID luid);

      /// <summary>
      /// previousState and returnLength are raw pointers, so IntPtr.Zero skips them. bufferLength
      /// must then be 0. A true result can still leave ERROR_NOT_ALL_ASSIGNED in the last error, so
      /// callers check the last error even on success.
      /// </summary>
      [DllImport(DllName,
                 SetLastError = true,
                 CharSet = CharSet.Unicode)]
      public static extern bool AdjustTokenPrivileges(IntPtr tokenHandle,
                                                      [MarshalAs(UnmanagedType.Bool)] bool disableAllPrivileges,
                                                      [MarshalAs(UnmanagedType.Struct)] ref ProgramPrivileges.TOKEN_PRIVILEGES newState,
                                                      UInt32 bufferLength,
                                                      IntPtr previousState,
                                                      IntPtr returnLength);
    }
  }
}
