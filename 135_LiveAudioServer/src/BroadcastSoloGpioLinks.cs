/*
 * Builds a mute and a dim GPIO link for every fader index in the P1_FDMST range and keeps them in
 * one list. OnBroadcastSoloModeChanged is meant to be attached as an event handler. It enables
 * every link when broadcast solo mode turns on and disables them all when it turns off.
 */
using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioServer.GPIOLogic;
using PRIRORA.AudioServer.CentreSectionLib;

namespace LiveAudioServer
{
    public class BroadcastSoloGpioLinks
    {
        private readonly List<LocalGpioLinkGenericFuncion> gpioLinks = new List<LocalGpioLinkGenericFuncion>();

        public BroadcastSoloGpioLinks(bool isValid)
        {
            // Min and Max are both included in the range.
            for (int index = (int)AssignerRegularityHelper.Min(AssignerRegularity.P1_FDMST); index <= (int)AssignerRegularityHelper.Max(AssignerRegularity.P1_FDMST); index += 1)
            {
                // Each fader owns two adjacent GPIO numbers: mute gets the even number 2×index and
                // dim gets the odd number 2×index−1. For example, fader 3 uses dim 5 and mute 6.
                this.gpioLinks.Add(new FaderMuteGpioLinkFunction(index, isValid, (ushort) (index * 2)));
                this.gpioLinks.Add(new FaderDimGpioLinkFunction(index, isValid, (ushort) (index * 2 - 1)));
            }
        }

        public void OnBroadcastSoloModeChanged(object sender, EventArgs e)
        {
            BroadcastSoloModeFunction.BroadcastSoloModeChangedEventArgs broadcastSoloModeChangedEventArgs = e as BroadcastSoloModeFunction.BroadcastSoloModeChangedEventArgs;
            // Event args of any other type are ignored, and the links keep their current state.
            if (broadcastSoloModeChangedEventArgs != null)
            {
                using (List<LocalGpioLinkGenericFuncion>.Enumerator enumerator = this.gpioLinks.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        LocalGpioLinkGenericFuncion current = enumerator.Current;
                        // Every link receives the same flag, so all links switch together.
                        current.Enable(broadcastSoloModeChangedEventArgs.InBroadcastSoloMode);
                    }
                }
            }
        }
    }
}
