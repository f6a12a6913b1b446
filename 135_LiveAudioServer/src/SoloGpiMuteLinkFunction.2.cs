/*
 * Mute half of the per-index GPI link pair. It binds a FaderMute network function at the given
 * wing-and-core index to a GPI number and offers a switch labelled with that number. Its setting
 * is kept in the show file, and it has no grouping.
 */
using PRIRORA.AudioServer.GPIOLogic;
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;
namespace LiveAudioServer
{
    public sealed class SoloGpiMuteLinkFunction : LocalGpioLinkGenericFuncion
    {
        private static readonly BoolValueEventArgs DefaultValue = BoolValueEventArgs.False;

        public SoloGpiMuteLinkFunction(int index, bool enabled, ushort gpiNumber)
            : base(
				DefaultValue, new NetworkFunctionId(
				"FaderMute", AssignerRegularity.WingAndCore,
				index, 0, AssignerFunctionLocation.CentreSection),
				gpiNumber)
        {
            SwitchGenericAssignerFunction directSwitch;
            // directSwitch is captured inside the argument list so the validity check below can
            // reach it.
            this.SetFunctions(
                directSwitch = new SwitchGenericAssignerFunction(
                    "SoloGpiMuteLink",
                    AssignerRegularity.WingAndCore,
                    index,
                    0,
                    new[]
                        {
                            "GLNK",
                            "Link to GPI " + gpiNumber.ToString()
                        },
                    this),
                new ShowfileStorageGenericStorage(
                    this,
                    GenericStorageProjectItemType.LinkedFunctions),  //This type means that storage is saved in the Show-file.
                new NoGenericGrouping(this));

            // A disabled function is still fully built. Only its switch is marked invalid.
            if (!enabled) {
                directSwitch.SetValidity(false);
            }
        }
    }
}
