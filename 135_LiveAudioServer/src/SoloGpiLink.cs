using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.AudioServer.GPIOLogic;
using PRIRORA.NetworkTypes;
using System;
using System.Collections.Generic;

namespace LiveAudioServer
{
    /// <summary>
    /// Solo GPI Link
    /// </summary>
    public class SoloGpiLink
    {
        /// <summary>
        /// Holds two links for each FaderDim index.
        /// </summary>
        private readonly List<LocalGpioLinkGenericFuncion> gpioLinks = new List<LocalGpioLinkGenericFuncion>();

        public SoloGpiLink(bool isValid)
        {
            // Covers every FaderDim index from Min to Max inclusive.
            for (int i = (int) AssignerRegularityHelper.Min(AssignerRegularity.FaderDim); i <= (int) AssignerRegularityHelper.Max(AssignerRegularity.FaderDim); i++)
            {
                // Index i takes GPIO 2i here and 2i - 1 below, so index 1 gets GPIOs 2 and 1 and
                // no two indices share a number.
                this.gpioLinks.Add(new ConnectionResolverMemoryResolver(i, isValid, (ushort)(i * 2)));
                this.gpioLinks.Add(new FaderDimGpioLink(i, isValid, (ushort)(i * 2 - 1)));
            }
        }

        // event handler for CentreSection.TheCentreSection.BroadcastSoloModeFunction.BroadcastSoloModeChanged
        public void OnBroadcastSoloModeChanged(object sender, EventArgs eventArgs)
        {
            // Event args of any other type are ignored.
            if (eventArgs is BroadcastSoloModeFunction.BroadcastSoloModeChangedEventArgs e)
            {
                foreach (LocalGpioLinkGenericFuncion link in this.gpioLinks)
                {
                    // Every link follows broadcast solo mode and is enabled only while that mode
                    // is on.
                    link.Enable(e.InBroadcastSoloMode);
                }
            }
        }

        // since GPI only work for global, no need to unregister (the only class in the app is a singleton)
    }
}
