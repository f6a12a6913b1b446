/*
 * Relays one slot's value to displays through a private AssignerFunction, gated by the prepare
 * state of an EventAssignerControl. Prepare events record output validity and send NotSet when
 * output turns invalid. Display events forward a slot's regularity and regular only while output
 * is valid.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    public class LineTypeRegistryTree
    {
        private OutputValidity outputValidity;
        private readonly SlotFunction slotFunction;

        public LineTypeRegistryTree(string name, AssignerRegularity regularity, int regular, int index)
        {
            slotFunction = new SlotFunction(name + ".Fn", regularity, regular, index);

            // The control's name reuses the base name with a .Ctrl suffix. Its two events are the
            // only inputs that drive slotFunction.
            var control = new EventAssignerControl(name + ".Ctrl", regularity, regular, index);
            control.PrepareChanged += OnPrepareChanged;
            control.DisplayChanged += OnDisplayChanged;
        }

        private void OnPrepareChanged(object sender, PrepareEventArgs e)
        {
            outputValidity = e.OutputValid;

            if (outputValidity == OutputValidity.OutputInvalid)
            {
               slotFunction.SendToDisplays(RegularityRegularValueEventArgs.NotSet);
            }
        }

        private void OnDisplayChanged(object sender, ValueEventArgs e)
        {
            var slotId = e as EffectsRackSlotIdValueEventArgs;

            if (slotId != null && outputValidity == OutputValidity.OutputValid)
            {
                // Only PerRackSlot and NotSet slot ids are forwarded. Any other regularity on a
                // valid output sends nothing, so the displays keep what they showed.
                if (slotId.Regularity == AssignerRegularity.PerRackSlot || slotId.Regularity == AssignerRegularity.NotSet)
                {
                    slotFunction.SendToDisplays(new RegularityRegularValueEventArgs(slotId.Regularity, slotId.Regular));
                    return;
                }
            }
            else
            {
                // Reached when the value isn't a slot id or output isn't valid, so the displays
                // show NotSet.
                slotFunction.SendToDisplays(RegularityRegularValueEventArgs.NotSet);
            }
        }

        private class SlotFunction : AssignerFunction
        {
            public SlotFunction(string name, AssignerRegularity regularity, int regular, int index)
                :
                    base(name, regularity, regular, index, DisplayAs.DisplayAsDawEncoder, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
            {
            }

            /// <summary>
            /// Input is ignored; this function only pushes values outward.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
            }
        }
    }
}
