/*
 * Builds a mute link and a dim link GPI function for every solo index, then switches them all
 * together whenever broadcast solo mode changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AudioServer.CentreSectionLib.BroadcastSoloModeFunction;
using PRIRORA.AudioServer.GPIOLogic;
using PRIRORA.NetworkTypes;
using PRIRORA.JalveVik.AudioServer;

namespace LiveAudioServer
{
    public class MethodTokenActivityService
    {
        private readonly List<LocalGpioLinkGenericFuncion> gpioLinkFunctions = new List<LocalGpioLinkGenericFuncion>();

        public MethodTokenActivityService(bool enabled)
        {
            for (int i = AssignerRegularityHelper.Min(AssignerRegularity.Solo); i <= AssignerRegularityHelper.Max(AssignerRegularity.Solo); i++)
            {
                // GPI numbers interleave: index 1 gives dim on GPI 1 and mute on GPI 2, and index
                // 2 gives dim on GPI 3 and mute on GPI 4.
                this.gpioLinkFunctions.Add(new DeploymentEventArgsActivityService(i, enabled, (ushort) (i*2)));
                this.gpioLinkFunctions.Add(new QueueAttributeActivityService(i, enabled, (ushort) (i*2 - 1)));
            }

        }

        public void ClonePane(object sender, System.EventArgs eventArgs)
        {
            // Events with any other argument type are ignored. Otherwise each link function
            // receives the new broadcast solo mode flag.
            var args = eventArgs as BroadcastSoloModeChangedEventArgs;
            if (args != null)
            {
                foreach (LocalGpioLinkGenericFuncion function in this.gpioLinkFunctions)
                    function.Enable(args.InBroadcastSoloMode);
            }

        }
    }
}
