/*
 * Marks a type with every contract version, read from ContractVersions.History when the attribute
 * is constructed.
 */
namespace PRIRORA.XLightBridge.Annotations
{
  using PRIRORA.WelveZo.Annotations;
  using System.Linq;

  public sealed class DeviceContractsAttribute : VersionsAttribute
  {
    public DeviceContractsAttribute() : base(ContractVersions.History.ToArray())
    {
    }
  }
}
