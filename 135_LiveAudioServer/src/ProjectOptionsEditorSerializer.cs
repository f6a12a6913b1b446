/*
 * GPIO link function for fader mute on one GPI port. It starts false, registers a switch assigner
 * labelled with its port number, stores its state in the showfile as a mute trigger, and takes no
 * grouping. When unavailable, the switch is still created but marked invalid.
 */
using PRIRORA.AudioServer.GPIOLogic;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace LiveAudioServer
{
    public sealed class ProjectOptionsEditorSerializer : LocalGpioLinkGenericFuncion
    {
        private static readonly BoolValueEventArgs InitialValue = BoolValueEventArgs.False;

        public ProjectOptionsEditorSerializer(int functionID, bool available, ushort portnum) : 
            base(InitialValue, new NetworkFunctionId("FaderMute", AssignerRegularity.SoloGPIOLink, functionID, 0, AssignerFunctionLocation.Uri), portnum)
        {
            var function = new SwitchGenericAssignerFunction("SoloGpiMuteLink", AssignerRegularity.SoloGPIOLink, functionID, 0, new[] { "GLNK", "Link to GPI " + portnum }, this);
            SetFunctions(function,
            new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.TriCoderMuteTrigger)
            , new NoGenericGrouping(this));
            if (!available)
                function.SetValidity(false);
        }
    }
}
