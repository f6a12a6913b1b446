/*
 * Two display functions follow whichever effects-rack slot is inserted at a console position and
 * pass on data from that slot. Given a non-empty suffix, each constructor binds a slot-id helper
 * to "InsertRackSlot" plus the suffix. When that helper reports a slot id that has a regularity, a
 * second helper is rebound to a per-slot function, and that helper's values are forwarded to this
 * function's displays. A slot id with no regularity rebinds the second helper to "No Function" and
 * sends a fixed empty value instead. CommandService forwards slot content to a tree display, and
 * DatabaseLayout forwards a DSP state as an LED.
 */
using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using Utils = PRIRORA.UtilsLib.Utils;

namespace GraphicsAssigner
{
    public class CommandService :
        AssignerFunction
    {
        #region Constructors

        public CommandService(string name, AssignerRegularity regularity, int regular,
            int index, string rackSlotSuffix)
            : base(name, regularity, regular, index, DisplayAs.TreeDisplay,
                null, InputValidity.Valid, OutputValidity.Valid,
                DisplayUnits.NoUnits, LedColourType.NoLed, true)
        {
            // With no suffix, no helpers are created and no handlers are wired, so both helper
            // fields stay null and nothing here ever sends to the displays.
            if (string.IsNullOrEmpty(rackSlotSuffix))
            {
                return;
            }
            // Helper names come from this function's name. For example, "Cmd" gives
            // "Cmd_HelperCtrl" and "Cmd_Rack_HelperCtrl".
            slotIdControl = new AutoEventAssignerControl(name + "_HelperCtrl", AssignerRegularity.Internal, 0, 0);
            slotIdControl.DisplayChanged += OnRackSlotChanged;
            slotContentControl = new AutoEventAssignerControl(name + "_Rack_HelperCtrl",
                AssignerRegularity.Internal, 0, 0);
            slotContentControl.DisplayChanged += OnSlotContentChanged;
            // For example, suffix "A" binds to "InsertRackSlotA" at this function's regularity and
            // regular, with index 0.
            string functionName = "InsertRackSlot" + rackSlotSuffix;
            Assigner.TheAssigner.AssignByName(slotIdControl, functionName, regularity,
                regular, 0, AssignerFunctionLocation.Console);
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// This no-rack value with empty lists and strings is sent when no slot is inserted, so it
        /// replaces whatever content was last forwarded.
        /// </summary>
        private static readonly EffectsRackSlotContentValueEventArgs emptySlotContent =
            new EffectsRackSlotContentValueEventArgs(EffectsRackType.NoRack, 0,
                0, AssignerRegularity.None, 0, AssignerRegularity.None,
                new List<int>(), 0.0, "", new string[0]);

        #endregion

        #region Private Methods

        /// <summary>
        /// Events that are not slot-id args are dropped. A slot id's regularity and regular address
        /// that slot's content function, and the same helper is rebound on each slot change.
        /// </summary>
        private void OnRackSlotChanged(object sender, ValueEventArgs e)
        {
            var slotIdEventArgs = e as EffectsRackSlotIdValueEventArgs;

            if (slotIdEventArgs != null)
            {
                if (slotIdEventArgs.Regularity != AssignerRegularity.None)
                {
                    Assigner.TheAssigner
                        .AssignByName(slotContentControl, "FXRackSlotContent",
                            slotIdEventArgs.Regularity, slotIdEventArgs.Regular,
                            0, AssignerFunctionLocation.Console);
                }
                else
                {
                    // With no slot, the content helper is rebound to "No Function" at the local
                    // location, and the empty content is sent directly.
                    Assigner.TheAssigner
                        .AssignByName(slotContentControl, "No Function", AssignerRegularity.NoFunction,
                            0, 0, AssignerFunctionLocation.Local);
                    SendToDisplays(emptySlotContent);
                }
            }
        }

        /// <summary>
        /// Only slot-content values from the helper are forwarded. Other value types are ignored.
        /// </summary>
        private void OnSlotContentChanged(object sender, ValueEventArgs e)
        {
            if (e is EffectsRackSlotContentValueEventArgs)
            {
                SendToDisplays(e);
            }
        }

        #endregion

        #region Private Properties
        private readonly AutoEventAssignerControl slotIdControl;

        private readonly AutoEventAssignerControl slotContentControl;

        #endregion

        protected override void Input(ValueEventArgs e)
        {

        }
    }

    /// <summary>
    /// Follows the inserted rack slot the same way as CommandService, but binds the second helper
    /// to the slot's "DSPDeallocated" function and shows its state as an LED.
    /// </summary>
    public class DatabaseLayout :
        AssignerFunction
    {
        #region Constructors

        public DatabaseLayout(string name, AssignerRegularity regularity, int regular,
            int index, string rackSlotSuffix)
            : base(name, regularity, regular, index, DisplayAs.LedDisplay,
                null, InputValidity.Valid, OutputValidity.Valid,
                DisplayUnits.NoUnits, LedColourType.NoLed, true)
        {
            if (string.IsNullOrEmpty(rackSlotSuffix))
            {
                return;
            }
            slotIdControl = new AutoEventAssignerControl(name + "_HelperCtrl", AssignerRegularity.Internal, 0, 0);
            slotIdControl.DisplayChanged += OnRackSlotChanged;
            dspStateControl = new AutoEventAssignerControl(name + "_Rack_HelperCtrl", AssignerRegularity.Internal, 0, 0);
            dspStateControl.DisplayChanged += OnDspStateChanged;
            string functionName = "InsertRackSlot" + rackSlotSuffix;
            Assigner.TheAssigner.AssignByName(slotIdControl, functionName, regularity,
                regular, 0, AssignerFunctionLocation.Console);
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// Sent when no slot is inserted, which turns the LED off with no colour.
        /// </summary>
        private static readonly LedValueEventArgs ledOff =
            new LedValueEventArgs(LedStatus.Off, LedColourType.NoLed, LedColourType.NoLed);

        #endregion

        #region Private Methods

        private void OnRackSlotChanged(object sender, ValueEventArgs e)
        {
            var slotIdEventArgs = e as EffectsRackSlotIdValueEventArgs;

            if (slotIdEventArgs != null)
            {
                if (slotIdEventArgs.Regularity != AssignerRegularity.None)
                {
                    Assigner.TheAssigner
                        .AssignByName(dspStateControl, "DSPDeallocated", slotIdEventArgs.Regularity,
                            slotIdEventArgs.Regular, 0,
                            AssignerFunctionLocation.Console);
                }
                else
                {
                    Assigner.TheAssigner
                        .AssignByName(dspStateControl, "No Function", AssignerRegularity.NoFunction,
                            0, 0, AssignerFunctionLocation.Local);
                    SendToDisplays(ledOff);
                }
            }
        }

        /// <summary>
        /// Only LED values from the DSP-state helper are forwarded.
        /// </summary>
        private void OnDspStateChanged(object sender, ValueEventArgs e)
        {
            if (e is LedValueEventArgs)
            {
                SendToDisplays(e);
            }
        }

        #endregion

        #region Private Properties

        private readonly AutoEventAssignerControl slotIdControl;

        private readonly AutoEventAssignerControl dspStateControl;

        #endregion

        protected override void Input(ValueEventArgs e)
        {

        }
    }
}
