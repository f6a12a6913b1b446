using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace AudioEngine
{
    /// <summary>
    /// Assigner control that starts a card firmware update. It accepts input only while the rate
    /// allows updates.
    /// </summary>
    internal sealed class IODoUpdateFunction : AssignerFunction
    {
        private readonly FirmwareUpdateControl parentData;

        /// <summary>
        /// Setting this to true turns on process stepping for firmware updates.
        /// Process step must follow update operation and be called 3 times.
        /// </summary>
        const Boolean enableProcessSteppingForFirmwareUpdates = true;

        /// <summary>
        /// IODoUpdate handler constructor
        /// </summary>
        /// <param name="parentData"></param>
        public IODoUpdateFunction(FirmwareUpdateControl parentData) : base("IODoUpdate", AssignerRegularity.IOAssignerDataRoot, 0, 0,
            DisplayAs.Checkmark, null, InputValidity.ValidOnePosition, OutputValidity.AlwaysValid, DisplayUnits.Boolean, LedColourType.ColourGreenOrRed, enableProcessSteppingForFirmwareUpdates)
        {
            this.parentData = parentData;
            this.parentData.FirmwareUpdated += parentData_FirmwareUpdated;
            this.parentData.IsEnabledChanged += parentData_IsEnabledChanged;
            SetInputValidityBasedOnParent();
        }

        /// <summary>
        /// Sets the input validity based on the validity of this firmware update level
        /// </summary>
        private void SetInputValidityBasedOnParent()
        {
            // Input is disabled whenever the firmware control is disabled.
            SetInputValidity(parentData.IsEnabled ? InputValidity.ValidOnePosition : InputValidity.NotValid, true);
        }

        // Fires when a firmware process step has completed
        void parentData_FirmwareUpdated(object sender, System.EventArgs e)
        {
            // Firmware updates return either a list to evaluate or whether the process is done or not
            ProgressPopupValueEventArgs progressPopupValueEventArgs  =  new ProgressPopupValueEventArgs(true, string.Empty, 0);
            SendProgressUpdate(progressPopupValueEventArgs);
        }

        // Fires when parentData IsEnabled changes
        void parentData_IsEnabledChanged(object sender, System.EventArgs e)
        {
            SetInputValidityBasedOnParent();
        }

        public void SendProgressUpdate(ProgressPopupValueEventArgs arg)
        {
            SendToDisplays(arg);
        }

        protected override void Input(ValueEventArgs e)
        {
            // Only support int list
            IntListValueEventArgs valueEventArgs = e as IntListValueEventArgs;
            if (valueEventArgs != null)
            {
                List<Int32> list = valueEventArgs.IntListValue;
                // The list must hold the connector, then the daisy index, then the card number. A
                // shorter list throws, and other value types are ignored.
                parentData.StartUpdate(list[0], list[1], (FirmwareCard) list[2]);
            }
        }
    }
}
