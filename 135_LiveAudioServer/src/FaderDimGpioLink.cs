/*
 * Builds a GPIO link for one channel's fader dim: a server-side FaderDim function that defaults to
 * false and is tied to a given GPI number. Its SoloGpiDimLink switch is labelled with that number,
 * stored in the showfile and not grouped.
 */
using PRIRORA.AudioServer.GPIOLogic;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace LiveAudioServer
{
    public sealed class FaderDimGpioLink : LocalGpioLinkGenericFuncion
    {
        private static readonly BoolValueEventArgs DefaultValue = BoolValueEventArgs.False;

        public FaderDimGpioLink(int channel, bool enabled, ushort gpiNumber)
            : base(
                DefaultValue,
                new NetworkFunctionId("FaderDim", AssignerRegularity.Channel, channel, 0, AssignerFunctionLocation.Server),
                gpiNumber)
        {
            var linkFunction = new SwitchGenericAssignerFunction(
                "SoloGpiDimLink",
                AssignerRegularity.Channel,
                channel,
                0,
                new[] { "GLNK", "Link to GPI " + gpiNumber },
                this);
            SetFunctions(
                linkFunction,
                new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.GpiLink),
                new NoGenericGrouping(this));
            // A link built disabled still gets its function, storage and grouping, but its switch
            // is marked invalid.
            if (!enabled)
            {
                linkFunction.SetValidity(false);
            }
        }
    }
}
