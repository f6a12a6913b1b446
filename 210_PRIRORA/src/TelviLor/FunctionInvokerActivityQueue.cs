/*
 * Declares an assigner function that always displays as ISC24 faders with value validity and dB
 * units, leaving the caller only name, regularity and counts.
 */
namespace PRIRORA.TelviLor
{
    using PRIRORA.AssignerLib;
	using PRIRORA.NetworkTypes;

    class FunctionInvokerActivityQueue : AssignerFunction
    {
        /// <summary>
        /// Outputs come before inputs, in the same order the base constructor receives them.
        /// </summary>
        public FunctionInvokerActivityQueue(string name, AssignerRegularity regularity, int numOutputs, int numInputs)
            : base(name, regularity, numOutputs, numInputs, DisplayAs.ISC24Faders, null, InputValidity.Value, OutputValidity.Value, DisplayUnits.dB, 0, true)
        {
        }
    }
}
