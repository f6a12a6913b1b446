using PRIRORA.GenericFunctionLib;

namespace PRIRORA.SolraLor.GenericControl
{
    /// <summary>
    /// A generic function that a <see cref="ParameterController"/> joins to a parameter.
    /// </summary>
    public interface IParameterControllerFunction
    {
        /// <summary>
        /// The controller of the function, set by the controller when it is made.
        /// </summary>
        ParameterController ParameterController { get; set; }

        GenericFunction GenericFunction { get; }
    }
}
