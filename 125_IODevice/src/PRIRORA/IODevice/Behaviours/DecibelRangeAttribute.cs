using System;
using PRIRORA.SolraLor.Parameters;

namespace PRIRORA.IODevice.Behaviours
{
    /// <summary>
    /// Abstract call representing the behaviour of attributes used to specify suitable decibel meter ranges for <see cref="Parameters.DecibelMeter"/>s
    /// </summary>
    [AttributeUsage( AttributeTargets.All )]
    public abstract class DecibelRangeAttribute : Attribute
    {
        /// <summary>
        /// Builds a decibel meter range for use by <see cref="Parameters.DecibelMeter"/>s
        /// </summary>
        /// <returns>The decibel range</returns>
        public abstract DecibelRange BuildRange();

        /// <summary>
        /// Gets the initial value of the decibel meter range to use.  Defaults to the low end of the range.
        /// </summary>
        public virtual float? InitialValue
        {
            get
            {
                // Null means no explicit initial value; derived attributes override this to start
                // the meter somewhere other than the low end.
                return null;
            }
        }
    }
}
