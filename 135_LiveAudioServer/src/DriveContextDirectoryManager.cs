/*
 * Creates a mute GPIO link and a dim GPIO link for every instantaneous channel, then switches all
 * of them on or off when the broadcast solo mode changes. ReplaceDomain is shaped as an event
 * handler. It reacts only to BroadcastSoloModeChangedEventArgs and applies InBroadcastSoloMode to
 * every link in the list.
 */
using System;
using System.Collections.Generic;
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.AudioServer.GPIOLogic;
using PRIRORA.NetworkTypes;

namespace LiveAudioServer
{
    /// <summary>
    /// Logic class to render the GPIO data from the Centre Section broadcast mode.
    /// </summary>
    public class DriveContextDirectoryManager
    {

        private readonly List<LocalGpioLinkGenericFuncion> gpioLinks = new List<LocalGpioLinkGenericFuncion>();

        /// <summary>
        /// Constructor.
        /// </summary>
        public DriveContextDirectoryManager(bool enabled)
        {
            // Inclusive range. Each channel gets a consecutive GPI pair with dim on the odd number
            // and mute on the even one; for example, channel 1 uses dim 1 and mute 2, and channel
            // 2 uses dim 3 and mute 4.
            for (int channel = (int)AssignerRegularityHelper.Min(AssignerRegularity.Instantaneous); channel <= (int)AssignerRegularityHelper.Max(AssignerRegularity.Instantaneous); channel++)
            {
                this.gpioLinks.Add(new FunctionCollectionDirectoryManager(channel, enabled, (ushort)(channel * 2)));
                this.gpioLinks.Add(new GroupDesignerDirectoryManager(channel, enabled, (ushort)(channel * 2 - 1)));
            }
        }

        /// <summary>
        /// Configure GPIOs in the appropriate Solo mode.
        /// </summary>
        public void ReplaceDomain(object sender, EventArgs e)
        {
            // Any other event argument type is ignored, leaving the links as they were.
            var args = e as BroadcastSoloModeFunction.BroadcastSoloModeChangedEventArgs;
            if (args != null)
            {
                foreach (var gpioLink in this.gpioLinks)
                {
                    // Every link gets the same flag, whatever enabled value it was constructed
                    // with.
                    gpioLink.Enable(args.InBroadcastSoloMode);
                }
            }
        }
    }

}
