/*
 * Event payload that carries a new set of IP settings to event handlers.
 */
using System;

namespace PRIRORA.NetworkUtils.Platform
{
    public class IpSettingsChangeEventArgs : EventArgs {

        public IpSettings NewIpSettings { set; get; }

    }
}
