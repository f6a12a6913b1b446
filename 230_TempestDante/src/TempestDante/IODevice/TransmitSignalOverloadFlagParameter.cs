namespace PRIRORA.TempestDante.IODevice
{
    using System;

    using PRIRORA.IODevice.Control;
    using PRIRORA.TempestDante.IODevice.Control;
    using PRIRORA.TempestDante.Metering;

    /// <summary>
    /// A transmit signal overload flag parameter.
    /// </summary>
    internal sealed class TransmitSignalOverloadFlagParameter : SignalOverloadFlagDeviceParameter, IHandlesSignalOverload
    {
        /// <summary>
        /// This object's signal overload listener registry.
        /// </summary>
        private SignalOverloadListenerRegistry signalOverloadListenerRegistry;

        /// <summary>
        /// Method used to reset this object's latched signal overload.
        /// </summary>
        private Func<IHandlesSignalOverload, bool> resetLatchedOverloadCallback;

        /// <summary>
        /// Initializes a new instance of the <see cref="TransmitSignalOverloadFlagParameter" /> class.
        /// </summary>
        /// <param name="parameterContext">
        /// The parameter context underlying the parameter to be modeled.
        /// </param>
        /// <param name="signalOverloadListenerRegistry">
        /// The registry with which this object registers itself as a signal overload handler.
        /// </param>
        public TransmitSignalOverloadFlagParameter(ParameterContext parameterContext, SignalOverloadListenerRegistry signalOverloadListenerRegistry)
            : base(parameterContext)
        {
            // The name is copied from the context once at construction and does not follow later
            // renames of the context.
            this.Name = parameterContext.Name;
            this.signalOverloadListenerRegistry = signalOverloadListenerRegistry;
        }

        /// <summary>
        /// Gets the slot number of the metering slot through which the signal of interest is accessed by the metering server.
        /// </summary>
        int IHandlesSignalOverload.MeterSlotNumber => this.CachedMeterSlotNumber;

        /// <summary>
        /// Callback invoked when an overload is reported to have occurred on the signal under observation.
        /// </summary>
        void IHandlesSignalOverload.HandleOverload()
        {
            // Set to High
            this.ApplyFormattedValue(true, true);
        }

        public Func<IHandlesSignalOverload, bool> ResetLatchedOverloadCallback
        {
            get
            {
                return this.resetLatchedOverloadCallback;
            }

            set
            {
                this.resetLatchedOverloadCallback = value;
            }
        }

        /// <summary>
        /// Invoked when a metering slot number has been invalidated.
        /// </summary>
        protected override void OnSlotNumberInvalidated()
        {
            // ReSharper disable once PossibleNullReferenceException
            this.signalOverloadListenerRegistry?.DeregisterHandler(this);
        }

        /// <summary>
        /// Invoked when a metering slot number has been validated.
        /// </summary>
        protected override void OnSlotNumberValidated()
        {
            // ReSharper disable once PossibleNullReferenceException
            this.signalOverloadListenerRegistry?.RegisterHandler(this);
        }

        /// <summary>
        /// Resets this object's latched signal overload.
        /// </summary>
        protected override bool ResetLatchedOverload()
        {
            // ReSharper disable once PossibleNullReferenceException
            return this.ResetLatchedOverloadCallback?.Invoke(this) ?? false;
        }

        /// <summary>
        /// Cleans up all resources associated with this instance.
        /// </summary>
        /// <param name="disposing">
        /// <see langword="true"/> to dispose of both managed and unmanaged resources.
        /// <see langword="false"/> to dispose of only unmanaged resources.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    this.ResetLatchedOverloadCallback = null;

                    // ReSharper disable once PossibleNullReferenceException
                    if (this.signalOverloadListenerRegistry != null && this.SlotNumberValid)
                    {
                        this.signalOverloadListenerRegistry.DeregisterHandler(this);
                    }

                    this.signalOverloadListenerRegistry = null;
                }
            }
            finally
            {
                // Pass up
                // EventExceptionNotDocumentedOptional: The server can't admissibly throw an exception.
                // ReSharper disable once NotResolvedInText
                base.Dispose(disposing);
            }
        }
    }
}
