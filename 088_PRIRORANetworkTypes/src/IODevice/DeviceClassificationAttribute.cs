namespace PRIRORA.NetworkTypes.IODevice {
    using System;

    /// <summary>
    /// An attribute that associates a <see cref="Classification"/> with a device.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class DeviceClassificationAttribute : Attribute {
        private readonly Classification m_classification;

        public Classification Classification {
            get { return m_classification; }
        }

        /// <summary>
        /// Each attribute builds its own Classification, which still equals any other with the same
        /// title.
        /// </summary>
        public DeviceClassificationAttribute(string title, bool daisyChainable = false) {
            m_classification = new Classification(title, daisyChainable);
        }
    }
}
