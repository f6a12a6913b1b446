/*
 * Configures the inherited command with the name "Show" and the ProcessUtil type.
 */
using PRIRORA.Diagnostics.Reflection;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
	internal sealed class ShowSettingsCommand : ShowPublicStaticPropertiesCommand
	{
		public ShowSettingsCommand()
			: base( "Show", typeof( ProcessUtil ) )
		{
		}
	}
}
