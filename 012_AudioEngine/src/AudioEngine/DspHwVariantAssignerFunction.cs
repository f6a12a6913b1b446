/*
 * Registers a per-console assigner function, named by the given prefix plus "DspHwVariant", that
 * is shown as an enum and starts from a DspHardwareVariant.Unknown value; values sent to it are
 * ignored.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;

namespace AudioEngine
{
    class DspHardwareVariantFunction : AssignerFunction
    {        
        #region Private Fields
        /// <summary>
        /// Static, so every instance made with any prefix passes this same starting value to the
        /// base class.
        /// </summary>
        private static readonly EnumValueEventArgs<DspHardwareVariant> currentFilter = EnumValueEventArgs<DspHardwareVariant>.GetEnumValueEventArgs(DspHardwareVariant.Unknown);
        #endregion Private Fields

        #region Public Constructors
        public DspHardwareVariantFunction(string namePrefix) : base(namePrefix + "DspHwVariant",  AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsEnum, currentFilter, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
        {
        }
        #endregion Public Constructors

        #region Protected Methods        
        /// <summary>
        /// Left empty, so input from displays changes nothing here.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
            
        }
        #endregion Protected Methods
    }
}
