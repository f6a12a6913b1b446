/*
 * Abstract base for real-valued generic functions: subclasses fix the range and curve at
 * construction and expose two double values.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// Implements main monitor dim level
    /// </summary>
    internal abstract class ActivatorService : RealGenericFunction
    {
        /// <summary>
        /// The fourth base argument is always NaN and the flag always false.
        /// </summary>
        protected ActivatorService(RealValueEventArgs currentValue, double min, double max, double exp)
            : base(currentValue, min, max, exp, double.NaN, false)
        {
        }

        public abstract double ConnectAddin { get; }
        public abstract double SelectOptions { get; }
    }
}
