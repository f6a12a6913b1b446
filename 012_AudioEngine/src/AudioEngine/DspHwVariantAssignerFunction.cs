using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;

namespace AudioEngine
{
    class DspHwVariantAssignerFunction : AssignerFunction
    {        
        #region Private Fields
        private static readonly EnumValueEventArgs<DspHardwareVariant> currentFilter = new EnumValueEventArgs<DspHardwareVariant>(DspHardwareVariant.Undefined);
        #endregion Private Fields

        #region Public Constructors
        public DspHwVariantAssignerFunction(string namePrefix) : base(namePrefix + "DspHwVariant",  AssignerRegularity.Manual, NullInput.No, NullOutput.Yes, DisplayAs.e_Manager, currentFilter, InputValidity.Valid, OutputValidity.Always, DisplayUnits.None, LedColourType.Default, true)
        {
        }
        #endregion Public Constructors

        #region Protected Methods        
        protected override void Input(ValueEventArgs e)
        {
            
        }
        #endregion Protected Methods
    }
}
