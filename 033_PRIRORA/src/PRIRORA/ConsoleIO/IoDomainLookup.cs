using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.UtilsLib;

namespace PRIRORA.ConsoleIO
{
  /// <summary>
  /// Responsible for getting the Domains for Console IO. 
  /// </summary>
  public static class IoDomainLookup
  {
    public static Domain[] GetIODomains(AssignerRegularity regularity, int regular, IoStyle ioStyle)
    {
      SubHost subHost = SubHostLookup.Instance.GetSubHost(regularity.ToSubHostId());
      PriroraAssert.Assert(subHost != null, "subHost != null");
      // The IO domain sits under the sub host address, nested by the regular number and
      // IoStyle.None; the requested ioStyle only filters the sub domains returned.
      Address subHostIoDomainAddress =  subHost.Address.CreateNested((ushort)regular, IoStyle.None);

      return CoreComponentsImporter.DomainsManager.GetSubDomains(subHostIoDomainAddress, ioStyle, Signals.None);
    }
  }
}
