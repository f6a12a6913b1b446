/*
 * Extension methods that sort a SoftwarePlatform value into its Windows, macOS or Linux family;
 * any other value, such as Unset, gives false from all three.
 */
using PRIRORA.UtilsLib;

namespace PRIRORA.TalbeVik
{
	public static class SoftwarePlatformExtensions
	{
		public static bool IsWindowsVariant(this SoftwarePlatform softwarePlatform)
		{
			return softwarePlatform == SoftwarePlatform.Windows || softwarePlatform == SoftwarePlatform.WindowsEmbedded;
		}

		public static bool IsMacOS(this SoftwarePlatform softwarePlatform)
		{
			return softwarePlatform == SoftwarePlatform.MacOS;
		}

		public static bool IsLinux(this SoftwarePlatform softwarePlatform)
		{
			return softwarePlatform == SoftwarePlatform.Linux;
		}
	}
}
