/*
 * Convenience constructors for an LED trigger switch; both reduce to the base constructor that
 * takes a FunctionId.
 */
using System;

using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerLib {
    public partial class LedEventTriggerSwitchAssignerFunction : EventTriggerSwitchAssignerFunction {

        /// <summary>
        /// Builds the FunctionId from name, regularity, regular and index.
        /// </summary>
        public LedEventTriggerSwitchAssignerFunction(
            string name,
            AssignerRegularity regularity, int regular, int index,
            string[] legends, Action triggerAction,
            LedStatus pressedLedStatus = LedStatus.Flash, LedStatus releasedLedStatus = LedStatus.On,
            LedColourType baseColour = LedColourType.Green
        )
            : this(new FunctionId(name, regularity, regular, index), legends, triggerAction, pressedLedStatus, releasedLedStatus, baseColour) {
        }

        /// <summary>
        /// Wraps one legend in a one-element array; with no colour parameter, the green default of
        /// the constructor above applies.
        /// </summary>
        public LedEventTriggerSwitchAssignerFunction(
            string name,
            AssignerRegularity regularity, int regular, int index,
            string legend, Action triggerAction,
            LedStatus pressedLedStatus = LedStatus.Flash, LedStatus releasedLedStatus = LedStatus.On
        )
            : this(name, regularity, regular, index, new[] { legend }, triggerAction, pressedLedStatus, releasedLedStatus) { }
    }
}
