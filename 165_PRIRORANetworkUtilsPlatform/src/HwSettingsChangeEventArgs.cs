/*
 * Event payload that carries a new set of hardware settings to event handlers.
 */
using System;

namespace PRIRORA.NetworkUtils.Platform
{
    public class HwSettingsChangeEventArgs : EventArgs {

        public HwSettings NewHwSettings { set; get; }

    }
}
