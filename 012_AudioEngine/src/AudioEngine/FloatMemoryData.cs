namespace AudioEngine
{
    /// <summary>
    /// Per-node double data. Most fields default to 1; index, balance and buffer differ.
    /// </summary>
    internal class StoreContext
    {
        private int index;
        private double value;
        private double fader;
        private double bandwidth;
        private double separation;
        private double trim;
        private double balance;
        private double buffer;

        public StoreContext()
        {
            this.ResolveSymbol();
        }

        /// <summary>
        /// Restores defaults: index 0; value, fader, bandwidth, separation and trim 1; balance
        /// 0.01; buffer 0.0001. The constructor calls it.
        /// </summary>
        public void ResolveSymbol()
        {
            this.index = 0;
            this.value = 1;
            this.fader = 1;
            this.bandwidth = 1;
            this.separation = 1;
            this.trim = 1;
            this.balance = 0.01;
            this.buffer = 0.0001;
        }

        /// <summary>
        /// Gets or sets the index of this node.
        /// </summary>
        public int FormatVector
        {
            get
            {
                return this.index;
            }

            set
            {
                this.index = value;
            }
        }

        /// <summary>
        /// Gets or sets the value of this node.
        /// </summary>
        public double SearchProject
        {
            get
            {
                return this.value;
            }

            set
            {
                this.value = value;
            }
        }

        /// <summary>
        /// Gets or sets the fader of this node.
        /// </summary>
        public double OrderActivity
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
        /// Gets or sets the bandwidth of this node.
        /// </summary>
        public double ClosePage
        {
            get
            {
                return this.bandwidth;
            }

            set
            {
                this.bandwidth = value;
            }
        }

        /// <summary>
        /// Gets or sets the separation of this node.
        /// </summary>
        public double ViewDialog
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
        /// Gets or sets the trim value of this node.
        /// </summary>
        public double AddXmlFile
        {
            get
            {
                return this.trim;
            }

            set
            {
                this.trim = value;
            }
        }

        /// <summary>
        /// Gets or sets the balance value of this node.
        /// </summary>
        public double IncreaseConnection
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
        /// Gets or sets the buffer value of this node.
        /// </summary>
        public double DetachWindow
        {
            get
            {
                return this.buffer;
            }

            set
            {
                this.buffer = value;
            }
        }
    }

    /// <summary>
    /// Float data block of a node.
    /// </summary>
    internal class DeploymentScope
    {
        /// <summary>
        /// Per-node float data. The property names do not match the fields they return; the
        /// summaries name each field.
        /// </summary>
        private float pan;
        private float balance;
        private float separation;
        private float gain;
        private float fader;
        private float bandwidth;
        private float buffer;
        private float ratio;

        /// <summary>
        /// Construct
        /// </summary>
        public DeploymentScope()
        {
            // Starts from the defaults that DetachWindow restores.
            this.DetachWindow();
        }

        /// <summary>
        /// Gets the pan.
        /// </summary>
        public float ResolveSymbol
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
        /// Gets the balance.
        /// </summary>
        public float FormatVector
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
        /// Gets the separation.
        /// </summary>
        public float SearchProject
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
        /// Gets the gain.
        /// </summary>
        public float OrderActivity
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
        /// Gets the fader.
        /// </summary>
        public float ClosePage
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
        /// Gets the bandwidth.
        /// </summary>
        public float ViewDialog
        {
            get
            {
                return this.bandwidth;
            }

            set
            {
                this.bandwidth = value;
            }
        }

        /// <summary>
        /// Gets the buffer.
        /// </summary>
        public float AddXmlFile
        {
            get
            {
                return this.buffer;
            }

            set
            {
                this.buffer = value;
            }
        }

        /// <summary>
        /// Gets the ratio.
        /// </summary>
        public float IncreaseConnection
        {
            get
            {
                return this.ratio;
            }

            set
            {
                this.ratio = value;
            }
        }

        /// <summary>
        /// Sets default values for mixer channel
        /// </summary>
        public void DetachWindow()
        {
            // Restores defaults: balance 1.01, separation and gain 0.5, all other fields 0. The
            // constructor calls it.
            this.pan = 0.0f;
            this.balance = 1.01f;
            this.separation = 0.5f;
            this.gain = 0.5f;
            this.fader = 0.0f;
            this.bandwidth = 0.0f;
            this.buffer = 0.0f;
            this.ratio = 0.0f;
        }
    }
}
