/*
 * Generic form of LocalOwnershipEnforcer that accepts only an ownership context for the same
 * parameter-id type.
 */
namespace PRIRORA.TempestDante.IODevice.Ownership
{
  public sealed class LocalOwnershipEnforcer<TParameterId> : LocalOwnershipEnforcer
  where TParameterId : struct
  {
    public LocalOwnershipEnforcer(OwnershipContext<TParameterId> ownershipContext) : base(ownershipContext) { }
  }
}
