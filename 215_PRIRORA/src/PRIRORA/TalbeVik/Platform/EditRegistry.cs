/*
 * On a Windows PC, creates or opens HKEY_CLASSES_ROOT\Applications\<process name> and writes a
 * "NoStartPage" string value to it. On any other platform, or on any registry error, the failure
 * is only written to the console and nothing reaches the caller.
 */
using Microsoft.Win32;
using System;
using System.Security;
using PRIRORA.UtilsLib;


namespace PRIRORA.TalbeVik.Platform
{
	public static class EditRegistry
    {
		public static void DisableTaskbarContextOptionsExceptClose( string appProcessName )
        {
			try
			{
				if ( (ProcessUtil.HardwarePlatform == HardwarePlatform.PC) )
				{
					RegistryKey regKey = Registry.ClassesRoot.CreateSubKey(@"Applications\" + appProcessName);
					if( regKey != null ) {
						regKey.SetValue("NoStartPage", "REG_NONE", RegistryValueKind.String);
						regKey.Close();
					}
				}
				else
            	{
					throw new NotSupportedException("Making registry changes is only supported on Windows PC.");
            	}
			}
			catch (Exception e)
			{
				Console.WriteLine("Failed to add \"NoStartPage\" subkey to registry for app {0} due to error: {1}", appProcessName, e);
			}
        }
	}
}
