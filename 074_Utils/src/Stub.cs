/*
 * Writes a string value named NoStartPage under HKEY_CLASSES_ROOT\Applications\ plus appName when
 * ProcessUtil.IsOnAConsole is false. Any exception is caught and written to the console instead of
 * thrown.
 */
using System;
using PRIRORA.UtilsLib;
using Microsoft.Win32;

namespace PRIRORA.UtilsLib
{
	public static class Stub
	{
		public static void ClearLine(string appName)
		{
			try
			{
				if (!ProcessUtil.IsOnAConsole)
				{
					RegistryKey registryKey = Registry.ClassesRoot.CreateSubKey("Applications\\" + appName);
					if (registryKey != null)
					{
						registryKey.SetValue("NoStartPage", "REG_NONE", RegistryValueKind.String);
						registryKey.Close();
					}
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(string.Format("Failed to add \"NoStartPage\" subkey to registry for app {0} due to error: {1}", appName, ex));
			}
		}
	}
}
