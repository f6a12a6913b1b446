/*
 * Does the same dual-domain check as MenuHelper, but for the local LdeVirtualTieLinesSubHostID
 * sub-host and without port modes. Any address nested there is handled, and counts as allocated
 * unless its domain is in the operator layer. Other addresses return false. The constructor
 * registers the instance through AddAddressChecker.
 */
using PRIRORA.AudioEngineLib;
using PRIRORA.ConsoleIO;
using PRIRORA.DualDomainRouting.RouteInhibition;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;
 
namespace AudioServer
{
	class NodeProvider : DualDomainAllocationChecker
	{
		private readonly PRIRORA.SolraLor.Address virtualTieLinesAddress;
		public NodeProvider()
		{
			virtualTieLinesAddress = new PRIRORA.SolraLor.Address(Singleton<PRIRORA.SolraLor.LocalHostProviderManager>.Instance.LocalHostProvider.LocalHost.Address.HostID, (ushort)SubHostIdExtensions.LdeVirtualTieLinesSubHostID);
			AddAddressChecker(this);
		}
 
		protected override bool TryCheckAddress(Address address, out bool isAddressAllocatedForDualDomain)
		{
			if (virtualTieLinesAddress.Nests(address))
			{
				isAddressAllocatedForDualDomain = !IsDomainInOperatorLayer(address);
				return true;
			}
			isAddressAllocatedForDualDomain = false;
			return false;
		}
	}
}
