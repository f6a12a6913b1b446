namespace PRIRORA.BulkIO.GenericControl.Functions
{
    using System;

    using PRIRORA.GenericFunctionLib;
    using PRIRORA.IODevice;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// A <see cref="RedundancyEnabledStateFunction"/> applied to the Backup port in a HardwareRedundancy pair. 
    /// Changes to this function or its paired Main <see cref="MainRedundancyEnabledStateFunction"/> are coordinated.
    /// </summary>
    public sealed class BackupRedundancyEnabledStateFunction : RedundancyEnabledStateFunction
    {
        /// <summary>
        /// The paired Main function.
        /// </summary>
        private MainRedundancyEnabledStateFunction mainFunction;

        /// <summary>
        /// The processing update originating from main port slot.
        /// </summary>
        private bool processingUpdateOriginatingFromMainPort;

        /// <summary>
        /// Initializes a new instance of the <see cref="BackupRedundancyEnabledStateFunction"/> class.
        /// </summary>
        /// <param name="functionId">
        /// The identifier of this function.
        /// </param>
        /// <param name="redundantComponent">
        /// Hardware this function sits on, which must host redundancy
        /// </param>
        public BackupRedundancyEnabledStateFunction(FunctionId functionId, IHasConfigurableHardwareRedundancy redundantComponent)
            : base(functionId, redundantComponent)
        {
        }

        /// <summary>
        /// This is true only while a change that came from the main port is being applied, so the
        /// backup does not echo it back to the main.
        /// </summary>
        private bool ProcessingUpdateOriginatingFromMainPort
        {
            get
            {
                return this.processingUpdateOriginatingFromMainPort;
            }

            set
            {
                this.processingUpdateOriginatingFromMainPort = value;
            }
        }

        /// <summary>
        /// Gets or sets the corresponding function for the main port
        /// </summary>
        public MainRedundancyEnabledStateFunction MainFunction
        {
            get
            {
                return this.mainFunction;
            }

            set
            {
                // The pairing can be set only once; a second assignment throws, even when it is
                // the same function.
                if (this.mainFunction != null)
                {
                    throw new InvalidOperationException("Counterpart main port may not be changed once set");
                }
                this.mainFunction = value;
                // The value is copied from the main function immediately, so the backup starts in
                // line with the main.
                this.MainFunction.UpdatedHardware += this.OnMainFunctionUpdatedHardware;
                this.SyncFromMainFunction();
            }
        }

        /// <summary>
        /// Method called when the paired Main redundancy function updates the value of its redundant hardware.
        /// </summary>
        /// <param name="sender">Event Source</param>
        /// <param name="e">Event Arguments</param>
        private void OnMainFunctionUpdatedHardware(object sender, EventArgs e)
        {
            this.ProcessingUpdateOriginatingFromMainPort = true;
            // The finally clears the flag even if syncing throws, so later local changes still
            // reach the main function.
            try
            {
                this.SyncFromMainFunction();
            }
            finally
            {
                this.ProcessingUpdateOriginatingFromMainPort = false;
            }
        }

        /// <summary>
        /// Ensures this function carries the same value
        /// as the paired Main <see cref="RedundancyEnabledStateFunction"/>.
        /// </summary>
        private void SyncFromMainFunction()
        {
            MainRedundancyEnabledStateFunction mainFunction = MainFunction;

            if (mainFunction == null)
            {
                return;
            }

            // sync this function to the main function's value
            BoolValueEventArgs value = mainFunction.CurrentBoolValue.BoolValue ? BoolValueEventArgs.True : BoolValueEventArgs.False;
            // This sets the backup's value from the main with no particular origin.
            this.SetValue(value, false, FunctionNewValueOrigin.Unknown);
        }

        /// <summary>
        /// Updates the paired Main function without changing this backup function.
        /// </summary>
        private void UpdateMainFunction()
        {
            MainRedundancyEnabledStateFunction mainFunction = MainFunction;

            if (mainFunction != null)
            {
                // The main function is updated with no particular origin and false.
                mainFunction.SetValue(CurrentBoolValue, false, FunctionNewValueOrigin.Unknown);
            }
        }

        /// <inheritdoc />
        protected override void UpdateHardware()
        {
            base.UpdateHardware();

            // if the enabled state was caused by a change in the main port, don't try to update it back.
            if (!this.ProcessingUpdateOriginatingFromMainPort)
            {
                this.UpdateMainFunction();
            }
        }
    }
}
