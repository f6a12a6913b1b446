/*
 * Builds two GPIO link functions for each index in the solo-GPI-mute-link regularity range: a mute
 * link and a selection-site condition set. The broadcast-solo-mode handler enables or disables all
 * of them together.
 */
using System.Collections.Generic;
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.AudioServer.GPIOLogic;
using PRIRORA.NetworkTypes;

namespace LiveAudioServer
{
    public class SoloGpiMuteLinks
    {
        private readonly List<LocalGpioLinkGenericFuncion> links = new List<LocalGpioLinkGenericFuncion>();
        public SoloGpiMuteLinks(bool valid)
        {
            // The range is inclusive at both ends. Each index uses two adjacent GPI numbers: for n
            // = 3 the mute link gets GPI 6 and the condition set gets GPI 5.
            for (int n = AssignerRegularityHelper.Min(AssignerRegularity.SoloGpiMuteLinkRegularity);
                 n <= AssignerRegularityHelper.Max(AssignerRegularity.SoloGpiMuteLinkRegularity); n++)
            {
                this.links.Add(new SoloGpiMuteLinkFunction(n, valid, (ushort) (n*2)));
                this.links.Add(new SelectionSiteConditionSet(n, valid, (ushort) (n*2 - 1)));
            }
        }

        public void OnBroadcastSoloModeChanged(object sender, System.EventArgs e)
        {
            var broadcastSoloModeChangedEventArgs = e as BroadcastSoloModeFunction.BroadcastSoloModeChangedEventArgs;
            // Events carrying any other argument type are ignored, and the links keep their
            // current enabled state.
            if (broadcastSoloModeChangedEventArgs == null)
                return;
            foreach (var gpioLinkGenericFuncion in links)
                gpioLinkGenericFuncion.Enable(broadcastSoloModeChangedEventArgs.InBroadcastSoloMode);
        }
    }
}
