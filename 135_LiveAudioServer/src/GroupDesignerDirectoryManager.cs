/*
 * GPIO link for a channel's fader dim. It defaults to false and is identified as "FaderDim" for
 * the instantaneous channel on the audio server, bound to the given GPI number. It attaches a
 * "SoloGpiDimLink" switch with showfile storage and no grouping.
 */
using PRIRORA.AudioServer.GPIOLogic;
using PRIRORA.NetworkTypes;
using GenericFunctionLib = PRIRORA.GenericFunctionLib;

namespace LiveAudioServer
{
    public sealed class GroupDesignerDirectoryManager : LocalGpioLinkGenericFuncion
    {
        static readonly BoolValueEventArgs defaultValue = BoolValueEventArgs.False;

        public GroupDesignerDirectoryManager(int channel, bool enabled, ushort gpiNumber)
            : base(defaultValue, new NetworkFunctionId("FaderDim", AssignerRegularity.Instantaneous, channel, 0, AssignerFunctionLocation.AudioServer), gpiNumber)
        {
            // The label carries the GPI number; for example, gpiNumber 3 gives "Link to GPI 3".
            var linkFunction = new GenericFunctionLib.SwitchGenericAssignerFunction("SoloGpiDimLink", AssignerRegularity.Instantaneous, channel, 0,
                                new[] { "GLNK", "Link to GPI " + gpiNumber }, this);
            SetFunctions(linkFunction,
                         new GenericFunctionLib.ShowfileStorageGenericStorage(this, GenericFunctionLib.GenericStorageProjectItemType.Audioserver),
                         new GenericFunctionLib.NoGenericGrouping(this));
            // When disabled, the link switch is only marked invalid; it is still created and
            // stored.
            if (!enabled)
            {
                linkFunction.SetValidity(false);
            }
        }
    }
}
