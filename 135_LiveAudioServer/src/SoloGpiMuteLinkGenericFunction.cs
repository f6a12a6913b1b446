/*
 * Builds a generic function that links a local GPI port to the per-frame DSP fader mute for one
 * function index. The base receives a false initial value, the network ID of that fader mute and
 * the GPI port. The constructor then attaches a per-frame switch assigner function for the link,
 * showfile storage and no grouping.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;
using PRIRORA.UtilsLib;
using PRIRORA.AssignerLib;

using System.ComponentModel.Composition;
using PRIRORA.AudioServer.GPIOLogic;

namespace LiveAudioServer
{
    public sealed class SoloGpiMuteLinkGenericFunction : LocalGpioLinkGenericFuncion
    {
        private static readonly BoolValueEventArgs initialValue = BoolValueEventArgs.False;

        public SoloGpiMuteLinkGenericFunction(int functionIndex, bool isLinked, ushort gpiPortIndex)
            : base(initialValue,
                   new PRIRORA.NetworkTypes.NetworkFunctionId("FaderMute", 
                                                                     PRIRORA.NetworkTypes.AssignerRegularity.PerFrame, functionIndex, 0, 
                                                                     PRIRORA.NetworkTypes.AssignerFunctionLocation.DSP),                      
                                                                     gpiPortIndex)
        {
            // The switch uses the same regularity and function index as the fader mute it links
            // to. Its second label includes the port, e.g. GPI port 3 gives "Link to GPI 3".
            var linkFunction = new SwitchGenericAssignerFunction("SoloGpiMuteLink", 
                                                                     AssignerRegularity.PerFrame, functionIndex, 0, 
                                                                     new [] {"GLNK", "Link to GPI " + gpiPortIndex }, this);
            SetFunctions(linkFunction, //create the link function
                         new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.LocalIoAssignerFunction), //make it recallable
                         new NoGenericGrouping(this)); //no grouping
            //If the link is not connected, make it invalid.
            if (isLinked == false)
            {
                ((DisableableAssignerFunction)linkFunction).SetValidity(false);
            }
        }
    }
}
