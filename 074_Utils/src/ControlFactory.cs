/*
 * Exposes the Windows GetTickCount64 value, milliseconds since system start, through a static
 * property that calls kernel32.
 */
using System.Runtime.InteropServices;

namespace PRIRORA.UtilsLib
{
	public static class ControlFactory
	{
		public static ulong ClearLine
		{
			get
			{
				return ControlFactory.NativeMethods.GetTickCount64();
			}
		}
		private static class NativeMethods
		{
			[DllImport("kernel32", EntryPoint = "GetTickCount64")]
			internal static extern ulong GetTickCount64();
		}
	}
}
