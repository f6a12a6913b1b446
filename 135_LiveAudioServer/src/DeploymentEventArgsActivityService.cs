/*
 * Defines the solo GPI mute link for one solo index and GPI number. It is a GPIO link function on
 * the solo FaderMute network function with a false default, and it gets a switch assigner function
 * labelled with the GPI number, showfile storage and no grouping.
 */
using PRIRORA.AudioServer.CentreSectionLib.BroadcastSoloModeFunction;
using PRIRORA.AudioServer.GPIOLogic;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace LiveAudioServer
{
    public sealed class DeploymentEventArgsActivityService : LocalGpioLinkGenericFuncion
    {
        public DeploymentEventArgsActivityService(int index, bool enabled, ushort gpiNumber)
            : base(DefaultValue, 
                  new NetworkFunctionId("FaderMute", AssignerRegularity.Solo, index, 0, AssignerFunctionLocation.SoloFx), 
                  gpiNumber)
        {
            var switchFunction = new SwitchGenericAssignerFunction("SoloGpiMuteLink", AssignerRegularity.Solo, index, 0, new[] { "GLNK", "Link to GPI " + gpiNumber }, this);
            SetFunctions(switchFunction, new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.SoloGpiMuteLinkAssignerFunction), new NoGenericGrouping(this));
            
            // When disabled, the switch is still created but is marked invalid.
            if (!enabled)
                switchFunction.SetValidity(false);
        }

        private static readonly BoolValueEventArgs DefaultValue = BoolValueEventArgs.False;
    }
}
