/*
 * A GPIO-linked function for a solo GPI mute link that starts as false and is identified as a
 * FaderMute network function in the solo-GPI-mute location. The constructor attaches a switch
 * assigner function labelled "GLNK" and "Link to GPI n", showfile storage and no grouping. When
 * valid is false, it then marks the switch invalid.
 */
using PRIRORA.AudioServer.GPIOLogic;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace LiveAudioServer
{
    public sealed class SoloGpiMuteLinkFunction : LocalGpioLinkGenericFuncion
    {
        private static readonly BoolValueEventArgs DefaultValue = BoolValueEventArgs.False;

        public SoloGpiMuteLinkFunction(int index, bool valid, ushort gpiNumber)
            : base(DefaultValue, new NetworkFunctionId("FaderMute", AssignerRegularity.SoloGpiMuteLinkRegularity,
                index, 0, AssignerFunctionLocation.SoloGpiMutes), gpiNumber)
        {
            // Declared outside the call so that the switch created inside the argument list can
            // still be reached for SetValidity afterwards.
            SwitchGenericAssignerFunction switchGenericAssignerFunction;
            SetFunctions(
                switchGenericAssignerFunction = new SwitchGenericAssignerFunction("SoloGpiMuteLink",
                    AssignerRegularity.SoloGpiMuteLinkRegularity, index, 0,
                    new[] {"GLNK", "Link to GPI " + (int) gpiNumber}, this),
                new ShowfileStorageGenericStorage(this,
                    GenericStorageProjectItemType.NetworkGpiGenericFunctionData), new NoGenericGrouping(this));
            // When valid is true, the switch keeps its default validity.
            if (valid)
                return;
            switchGenericAssignerFunction.SetValidity(false);
        }
    }
}
