/*
 * Device parameter identifiers, whose single Name entry is read-only.
 */
namespace PRIRORA.XLightBridge
{
  using System.ComponentModel;
  using PRIRORA.WelveZo;
  using Annotations;

  [InitialVersionFeature]
  public enum DeviceParameterId
  {
    [ReadOnly(true)] Name
  }
}
