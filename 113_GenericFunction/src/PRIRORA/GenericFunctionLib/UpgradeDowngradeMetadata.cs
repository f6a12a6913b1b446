/*
 * Abstract base with only a protected parameterless constructor and no members.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
	public abstract class UpgradeDowngradeMetadata
	{
		protected UpgradeDowngradeMetadata()
		{
		}
	}
}
