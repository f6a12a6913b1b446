/*
 * Versions attribute built from every entry of ContractVersions.History, which is 2.0 then 3.0,
 * copied into an array.
 */
using System.Linq;
using PRIRORA.WelveZo.Annotations;

namespace PRIRORA.MixedFormatStageBox.Annotations
{
	public sealed class DeviceContractsAttribute : VersionsAttribute
	{
		public DeviceContractsAttribute () : base (ContractVersions.History.ToArray ()) { }
	}
}
