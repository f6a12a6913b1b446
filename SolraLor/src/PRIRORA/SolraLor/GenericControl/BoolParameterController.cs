using PRIRORA.SolraLor.GenericControl.GenericFunctions;

namespace PRIRORA.SolraLor.GenericControl
{
    /// <summary>
    /// Joins an on/off parameter to a bool generic function.
    /// </summary>
    public class BoolParameterController : ParameterController<bool>
    {
        public BoolParameterController(BoolParameterControlBoolGenericFunction function)
            : base(function)
        {
        }
    }
}
