namespace AudioEngine
{
    using PRIRORA.Blacklight;

    /// <summary>
    /// Class to create and manage a Blacklight Port for the external051 Card Firmware Update Class
    /// </summary>
    internal class SymbolService
    {
		private int portIndex;

        // An array of update functions, one per firmware image
        internal ActionEventArgs[] updateFunctions;

        /// <summary>
        /// Two update functions per port, one for each firmware image, in Primary then Secondary
        /// order.
        /// </summary>
        public SymbolService(int portIndex)
        {
            this.BlacklightPortIndex = portIndex;
            this.updateFunctions = new[]
                {
                    new ActionEventArgs(this.BlacklightPortIndex, OptionsLayout.Primary),
                    new ActionEventArgs(this.BlacklightPortIndex, OptionsLayout.Secondary)
                };
        }

        public int BlacklightPortIndex
        {
            get
            {
                return this.portIndex;
            }

            private set
            {
                this.portIndex = value;
            }
        }

        /// <summary>
        /// Passes the same device status to both image functions.
        /// </summary>
        public void DeleteStore(BlacklightDeviceStatus status)
        {
            foreach (var x in this.updateFunctions)
            {
                x.FormatVector(status);
            }
        }

        internal void AttachDialog()
        {
            foreach (var x in this.updateFunctions)
            {
                x.ResolveSymbol();
            }
        }

        /// <summary>
        /// The values start at 1, not 0.
        /// </summary>
        internal enum OptionsLayout
        {
            // first firmware image
            Primary = 1,

            // second firmware image
            Secondary = 2
        }
    }
}
