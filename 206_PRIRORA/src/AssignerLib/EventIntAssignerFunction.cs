/*
 * Turns a trigger switch into a call of a supplied action with a fixed integer argument, under a
 * single "Fire" legend and the LED states yellow, green and green passed to the base.
 */
using PRIRORA.NetworkTypes;
using System;

namespace PRIRORA.AssignerLib
{
    public class EventIntAssignerFunction : TriggerSwitchAssignerFunction
    {
        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public EventIntAssignerFunction(string name, AssignerRegularity regularity, int regular, int index, Action<int> triggerAction)
            : base(name, regularity, regular, index, LedStatus.Yellow, LedStatus.Green, LedStatus.Green)
        {
            AddLegends(legends);
            this.triggerAction = triggerAction;
            // The argument is the regular number, so with regular 3 each trigger calls
            // triggerAction(3).
            triggerValue = regular;
        }
        #endregion

        #region Privates
        private static readonly string[] legends = new string[]{"Fire"};
        private readonly Action<int> triggerAction;
        private readonly int triggerValue;
        #endregion

        protected override void TriggerInput()
        {
            triggerAction(triggerValue);
        }
    }
}
