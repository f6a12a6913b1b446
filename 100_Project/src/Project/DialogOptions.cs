/*
 * Defines an assigner function whose schedule and initial value come from the caller, displayed as
 * an audio level.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace Project
{
    public class DialogOptions : AssignerFunction
    {

        public DialogOptions(string name, AssignerRegularity regularity, int interval, int offset, ValueEventArgs initialValue)
            : base(name, regularity, interval, offset, DisplayAs.AudioLevel, initialValue)
        {
        }
        /// <summary>
        /// Incoming values are ignored, so nothing is forwarded.
        /// </summary>
        protected override void Input(ValueEventArgs valEvArg)
        {
        }
    }
}
