using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.ValdaRio;


namespace PRIRORA.USBTiles
{
    /// <summary>
    /// A function to force device re-detection.
    /// This takes a non-settable function and places it onto a settable button.
    /// </summary>
    public class PromptTileDetectionAssignerFunction :
        BoolGenericFunction
    {
        /// <summary>
        /// Short and long keyword forms for the switch.
        /// </summary>
        static string[] theKeywords = new[] {"Det", "Detect Devices"};

        public PromptTileDetectionAssignerFunction(string name, AssignerRegularity regularity, int regular, int index)
            : base(BoolValueEventArgs.False, false)
        {
            base.SetFunctions(
                new SwitchGenericAssignerFunction(name, regularity, regular, index, theKeywords, this),
                new NoGenericStorage(this),
                new NoGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            // Every set of the switch asks for re-detection; no state is kept.
            PriroraDeviceDetector.PromptRedetection("User request");
        }
    }
}
