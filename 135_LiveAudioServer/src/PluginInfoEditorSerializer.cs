/*
 * GPIO link function for fader dim on one GPI port. It starts false, registers a switch assigner
 * labelled with its port number, stores its state in the showfile as a dim trigger, and takes no
 * grouping. When unavailable, the switch is still created but marked invalid.
 */
using PRIRORA.AudioServer.GPIOLogic;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace LiveAudioServer
{
    public sealed class PluginInfoEditorSerializer : LocalGpioLinkGenericFuncion
    {
        private static readonly BoolValueEventArgs InitialValue = BoolValueEventArgs.False;

        public PluginInfoEditorSerializer(int functionID, bool available, ushort portnum) :
            base(InitialValue, new NetworkFunctionId("FaderDim", AssignerRegularity.SoloGPIOLink, functionID, 0, AssignerFunctionLocation.Uri), portnum)
        {
            var function = new SwitchGenericAssignerFunction("SoloGpiDimLink", AssignerRegularity.SoloGPIOLink, functionID, 0, new[] {"GLNK", "Link to GPI " + portnum}, this);
            SetFunctions(function,
            new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.TriCoderDimTrigger)
            , new NoGenericGrouping(this));
            if (!available)
                function.SetValidity(false);
        }
    }
}
