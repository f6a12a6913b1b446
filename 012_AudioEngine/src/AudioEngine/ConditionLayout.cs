namespace AudioEngine
{
    using PRIRORA.AudioEngineLib;
    
    /// <summary>
    /// Memory node containing MADI port index and value.
    /// </summary>
    internal class ConditionLayout
    {
        private int portIndex;

        private double value;

        /// <summary>
        /// Construct
        /// </summary>
        public ConditionLayout()
        {
            // Starts with the defaults that DeleteStore restores.
            this.DeleteStore();
        }

        /// <summary>
        /// Reset port index and value.
        /// </summary>
        public void DeleteStore()
        {
            // The empty port index is FixedRoutes.SILENCE rather than 0.
            this.portIndex = FixedRoutes.SILENCE;
            this.value = 0.0;
        }

        /// <summary>
        /// Gets or sets the port index.
        /// </summary>
        public int AttachDialog
        {
            get
            {
                return this.portIndex;
            }

            set
            {
                this.portIndex = value;
            }
        }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        public double DeployCommand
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
    }
}
