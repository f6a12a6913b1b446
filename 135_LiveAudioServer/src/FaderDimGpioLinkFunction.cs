/*
 * A per-fader link between a dim function and a GPIO number. It registers the "SoloGpiDimLink"
 * switch, whose label names the GPIO. It also sets showfile storage and no grouping. When isValid
 * is false, the function is still fully built, but its switch is marked invalid.
 */
using PRIRORA.AudioServer.GPIOLogic;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace LiveAudioServer
{
    public sealed class FaderDimGpioLinkFunction : LocalGpioLinkGenericFuncion
    {
        private static readonly BoolValueEventArgs defaultValue = BoolValueEventArgs.False;

        public FaderDimGpioLinkFunction(int faderIndex, bool isValid, ushort gpioNumber)
            : base(defaultValue, new NetworkFunctionId("FaderDim", AssignerRegularity.P1_FDMST, faderIndex), gpioNumber)
        {
            SwitchGenericAssignerFunction linkFunction;
            // The label text includes the GPIO number. For example, fader 3 shows "Link to GPI 5".
            base.SetFunctions(linkFunction = new SwitchGenericAssignerFunction("SoloGpiDimLink", AssignerRegularity.P1_FDMST, faderIndex, new string[]
            {
                "GLNK",
                "Link to GPI " + gpioNumber.ToString()
            }, this), new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.ActivatorSettings), new NoGenericGrouping(this));
            // Only the switch's validity is cleared. The GPIO link and storage are still set up as
            // usual.
            if (!isValid)
            {
                linkFunction.SetValidity(false);
            }
        }
    }
}
