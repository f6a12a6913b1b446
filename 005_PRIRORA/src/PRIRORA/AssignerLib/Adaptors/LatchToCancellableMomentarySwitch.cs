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
        /// <summary>
        /// The momentary switch presses and holds like its base (a short tap latches, a hold is momentary); a
        /// short tap also clears the pending momentary releases of every switch in the intercancel set.
        /// </summary>
        public LatchToCancellableMomentarySwitch(FunctionId originalFunctionId, string momentarySwitchFunctionName, MomentaryIntercancelSet momentaryIntercancelSet, string[] momentarySwitchFunctionLegends, AssignerFunctionLocation originalFunctionLocation) : base(new NetworkFunctionId(originalFunctionId, location: originalFunctionLocation), momentarySwitchFunctionName, true, momentarySwitchFunctionLegends)
            {
            m_switchFunction.RegisterWithMomentaryIntercancelSet(momentaryIntercancelSet);
            }
        }
    }
