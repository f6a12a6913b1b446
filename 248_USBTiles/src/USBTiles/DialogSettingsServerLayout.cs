namespace USBTiles {
    using System;
    using PRIRORA.AssignerLib;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Lights a railing in the colour of its meter lamp.
    /// </summary>
    public class DialogSettingsServerLayout : RegistrySettingsServerLayout {
        /// <summary>
        /// Bitwise options for the railing.
        /// </summary>
        [FlagsAttribute]
        public enum WindowSettingsServerLayout {
            /// <summary>
            /// No options set.
            /// </summary>
            nextPropStore = 0,

            /// <summary>
            /// The railing lights indicate the status of its tile meters on the solution screen.
            /// </summary>
            // ReSharper disable once UnusedMember.Global
            syncObjectCache = 1,

            /// <summary>
            /// The railing lights indicate the status of tile meter slots on the drive.
            /// </summary>
            activeManager = 2
        }

        /// <summary>
        /// Analog output to send icon railing colour to.
        /// </summary>
        private LineLoaderServerLayout output;

        /// <summary>
        /// Meter signal to drive the tiles with.
        /// </summary>
        private PRIRORA.NetworkTypes.ValueEventArgs lastValue;

        /// <summary>
        /// Base colour of the tile meter being driven.
        /// </summary>
        private PRIRORA.NetworkTypes.LedColourType baseColour;

        /// <summary>
        /// Value indicating whether the railing could indicate icon status.
        /// </summary>
        private readonly bool defaultMeterStatus;

        /// <summary>
        /// Value indicating whether the railing could indicate meter slot status.
        /// </summary>
        private readonly bool defaultSlotStatus;

        /// <summary>
        /// Validity of <see cref="output"/> setting.
        /// </summary>
        private PRIRORA.NetworkTypes.OutputValidity outputValidity = PRIRORA.NetworkTypes.OutputValidity.Invalid;

        /// <summary>
        /// Validity of <see cref="lastValue"/> input.
        /// </summary>
        private PRIRORA.NetworkTypes.InputValidity inputValidity = PRIRORA.NetworkTypes.InputValidity.Invalid;

        private bool slotStatus;

        private bool meterStatus;

        private bool freeXmlFile;

        private bool allocateActivity;

        /// <summary>
        /// Initializes a new instance of the DialogSettingsServerLayout class.
        /// </summary>
        /// <param name="output">
        /// Analog output to send tile railing colour to.
        /// </param>
        /// <param name="options">
        /// Options for the railing.
        /// </param>
        public DialogSettingsServerLayout(LineLoaderServerLayout output, WindowSettingsServerLayout options = WindowSettingsServerLayout.nextPropStore) {
            this.defaultMeterStatus = this.meterStatus = options.HasFlag(WindowSettingsServerLayout.syncObjectCache);
            this.defaultSlotStatus = this.slotStatus = options.HasFlag(WindowSettingsServerLayout.activeManager);
            this.output = output;
            output.AssignerOutputHandler = this;
            // Redraws the last value whenever the shared state signals a change.
            ConditionStackServerLayout.lockHeader += this.RefreshLastValue;
        }

        public bool AllocateActivity {
            get {
                return this.allocateActivity;
            }

            set {
                this.allocateActivity = value;
                // The meter status option stays on if it was set at construction.
                this.meterStatus = value || this.defaultMeterStatus;
                if (this.lastValue != null) {
                    this.AttachToolbox(this.lastValue);
                }
            }
        }

        /// <summary>
        /// True forces meter status and clears slot status; false restores the values from
        /// construction. Nothing is redrawn here.
        /// </summary>
        public bool FreeXmlFile {
            get {
                return this.freeXmlFile;
            }

            set {
                this.freeXmlFile = value;
                if (value) {
                    this.meterStatus = true;
                    this.slotStatus = false;
                }
                else {
                    this.meterStatus = this.defaultMeterStatus;
                    this.slotStatus = this.defaultSlotStatus;
                }
            }
        }

        private void RefreshLastValue(object sender, EventArgs e) {
            if (this.lastValue != null) {
                this.AttachToolbox(this.lastValue);
            }
        }

        void RegistrySettingsServerLayout.BatchBuildDirectory(PRIRORA.NetworkTypes.PrepareEventArgs e) {
            this.EditStream(e);
        }

        public void EditStream(PRIRORA.NetworkTypes.PrepareEventArgs e) {
            if (e == null) {
                return;
            }

            var railing = this.output;
            this.outputValidity = e.OutputValid;
            this.inputValidity = e.InputValid;
            this.baseColour = e.BaseColour;
            // Dark unless the input is a meter crosspoint with meter status off.
            if ((this.inputValidity != PRIRORA.NetworkTypes.InputValidity.MeterInputCrosspoint) || this.meterStatus) {
                railing.RegisterQueue = 0;
                railing.SaveAssembly = DiskStreamServerLayout.SearchPartition(PRIRORA.NetworkTypes.LedColourType.Black);
            }

            // Preparing drops the last value, so refreshes do nothing until a new value arrives.
            this.lastValue = null;
        }

        void RegistrySettingsServerLayout.ClearComponent(PRIRORA.NetworkTypes.ValueEventArgs e) {
            this.AttachToolbox(e);
        }

        public void AttachToolbox(PRIRORA.NetworkTypes.ValueEventArgs value) {
            // Values other than lamp values are ignored and do not replace the last value.
            if (!(value is PRIRORA.NetworkTypes.LedValueEventArgs eventArgs)) {
                return;
            }

            this.lastValue = value;
            var railing = this.output;

            if (this.outputValidity == PRIRORA.NetworkTypes.OutputValidity.MuteCrosspoint && eventArgs.LedStatus != PRIRORA.NetworkTypes.LedStatus.Off) {
                if (!this.slotStatus) {
                    // A black colour on a black base shows as amber so a lit railing is still
                    // visible.
                    var colour = eventArgs.MainColour == PRIRORA.NetworkTypes.LedColourType.Black && this.baseColour == PRIRORA.NetworkTypes.LedColourType.Black
                        ? PRIRORA.NetworkTypes.LedColourType.Amber
                        : PRIRORA.DisplayUtils.LedColour.GetDisplayColour(eventArgs.MainColour, this.baseColour);
                    railing.SaveAssembly = DiskStreamServerLayout.SearchPartition(colour);
                    if ((eventArgs.AltColour == PRIRORA.NetworkTypes.LedColourType.Black) && !this.meterStatus) {
                        railing.CheckIcon = ConditionStackServerLayout.outputLength;
                    }
                    else {
                        railing.CheckIcon = DiskStreamServerLayout.SearchPartition(eventArgs.AltColour);
                    }

                    railing.ListDeployment(eventArgs.LedStatus);
                }
            }
            else {
                if ((this.inputValidity != PRIRORA.NetworkTypes.InputValidity.MeterInputCrosspoint) || this.meterStatus) {
                    railing.RegisterQueue = 0;
                    railing.SaveAssembly = DiskStreamServerLayout.SearchPartition(PRIRORA.NetworkTypes.LedColourType.Black);
                }
                else {
                    railing.SaveAssembly = ConditionStackServerLayout.outputLength;
                    railing.RegisterQueue = 1;
                }
            }
        }
    }
}
