/*
 * Controls the owner-name text parameter, refusing Menu input processing mode and leaving every
 * other mode to the base class.
 */
using PRIRORA.SolraLor.GenericControl;

namespace PRIRORA.TempestDante.IODevice.GenericControl
{
    public class OwnerNameParameterController : ParameterController<string>
    {
        public OwnerNameParameterController(OwnerNameGenericFunction function) : base(function)
        {
        }
        protected override bool MayEnterInputProcessingMode(InputProcessingMode inputProcessingMode)
        {
            if (inputProcessingMode == InputProcessingMode.Menu)
                return false;
            else
                return base.MayEnterInputProcessingMode(inputProcessingMode);
        }
    }
}
