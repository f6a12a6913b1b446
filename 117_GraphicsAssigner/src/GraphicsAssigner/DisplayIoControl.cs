/*
 * Two display-only functions that each chain two helper controls. The first helper is assigned at
 * construction to "InsertRackSlot" plus the given suffix and reports a slot id. Each slot id
 * re-points the second helper at a per-slot function, and that helper's display updates are
 * forwarded. ComponentFactory forwards rack slot content and PageTable forwards LED state. A slot
 * id with zero regularity detaches the second helper and sends a fixed empty or off value. With an
 * empty suffix neither helper is created and nothing further is sent.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using System.Collections.Generic;

namespace GraphicsAssigner
{
    public class ComponentFactory : AssignerFunction
    {
        private readonly AutoEventAssignerControl slotHelper;
        private readonly AutoEventAssignerControl rackHelper;

        public ComponentFactory(string nextPropStore, AssignerRegularity syncObjectCache, int activeManager,
            int wrapperDisposed, string firstName)
            : base(nextPropStore, syncObjectCache, activeManager, wrapperDisposed,
                 DisplayAs.FXSlot, null, InputValidity.Id, OutputValidity.AnyMessage, DisplayUnits.Text, 0)
        {
            // A null or empty suffix returns before the helpers exist, so both fields stay null
            // and no handler is ever attached.
            if (string.IsNullOrEmpty(firstName))
                return;

            // Helper names are built from this function's name, so each instance gets its own
            // pair.
            slotHelper = new AutoEventAssignerControl(nextPropStore + "_HelperCtrl", AssignerRegularity.ArrayAssigner, 0, 0);
            slotHelper.DisplayChanged += OnSlotIdChanged;

            rackHelper = new AutoEventAssignerControl(nextPropStore + "_Rack_HelperCtrl", AssignerRegularity.ArrayAssigner, 0, 0);
            rackHelper.DisplayChanged += OnSlotContentChanged;

            var function = "InsertRackSlot" + firstName;
            // Only the slot helper is assigned here. The rack helper stays unassigned until the
            // first slot id arrives.
            Assigner.TheAssigner.AssignByName(slotHelper, function, syncObjectCache, activeManager, 0, AssignerFunctionLocation.ControlSurface);
        }

        /// <summary>
        /// One shared instance with default and zero fields, an empty id list and empty strings
        /// stands for "no slot content" in every ComponentFactory.
        /// </summary>
        private static readonly EffectsRackSlotContentValueEventArgs emptyContent = new EffectsRackSlotContentValueEventArgs(
            default(EffectsRackType), 0, 0, default(AssignerRegularity), 0, default(AssignerRegularity),
            new List<int>(), 0d, string.Empty, new string[0]);

        private void OnSlotIdChanged(object sender, ValueEventArgs args)
        {
            if (args is EffectsRackSlotIdValueEventArgs e)
            {
                // A nonzero regularity means a slot is reported, so the rack helper is pointed at
                // that slot's content using its regularity and regular.
                if (e.Regularity != 0)
                {
                    Assigner.TheAssigner.AssignByName(rackHelper, "FXRackSlotContent", e.Regularity, e.Regular, 0, AssignerFunctionLocation.ControlSurface);
                }
                else
                {
                    // With no slot, the rack helper is assigned "No Function" and empty content is
                    // sent. Without this, the display would keep showing the previous slot's
                    // content, because content updates only come from the rack helper.
                    Assigner.TheAssigner.AssignByName(rackHelper, "No Function", AssignerRegularity.WriteAssigner, 0, 0, AssignerFunctionLocation.ControlSurfaceAndOnAir);
                    SendToDisplays(emptyContent);
                }
            }
        }

        private void OnSlotContentChanged(object sender, ValueEventArgs args)
        {
            // Only slot content messages reach the display. Any other message type from the rack
            // helper is dropped.
            if (args is EffectsRackSlotContentValueEventArgs)
                SendToDisplays(args);
        }

        protected override void Input(ValueEventArgs e)
        { }
    }

    /// <summary>
    /// Same chaining as ComponentFactory, but the second helper feeds an LED instead of slot
    /// content.
    /// </summary>
    public class PageTable : AssignerFunction
    {
        private readonly AutoEventAssignerControl slotHelper;
        private readonly AutoEventAssignerControl rackHelper;

        public PageTable(string nextPropStore, AssignerRegularity syncObjectCache, int activeManager,
            int wrapperDisposed, string firstName)
            : base(nextPropStore, syncObjectCache, activeManager, wrapperDisposed,
                 DisplayAs.Led, null, InputValidity.Id, OutputValidity.AnyMessage, DisplayUnits.Text, 0)
        {
            if (string.IsNullOrEmpty(firstName))
                return;

            slotHelper = new AutoEventAssignerControl(nextPropStore + "_HelperCtrl", AssignerRegularity.ArrayAssigner, 0, 0);
            slotHelper.DisplayChanged += OnSlotIdChanged;

            rackHelper = new AutoEventAssignerControl(nextPropStore + "_Rack_HelperCtrl", AssignerRegularity.ArrayAssigner, 0, 0);
            rackHelper.DisplayChanged += OnLedChanged;

            var function = "InsertRackSlot" + firstName;
            Assigner.TheAssigner.AssignByName(slotHelper, function, syncObjectCache, activeManager, 0, AssignerFunctionLocation.ControlSurface);
        }

        private static readonly LedValueEventArgs ledOff = LedValueEventArgs.Off;

        private void OnSlotIdChanged(object sender, ValueEventArgs args)
        {
            if (args is EffectsRackSlotIdValueEventArgs e)
            {
                if (e.Regularity != 0)
                {
                    // For a reported slot, the rack helper's function supplies the LED value for
                    // that slot.
                    Assigner.TheAssigner.AssignByName(rackHelper, "DSPDeallocated", e.Regularity, e.Regular, 0, AssignerFunctionLocation.ControlSurface);
                }
                else
                {
                    Assigner.TheAssigner.AssignByName(rackHelper, "No Function", AssignerRegularity.WriteAssigner, 0, 0, AssignerFunctionLocation.ControlSurfaceAndOnAir);
                    // With no slot, the helper is detached and the shared off value is sent, so
                    // the LED does not stay lit from the previous slot.
                    SendToDisplays(ledOff);
                }
            }
        }

        private void OnLedChanged(object sender, ValueEventArgs args)
        {
            // Only LED messages are forwarded. Other types are ignored.
            if (args is LedValueEventArgs)
                SendToDisplays(args);
        }

        protected override void Input(ValueEventArgs e)
        { }
    }
}
