/*
 * Connects a LocalOwnershipStateGenericFunction to an OwnershipState parameter through the
 * bool-to-enum controller base, adding nothing of its own.
 */
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.TempestDante.JalveVik.Ownership;

namespace PRIRORA.TempestDante.IODevice.GenericControl
{
    public class LocalOwnershipStateParameterController : BoolToEnumParameterController<OwnershipState>
    {
        public LocalOwnershipStateParameterController(LocalOwnershipStateGenericFunction function) : base(function)
        { }
    }
}
