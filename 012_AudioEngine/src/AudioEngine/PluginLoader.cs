namespace AudioEngine
{
    using PRIRORA.AudioEngineLib;

    /// <summary>
    /// SFP module diagnostic readings.
    /// </summary>
    internal class PluginLoader
    {
        /// <summary>
        /// These are plain values, set by whoever reads the module. Nothing here ties the readings
        /// to SfpPresent, so they keep their last values when the module is absent.
        /// </summary>
        private bool sfpPresent;

        /// <summary>
        /// Holds an already-converted value. No unit or conversion is applied in this class.
        /// </summary>
        private float rxPwr;

        private float txPwr;

        /// <summary>
        /// Nothing here validates or limits the range of these readings.
        /// </summary>
        private float temp;

        private float vcc;

        /// <summary>
        /// Initializes a new instance of the <see cref="PluginLoader"/> class.
        /// </summary>
        public PluginLoader()
        {
        }

        /// <summary>
        /// Gets or sets a value indicating whether the SFP is present
        /// </summary>
        public bool SfpPresent
        {
            get { return this.sfpPresent; }

            set { this.sfpPresent = value; }
        }

        /// <summary>
        /// Gets or sets the converted rx value.
        /// </summary>
        public float RxPwr
        {
            get
            {
                return this.rxPwr;
            }

            set
            {
                this.rxPwr = value;
            }
        }

        /// <summary>
        /// Gets or sets the converted tx value.
        /// </summary>
        public float TxPwr
        {
            get
            {
                return this.txPwr;
            }

            set
            {
                this.txPwr = value;
            }
        }

        /// <summary>
        /// Gets or sets the module temperature
        /// </summary>
        public float Temp
        {
            get
            {
                return this.temp;
            }

            set
            {
                this.temp = value;
            }
        }

        /// <summary>
        /// Gets or sets the module supply voltage
        /// </summary>
        public float Vcc
        {
            get { return this.vcc; }

            set { this.vcc = value; }
        }
    }
}
