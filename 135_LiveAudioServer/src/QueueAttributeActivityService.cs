/*
 * Defines the solo GPI dim link. It is built like the mute link but on the solo FaderDim network
 * function, with its own switch name, and it is stored under the same storage item type as the
 * mute link.
 */
using PRIRORA.AudioServer.GPIOLogic;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace LiveAudioServer
{
    public sealed class QueueAttributeActivityService : LocalGpioLinkGenericFuncion
    {
        public QueueAttributeActivityService(int index, bool enabled, ushort gpiNumber)
            : base(DefaultValue,
                  new NetworkFunctionId("FaderDim", AssignerRegularity.Solo, index, 0, AssignerFunctionLocation.SoloFx),
                  gpiNumber)
        {
            var switchFunction = new SwitchGenericAssignerFunction("SoloGpiDimLink", AssignerRegularity.Solo, index, 0, new[] { "GLNK", "Link to GPI " + gpiNumber }, this);
            SetFunctions(switchFunction, new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.SoloGpiMuteLinkAssignerFunction), new NoGenericGrouping(this));

            // When disabled, the switch is created but marked invalid.
            if (!enabled)
                switchFunction.SetValidity(false);
        }

        private static readonly BoolValueEventArgs DefaultValue = BoolValueEventArgs.False;
    }
}
