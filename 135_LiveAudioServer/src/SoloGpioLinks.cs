/*
 * Creates a mute link and a dim link for every channel in the channel range, and switches all of
 * them on or off when broadcast solo mode changes.
 */
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.AudioServer.GPIOLogic;
using PRIRORA.NetworkTypes;
using System;
using System.Collections.Generic;

namespace LiveAudioServer
{
    public class SoloGpioLinks
    {
        private readonly List<LocalGpioLinkGenericFuncion> links = new List<LocalGpioLinkGenericFuncion>();

        public SoloGpioLinks(bool enabled)
        {
            for (var n = AssignerRegularityHelper.Min(AssignerRegularity.Channel);
                 n <= AssignerRegularityHelper.Max(AssignerRegularity.Channel);
                 ++n)
            {
                // Each channel takes two GPIs: mute on twice the channel number and dim on the one
                // below it. For example, channel 3 uses GPI 6 for mute and GPI 5 for dim.
                links.Add(new FaderMuteGpioLink(n, enabled, (ushort) (n * 2)));
                links.Add(new FaderDimGpioLink(n, enabled, (ushort) (n * 2 - 1)));
            }
        }

        public void OnBroadcastSoloModeChanged(object sender, EventArgs e)
        {
            // Event args of any other type are ignored, which leaves every link as it was.
            if (!(e is BroadcastSoloModeFunction.BroadcastSoloModeChangedEventArgs broadcastEvent))
            {
                return;
            }

            foreach (var localGpioLinkGenericFuncion in links)
            {
                localGpioLinkGenericFuncion.Enable(broadcastEvent.InBroadcastSoloMode);
            }
        }
    }
}
