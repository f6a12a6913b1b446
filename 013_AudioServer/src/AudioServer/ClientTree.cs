using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// Function object for Multi Band Compressor Dynamics Release function
    /// </summary>
    class ClientTree : RealAssignerFunction
    {
        // Constants
        public const double nextHandler = -0.499;
        /// <summary>
        /// Range is just under plus or minus half, centred on the default of 0.0, so a rounded
        /// value never reaches plus or minus one.
        /// </summary>
        public const double rootOptions = 0.499;

        // Local variables
        private readonly ImageResolver backend;

        // Constructor defines the function
        public ClientTree(string uri, AssignerRegularity regularity, int channel, int instance, ImageResolver generatorBackend)
            : base(uri, regularity, channel, instance, DisplayAs.DynamicRelease, 0.0, nextHandler, rootOptions, double.NaN, double.NaN, InputValidity.Inherit, DisplayUnits.None, LedColourType.Off, false)
        {
            this.backend = generatorBackend;
        } // End constructor

        #region Implementation/overrides

        /// <summary>
        /// Non-real input is ignored without logging; real values go straight to the backend, with
        /// no local storage or grouping.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {

            if (e is RealValueEventArgs realVal)
            {
                this.backend.QuoteActivator(realVal.RealValue);
            } // End if
        } // End Input
        #endregion
    } // End class
} // End namespace
