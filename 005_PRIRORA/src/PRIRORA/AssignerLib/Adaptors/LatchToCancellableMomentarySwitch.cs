using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerLib.Adaptors
    {
    /// <summary>
    /// LatchToCancellableMomentarySwitch
    /// </summary>
    public partial class LatchToCancellableMomentarySwitch : LatchToMomentarySwitch
        {
        /// <summary>
        /// Builds the original function's id from its parts and hands everything else on to the
        /// FunctionId constructor unchanged.
        /// </summary>
        public LatchToCancellableMomentarySwitch(string originalFunctionName, AssignerRegularity originalFunctionRegularity, int originalFunctionRegular, int originalFunctionIndex, string momentarySwitchFunctionName, MomentaryIntercancelSet momentaryIntercancelSet, string[] momentarySwitchFunctionLegends = null, AssignerFunctionLocation originalFunctionLocation=AssignerFunctionLocation.Here) : this(new FunctionId(originalFunctionName, originalFunctionRegularity, originalFunctionRegular, originalFunctionIndex), momentarySwitchFunctionName, momentaryIntercancelSet, momentarySwitchFunctionLegends, originalFunctionLocation) { }
        }
    }
