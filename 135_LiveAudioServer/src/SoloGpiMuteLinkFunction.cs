/*
 * Defines the per-solo-bus GPIO link for the mute function. The base class ties network function
 * FaderMute on the AudioServer to the given GPIO number. The constructor then attaches a switch
 * assigner labelled with that number, storage among the showfile's solo items, and no grouping.
 */
using PRIRORA.AudioServer.GPIOLogic;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace LiveAudioServer
{
    public sealed class SoloGpiMuteLinkFunction : LocalGpioLinkGenericFuncion
    {
        private static readonly BoolValueEventArgs DefaultValue = BoolValueEventArgs.False;

        public SoloGpiMuteLinkFunction(int regular, bool valid, ushort gpioNumber) : base(DefaultValue,
            new NetworkFunctionId("FaderMute", AssignerRegularity.PerSoloBus, regular,
                0, AssignerFunctionLocation.AudioServer),
            gpioNumber)
        {
            SwitchGenericAssignerFunction swIn = new SwitchGenericAssignerFunction("SoloGpiMuteLink", AssignerRegularity.PerSoloBus, regular, 0,
                new[] {"GLNK", "Link to GPI " + gpioNumber}, this);
            SetFunctions(swIn, new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Solo), new NoGenericGrouping(this));

            // The switch is marked not valid only after SetFunctions has attached it, so an
            // invalid link still has its full set of functions.
            if (!valid) swIn.SetValidity(false);
        }
    }
}
