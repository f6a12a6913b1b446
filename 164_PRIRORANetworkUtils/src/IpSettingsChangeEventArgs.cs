/*
 * Event data that carries an adapter's replacement IP settings after a detected change.
 */
using System;

namespace PRIRORA.NetworkUtils
{
    public class IpSettingsChangeEventArgs : EventArgs
    {
        public IpSettingsChangeEventArgs()
        {
        }

        public IpSettings NewIpSettings { get; set; }
    }
}
