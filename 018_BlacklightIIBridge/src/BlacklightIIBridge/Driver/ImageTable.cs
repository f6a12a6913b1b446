namespace BlacklightIIBridge.Driver
{
    using System;

    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Construction;

    /// <summary>Factory to create a custom device driver.</summary>
    /// <typeparam name="T0">
    /// The custom user driver type
    /// </typeparam>
    internal abstract class ImageTable<T0> : DeviceDriverFactory
    {
        #region Fields

        /// <summary>
        /// The device classification.
        /// </summary>
        private readonly DanteDeviceClassification device;

        #endregion

        #region Constructors and Destructors

        /// <summary>Initializes a new instance of the <see cref="ImageTable{T0}"/> class.</summary>
        /// <param name="device">The device.</param>
        protected ImageTable(DanteDeviceClassification device)
        {
            // The classification is fixed at construction; each concrete subclass passes its own
            // value and it cannot change afterwards.
            this.device = device;
        }

        #endregion

        #region Public Properties

        /// <summary>Gets the device classification.</summary>
        /// <value>The classification</value>
        public override DanteDeviceClassification DeviceClassification
        {
            get
            {
                // This returns the value given to the constructor, so all drivers this factory
                // makes share one classification.
                return this.device;
            }
        }

        /// <inheritdoc />
        public override Type DeviceType
        {
            get
            {
                // The driver type comes from the generic argument rather than from the
                // classification, so the two are set independently by the subclass.
                return typeof(T0);
            }
        }

        #endregion
    }
}
