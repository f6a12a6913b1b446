/*
 * Attribute that tags code as added in contract version 2.0.
 */
namespace PRIRORA.XLightBridge.Annotations
{
  using PRIRORA.WelveZo;
  using PRIRORA.WelveZo.Annotations;

  public sealed class InitialVersionFeatureAttribute : VersionActionAttribute
  {
    /// <summary>
    /// The constructor is internal, so only this assembly can apply the attribute.
    /// </summary>
    internal InitialVersionFeatureAttribute() : base(ContractVersions.VersionTwoPointZero, VersionedAction.Add)
    {
    }
  }
}
