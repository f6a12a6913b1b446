/*
 * Trigger switch that only drives its LED statuses: the press and release statuses go to the base,
 * and the trigger itself does nothing.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerLib {
    public class LightWhilstPressedSwitchAssignerFunction : TriggerSwitchAssignerFunction {
        /// <summary>
        /// The public entry point builds the FunctionId; subclasses use the protected constructor
        /// below.
        /// </summary>
        public LightWhilstPressedSwitchAssignerFunction(
            string name, AssignerRegularity regularity, int regular, int index, string[] legends,
            LedStatus pressedLedStatus = LedStatus.Flash, LedStatus releasedLedStatus = LedStatus.On,
            LedStatus? initialLedStatus = null,
            LedColourType baseColour = LedColourType.Green
            ) : this(new FunctionId(name, regularity, regular, index), legends, pressedLedStatus, releasedLedStatus, initialLedStatus, baseColour) {
        }

        protected LightWhilstPressedSwitchAssignerFunction(
            FunctionId functionId, string[] legends, LedStatus pressedLedStatus = LedStatus.Flash,
            LedStatus releasedLedStatus = LedStatus.On, LedStatus? initialLedStatus = null,
            LedColourType baseColour = LedColourType.Green
            ) : base(functionId, pressedLedStatus, releasedLedStatus, initialLedStatus) {
            // Colour and legends are set after the base has stored the LED statuses.
            SetBaseColour(baseColour, false);
            AddLegends(legends);
        }

        /// <summary>
        /// Sealed and empty, so no subclass can attach an action to the trigger.
        /// </summary>
        protected sealed override void TriggerInput() { }

    }
}
