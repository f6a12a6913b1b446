/*
 * Creates one mute-group master setup assigner function per regular value in the PerMuteGroup
 * range and keeps their selection exclusive. Init fills the shared list once, then PickMe
 * unselects every function whose Index differs from the chosen number. DeAssign calls PickMe with
 * -1, which clears every function whose Index is not -1.
 */
namespace PRIRORA.FrontPanel
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.FrontPanel.AssignerFunctions;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;
    using System.Diagnostics;

    public class MuteGroupingMasterSetupManager : Singleton<MuteGroupingMasterSetupManager>
    {
        internal readonly SeverityTraceSource Trace = new SeverityTraceSource("MuteGroupingMasterSetup");
                
        bool m_done;
        readonly List<MuteGroupingMasterSetupAssignerFunction> m_funcs = new List<MuteGroupingMasterSetupAssignerFunction>();

        public void Init()
        {
            // The guard stops a second Init call from adding a duplicate set of functions.
            if (m_done) return;
            m_done = true;

            int regularityMin = AssignerRegularityHelper.Min(AssignerRegularity.PerMuteGroup);
            int regularityMax = AssignerRegularityHelper.Max(AssignerRegularity.PerMuteGroup);

            // Both bounds are inclusive, so a minimum of 1 and a maximum of 4 gives four
            // functions.
            for (int regular = regularityMin; regular <= regularityMax; regular++)
            {
                m_funcs.Add(new MuteGroupingMasterSetupAssignerFunction(this, "MuteGroupingMasterSetupSwitch", 0, AssignerRegularity.PerMuteGroup, regular));
            }            
        }

        internal void DeAssign()
        {
            PickMe(-1);
        }      
        
        /// <summary>
        /// Only NotSet counts as invalid, and the regular value is not checked.
        /// </summary>
        internal bool IsInvalidRegularityRegular(AssignerRegularity regularity, int regular)
        {           
            if((regularity == AssignerRegularity.NotSet))
            {
                return true;
            }
            return false;
        }

        internal void PickMe(int muteGroupNumber)
        {          
            // set all the others to unselected
            foreach(var func in m_funcs)
            {
                // The matching function's Selected flag is left as it is, not set to true.
                if(func.Index != muteGroupNumber)
                {
                    func.Selected = false;
                }                
            }
        }
    }
}
