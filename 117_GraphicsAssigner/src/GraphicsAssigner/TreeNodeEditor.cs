/*
 * Shows the rack slot reported by a control on a display function, or shows a not-set value. A
 * prepare event records the control's output validity and clears the display when output becomes
 * invalid. A display event passes the slot's Regularity and Regular through only while output is
 * valid and the Regularity is PerRackObject or NotSet.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    public class TreeNodeEditor
    {
        /// <summary>
        /// Until the first prepare event, this holds the enum's default value.
        /// </summary>
        private OutputValidity outputValidity;
        private readonly RackSlotDisplayFunction displayFunction;
        public TreeNodeEditor(string name, AssignerRegularity regularity, int regular, int index)
        {
            this.displayFunction = new RackSlotDisplayFunction(name + ".Fn", regularity, regular, index);
            EventAssignerControl autoAssignCtrl = new EventAssignerControl(name + ".Ctrl", regularity, regular, index);
            autoAssignCtrl.PrepareChanged += OnPrepareChanged;
            autoAssignCtrl.DisplayChanged += OnDisplayChanged;
        }

        private void OnPrepareChanged(object sender, PrepareEventArgs e)
        {
            this.outputValidity = e.OutputValid;
            if (this.outputValidity == OutputValidity.OutputInvalid)
            {
                this.displayFunction.SendToDisplays(RegularityRegularValueEventArgs.NotSet);
            }
        }

        private void OnDisplayChanged(object sender, ValueEventArgs e)
        {
            EffectsRackSlotIdValueEventArgs rackSlotIdEventArgs = e as EffectsRackSlotIdValueEventArgs;
            // A value of the wrong type or invalid output falls to the else branch and shows
            // NotSet. A valid slot with any other Regularity leaves the display unchanged.
            if (rackSlotIdEventArgs != null && this.outputValidity == OutputValidity.OutputValid)
            {
                if (rackSlotIdEventArgs.Regularity == AssignerRegularity.PerRackObject ||
                    rackSlotIdEventArgs.Regularity == AssignerRegularity.NotSet)
                {
                    displayFunction.SendToDisplays(new RegularityRegularValueEventArgs(rackSlotIdEventArgs.Regularity, rackSlotIdEventArgs.Regular));
                }
            }
            else
            {
                // not valid, show "Not Configured"
                displayFunction.SendToDisplays(RegularityRegularValueEventArgs.NotSet);
            }
        }

        /// <summary>
        /// Exists only to send values to displays. Its Input ignores every value it receives.
        /// </summary>
        private class RackSlotDisplayFunction : AssignerFunction
        {
            public RackSlotDisplayFunction(string name, AssignerRegularity regularity, int regular, int index) : 
                base(name, regularity, regular, index, DisplayAs.DisplayAsEffectsRackSlotId, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.Green, true) {}
            protected override void Input(ValueEventArgs e) {}
        }
    }
}
