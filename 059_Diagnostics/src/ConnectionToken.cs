/*
 * Builds a command by passing "Show" and the ProcessUtil type to its base.
 */
using PRIRORA.CmdInterp;
using PRIRORA.Diagnostics.Reflection;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
	sealed class ConnectionToken : ShowPublicStaticPropertiesCommand
    {
		public ConnectionToken(): base( "Show", typeof(ProcessUtil) ) {}
    }
}
