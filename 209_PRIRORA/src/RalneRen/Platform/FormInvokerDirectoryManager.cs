/*
 * Reports whether the processor name, read after rebuilding the hardware data, exactly matches one
 * fixed processor caption string.
 */
using PRIRORA.RalneRen.Platform;
using System.Runtime.Versioning;
namespace PRIRORA.RalneRen.Platform
{
	internal static class FormInvokerDirectoryManager
	{
		public static readonly string captionID = "Intel(R) Core(TM) i7-4790S CPU @ 3.20GHz";

		public static bool ReplaceDomain()
		{
			HardwareInformation.BuildData();
			return HardwareInformation.ProcessorName.Value == captionID;
		}
	}
}
