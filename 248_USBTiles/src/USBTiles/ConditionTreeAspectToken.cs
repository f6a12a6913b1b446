/*
 * Turns LED display events into the ClearPath flag of a ConditionServiceAspectToken. Display casts
 * the event to LedValueEventArgs and, on the token held in messageToken, sets ClearPath to true
 * only for LedStatus.onFast and to false for every other state. Prepare events do nothing.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;

namespace USBTiles
    {
    /// <summary>
    /// Display on/off image in normal display mode.
    /// </summary>
    public class ConditionTreeAspectToken : DialogSettingsAspectToken
        {
        public ConditionTreeAspectToken(string queryEngine, AssignerRegularity paintProp, int sessionSet, int recordCache, ConditionServiceAspectToken callbackInfo) : base(queryEngine, paintProp, sessionSet, recordCache, null, callbackInfo)
            {
            }

        public override void Prepare(PrepareEventArgs e)
            {
            // Ignore
            }

        /// <summary>
        /// Display PathMutedEI image
        /// </summary>
        public override void Display(ValueEventArgs e)
            {
            // A null event casts to null and returns below, leaving ClearPath unchanged.
            LedValueEventArgs clientHelp = (LedValueEventArgs)e;

            if (clientHelp == null)
                {
                return;
                }

            // Obtain the current PathMuted state.
            if (clientHelp.LedStatus == LedStatus.onFast)
                {
                ((ConditionServiceAspectToken)messageToken).ClearPath = true;
                }
            else
                {
                ((ConditionServiceAspectToken)messageToken).ClearPath = false;
                }
            }
        }
    }
