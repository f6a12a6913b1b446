/*
 * Event data that carries an adapter's replacement hardware settings after a detected change.
 */
using System;

namespace PRIRORA.NetworkUtils
{
    public class HwSettingsChangeEventArgs : EventArgs
    {
        public HwSettingsChangeEventArgs()
        {
        }

        public HwSettings NewHwSettings { get; set; }
    }
}
