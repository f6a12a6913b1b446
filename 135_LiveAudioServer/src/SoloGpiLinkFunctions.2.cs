/*
 * Holds the mute and dim GPI link functions for every wing-and-core index and enables or disables
 * all of them together when broadcast solo mode changes.
 */
using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.GPIOLogic;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.EventArgsLib;
using PRIRORA.UtilsLib;
namespace LiveAudioServer
{
    public class SoloGpiLinkFunctions
    {
        private readonly List<LocalGpioLinkGenericFuncion> linkFunctions = new List<LocalGpioLinkGenericFuncion>();

        public SoloGpiLinkFunctions(bool enabled)
        {
            // Each index gets an adjacent pair of GPI numbers, dim on the odd number below mute's
            // even one. For example, index 1 gives dim 1 and mute 2, and index 3 gives dim 5 and
            // mute 6.
            for(int index = AssignerRegularityHelper.Min(AssignerRegularity.WingAndCore); index <= AssignerRegularityHelper.Max(AssignerRegularity.WingAndCore); index++)
            {
                this.linkFunctions.Add(
                    new SoloGpiMuteLinkFunction(index, enabled, (ushort)(index*2)));
                this.linkFunctions.Add(
                    new SoloGpiDimLinkFunction(index, enabled, (ushort)((index*2)-1)));
            }
        }
        public void OnBroadcastSoloModeChanged(object sender, EventArgs e)
        {
            BroadcastSoloModeFunction.BroadcastSoloModeChangedEventArgs ee =
                e as BroadcastSoloModeFunction.BroadcastSoloModeChangedEventArgs;
            // Events with other argument types are ignored. Otherwise every function is enabled in
            // broadcast solo mode and disabled outside it.
            if (ee != null)
            {
                foreach (LocalGpioLinkGenericFuncion gpioFunction in this.linkFunctions)
                {
                    gpioFunction.Enable(ee.InBroadcastSoloMode);
                }
            }
        }
    }
}
