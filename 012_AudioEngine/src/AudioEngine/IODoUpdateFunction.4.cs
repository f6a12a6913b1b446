/*
 * Connects the IODoUpdate assigner function to FirmwareUpdater. Its input validity follows
 * UpdateEnabled, a progress popup is reset when new firmware data is about to be sent, and a
 * three-integer input is passed on as an update request.
 */
using System;
using System.Collections.Generic;

using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;


namespace AudioEngine
{
    sealed internal class IODoUpdateFunction : AssignerFunction
    {
        private readonly FirmwareUpdater firmwareUpdater;

        public IODoUpdateFunction(FirmwareUpdater updater)
            : base("IODoUpdate", AssignerRegularity.asrProgressPopup, 0, 0, DisplayAs.ReadWrite_Momentary_Slider, null, InputValidity.ReadWrite, OutputValidity.ReadWrite, DisplayUnits.None, LedColourType.None, true)
        {
            firmwareUpdater = updater;
            
            firmwareUpdater.FirmwareUpdateDataChanged += OnFirmwareUpdateDataChanged;
            firmwareUpdater.EnabledStateChanged    += OnEnabledStateHasChanged;

            // Called after subscribing, so the initial validity matches the updater's current
            // state.
            UpdateEnabledState();
        }

        private void UpdateEnabledState()
        {
            // When updates are disabled the function becomes read-only, and it becomes read-write
            // again when they are enabled.
            SetInputValidity(firmwareUpdater.UpdateEnabled ? InputValidity.ReadWrite : InputValidity.ReadOnly, raiseEvent: true);
        }

        private void OnFirmwareUpdateDataChanged(object sender, EventArgs e)
        {
            // Sends a fresh progress state of true, empty text and 0 to the displays each time a
            // transfer begins.
            UpdateStatus(new ProgressPopupValueEventArgs(true, String.Empty, 0));
        }

        private void OnEnabledStateHasChanged(object sender, EventArgs e)
        {
            UpdateEnabledState();
        }

        public void UpdateStatus(ProgressPopupValueEventArgs status)
        {
            SendToDisplays(status);
        }

        /// <summary>
        /// Only IntListValueEventArgs is handled, and other inputs are ignored. The list is read as
        /// connector, chain index and card, so it must hold at least three values.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
            IntListValueEventArgs data = e as IntListValueEventArgs;
            if (data != null)
            {
                List<Int32> args = data.IntListValue;
                firmwareUpdater.RequestUpdate(args[0], args[1], (ControlInfo)args[2]);
            }
        }
    }
}
