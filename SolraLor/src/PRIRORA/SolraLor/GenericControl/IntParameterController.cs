using PRIRORA.SolraLor.GenericControl.GenericFunctions;

namespace PRIRORA.SolraLor.GenericControl
{
    /// <summary>
    /// Joins an integer parameter to an integer real generic function.
    /// </summary>
    public class IntParameterController : ParameterController<int>
    {
        public IntParameterController(ParameterControlIntRealGenericFunction function)
            : base(function)
        {
        }
    }
}
