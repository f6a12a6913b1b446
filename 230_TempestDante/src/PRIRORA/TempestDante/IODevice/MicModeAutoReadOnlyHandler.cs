namespace PRIRORA.TempestDante.IODevice
{
    using PRIRORA.WelveZo;
    using PRIRORA.WelveZo.Device;
    using PRIRORA.IODevice;
    using PRIRORA.IODevice.Parameter;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Parameters;
    using PRIRORA.TempestDante.IODevice.Control;
    using PRIRORA.UtilsLib;
    using System;

    /// <summary>
    /// This class makes microphone-only device parameters read-only when the input mode parameter is
    /// not configured as a microphone.
    /// </summary>
    public sealed class MicModeAutoReadOnlyHandler : HardwareObject
    {
        /// <summary>
        ///     The input mode parameter.
        /// </summary>
        private readonly Control.EnumDeviceParameter<AnalogueInputMode> inputModeParameter;

        /// <summary>
        ///     The mic mode only parameters.
        /// </summary>
        private readonly DeviceParameter[] micModeOnlyParameters;

        /// <summary>
        /// Initializes a new instance of the <see cref="MicModeAutoReadOnlyHandler" /> class.
        /// </summary>
        /// <param name="inputModeParameter">
        /// The input Mode parameter.
        /// </param>
        /// <param name="micModeOnlyParameters">
        /// The mic mode only parameters.
        /// </param>
        public MicModeAutoReadOnlyHandler(Control.EnumDeviceParameter<AnalogueInputMode> inputModeParameter, DeviceParameter[] micModeOnlyParameters)
        {
            // This is an assertion only; micModeOnlyParameters is not checked and a null array
            // fails at the Length test.
            PriroraAssert.Assert(inputModeParameter != null);

            this.inputModeParameter = inputModeParameter;
            this.micModeOnlyParameters = micModeOnlyParameters;

            // With nothing to guard, no handler is attached, which also keeps Dispose's
            // unsubscription harmless.
            if (this.micModeOnlyParameters.Length == 0)
            {
                return;
            }

            // The handler reacts to preview updates, so read-only state follows a pending
            // input-mode change before the value is committed.
            this.inputModeParameter.PreviewValueUpdated += this.HandleInputModePreviewValueUpdated;
        }

        /// <summary>
        /// React upon a change of the Input mode.
        /// </summary>
        /// <param name="inputModeIsLine">
        /// The input mode.
        /// </param>
        private void UpdateMicModeOnlyParameters(AnalogueInputMode inputModeIsLine)
        {
            // Any mode other than Mic counts as line, so for example every non-microphone
            // mode makes these parameters read-only.
            var microphoneModeIsLine = inputModeIsLine != AnalogueInputMode.Mic;
            foreach (var micModeOnlyParameter in this.micModeOnlyParameters)
            {
                // The input-mode parameter is passed as the source of the read-only request, so it
                // can be told apart from other sources.
                micModeOnlyParameter.UpdateReadOnly(this.inputModeParameter, microphoneModeIsLine, true);
            }
        }

        /// <summary>
        /// Prevent certain Parameters from being local writable.
        /// </summary>
        /// <param name="sender">The Hardware Object issuing the notification.</param>
        /// <param name="args">Parameter information.</param>
        private void HandleInputModePreviewValueUpdated(object sender, ParameterValueEventArgs<AnalogueInputMode> args)
        {
            this.UpdateMicModeOnlyParameters(args.Value);
        }

        /// <summary>
        /// Tidy up event handlers.
        /// </summary>
        /// <param name="disposing">
        /// If <see langword="true" />, called from <see cref="IDisposable.Dispose()" />.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // Removing a handler that was never added, as with an empty array, does
                    // nothing.
                    this.inputModeParameter.PreviewValueUpdated -= this.HandleInputModePreviewValueUpdated;
                }
            }
            finally
            {
                // The base is always disposed, even if unsubscribing throws.
                base.Dispose(disposing);
            }
        }
    }
}
