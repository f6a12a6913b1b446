/*
 * Builds a GPIO link for one channel's fader mute: a server-side FaderMute function that defaults
 * to false and is tied to a given GPI number. Its SoloGpiMuteLink switch is labelled "Link to GPI"
 * plus that number, stored in the showfile and not grouped.
 */
using PRIRORA.AudioServer.GPIOLogic;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace LiveAudioServer
{
    public sealed class FaderMuteGpioLink : LocalGpioLinkGenericFuncion
    {
        private static readonly BoolValueEventArgs DefaultValue = BoolValueEventArgs.False;

        public FaderMuteGpioLink(int channel, bool enabled, ushort gpiNumber)
            : base(
                DefaultValue,
                new NetworkFunctionId("FaderMute", AssignerRegularity.Channel, channel, 0, AssignerFunctionLocation.Server),
                gpiNumber)
        {
            var linkFunction = new SwitchGenericAssignerFunction(
                "SoloGpiMuteLink",
                AssignerRegularity.Channel,
                channel,
                0,
                new[] { "GLNK", "Link to GPI " + gpiNumber },
                this);
            SetFunctions(
                linkFunction,
                new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.GpiLink),
                new NoGenericGrouping(this));
            // When built disabled, only the switch's validity is cleared. The function, storage
            // and grouping are set up the same way as when enabled.
            if (!enabled)
            {
                linkFunction.SetValidity(false);
            }
        }
    }
}
