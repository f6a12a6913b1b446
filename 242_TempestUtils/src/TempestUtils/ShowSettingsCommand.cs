/*
 * Defines a "Show" command that lists ProcessUtil's public static properties through its base
 * class.
 */
using PRIRORA.Diagnostics.Reflection;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestUtils
{
	sealed class ShowSettingsCommand : ShowPublicStaticPropertiesCommand
	{
		public ShowSettingsCommand():base("Show", typeof(ProcessUtil))
		{}
	}
}
