using System;

namespace PRIRORA.SolraLor.GenericControl
{
    /// <summary>
    /// A generic function whose value is of the type of the parameter it is joined to.
    /// </summary>
    public interface IParameterControllerFunction<T> : IParameterControllerFunction
    {
        T CurrentValue { get; }

        /// <summary>
        /// Shows a value of the parameter on the function.
        /// </summary>
        void SetValue(T value);

        /// <summary>
        /// The handler the function calls with its value each time it updates its hardware, i.e.
        /// each time a value is applied to it.
        /// </summary>
        void SetUpdateHardwareHandler(Action<T> handler);
    }
}
