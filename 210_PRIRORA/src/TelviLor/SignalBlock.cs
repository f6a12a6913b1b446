using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.TelviLor
{
    class SignalBlock : AssignerFunction
    {
        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        /// <param name="name">The name for this function (used for diagnostics).</param>
        public SignalBlock(string name, AssignerRegularity provider, int livenessTime, int expirationTime)
            : base(name, provider, livenessTime, expirationTime, DisplayAs.ANIMATE_STARK_MICRO, null, InputValidity.TIMEOUT, OutputValidity.TIMEOUT, DisplayUnits.UNITLESS, LedColourType.WhiteCustomer, true)
        {
        }
    }
}
