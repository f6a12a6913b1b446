namespace AudioEngine
{
    /// <summary>
    /// SFP+ module diagnostic information.
    /// </summary>
    internal class MemorySite
    {
        /// <summary>
        /// All readings default to zero and false. Nothing here checks that readings match
        /// SfpPresent, so zeros can mean either "no module" or "not yet read".
        /// </summary>
        private bool sfpPresent;
        /// <summary>
        /// RX and TX power are stored in dBm, a logarithmic unit, so 0 dBm is 1 mW and not an
        /// absent signal.
        /// </summary>
        private float rxPower;
        private float txPower;
        private float temperature;
        private float vcc;

        /// <summary>
        /// Initialises a new instance of the <see cref="MemorySite"/> class.
        /// </summary>
        public MemorySite()
        {
        }

        /// <summary>
        /// Gets or sets a value indicating whether an SFP+ module is installed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if an SFP+ module is installed, false otherwise.
        /// </value>
        public bool SfpPresent
        {
            get
            {
                return this.sfpPresent;
            }

            set
            {
                this.sfpPresent = value;
            }
        }

        /// <summary>
        /// Gets or sets the SFP+ module RX power in dBm.
        /// </summary>
        /// <value>The SFP+ module RX power.</value>
        public float RxPwr
        {
            get
            {
                return this.rxPower;
            }

            set
            {
                this.rxPower = value;
            }
        }

        /// <summary>
        /// Gets or sets the SFP+ module TX power in dBm.
        /// </summary>
        /// <value>The SFP+ module TX power.</value>
        public float TxPwr
        {
            get
            {
                return this.txPower;
            }

            set
            {
                this.txPower = value;
            }
        }

        /// <summary>
        /// Gets or sets the SFP+ temperature.
        /// </summary>
        /// <value>The SFP+ temperature.</value>
        public float Temp
        {
            get
            {
                return this.temperature;
            }

            set
            {
                this.temperature = value;
            }
        }

        /// <summary>
        /// Gets or sets the SFP+ module power supply voltage.
        /// </summary>
        /// <value>The SFP+ module power supply voltage.</value>
        public float Vcc
        {
            get
            {
                return this.vcc;
            }

            set
            {
                this.vcc = value;
            }
        }
    }
}
