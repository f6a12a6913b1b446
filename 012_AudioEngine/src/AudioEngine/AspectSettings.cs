/*
 * Publishes a DSP hardware variant value as an assigner function whose ID is the given output ID
 * followed by "DspHwVariant". It starts at the enum's default value and ignores any input.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;


namespace AudioEngine
{
    /// <summary>
    /// Displays the DSP hardware variant.
    /// </summary>
    internal class AspectSettings : AssignerFunction
    {
        public AspectSettings(string outputID)
            : base(
            outputID + "DspHwVariant",
            AssignerRegularity.Unique,
            parentID: 0,
            myID: 0,
            displayAs: DisplayAs.DspHardwareVariant,
            inputValue: defaultValue,
            readGetClasses: InputValidity.MustBeRecognised,
            saveValueClasses: OutputValidity.CanOnlyGo2Client,
            displayUnits: DisplayUnits.Unknown,
            ledColourType: LedColourType.None,
            isDfltRevertable: true)
        {
        }

        /// <summary>
        /// Shared by every instance; static initialisation finishes before the first constructor
        /// runs, so the base call never receives null here.
        /// </summary>
        private static readonly EnumValueEventArgs<DspHardwareVariant> defaultValue = new EnumValueEventArgs<DspHardwareVariant>(default(DspHardwareVariant));


        ///<summary>Input processing method, concrete subclasses should override either this method or, preferably, StoreValid.</summary>
        protected override void Input(ValueEventArgs e)
        { }
    }
}
