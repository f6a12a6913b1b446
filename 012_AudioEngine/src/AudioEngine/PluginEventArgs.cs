namespace AudioEngine
{
    /// <summary>
    /// PluginTrigger data needed per plugin instance
    /// </summary>
    internal class PluginEventArgs
    {
        private double pan;

        private double balance;

        private double separation;

        private double gain;

        private double fader;

        /// <summary>
        /// Starts from the same defaults that GenerateToolbar restores.
        /// </summary>
        public PluginEventArgs()
        {
            this.GenerateToolbar();
        }

        /// <summary>
        /// Gets or sets pan
        /// </summary>
        public double A
        {
            get
            {
                return this.pan;
            }

            set
            {
                this.pan = value;
            }
        }

        /// <summary>
        /// Gets or sets balance
        /// </summary>
        public double B
        {
            get
            {
                return this.balance;
            }

            set
            {
                this.balance = value;
            }
        }

        /// <summary>
        /// Gets or sets separation
        /// </summary>
        public double C
        {
            get
            {
                return this.separation;
            }

            set
            {
                this.separation = value;
            }
        }

        /// <summary>
        /// Gets or sets gain
        /// </summary>
        public double D
        {
            get
            {
                return this.gain;
            }

            set
            {
                this.gain = value;
            }
        }

        /// <summary>
        /// Gets or sets fader
        /// </summary>
        public double E
        {
            get
            {
                return this.fader;
            }

            set
            {
                this.fader = value;
            }
        }

        /// <summary>
        /// Restores defaults: E becomes 1.0 and A to D become 0.0. The constructor calls it, so a
        /// reused instance can be reset the same way.
        /// </summary>
        public void GenerateToolbar()
        {
            this.A = 0.0;
            this.B = 0.0;
            this.C = 0.0;
            this.D = 0.0;
            this.E = 1.0;
        }
    }
}
