/*
 * Holds the current LISA device for the Singleton<LisaInstanceManager> instance and ties the
 * keepalive and master-tracker helpers, both created in the constructor, to it. When a device
 * registers, the helpers are detached from any previous device and attached to the new one, and
 * only then is LisaDeviceAdded raised. Session-change notifications are passed straight to the
 * keepalive.
 */
using System;
using PRIRORA.NetworkTypes;
using PRIRORA.OscControl.Assigner;
using PRIRORA.UtilsLib;

namespace PRIRORA.OscControl.Assigner.LISA
{
    public class LisaInstanceManager : Singleton<LisaInstanceManager>
    {
        private readonly LisaMasterTrackerFunction m_lisaMasterTrackerFunction;

        public event EventHandler LisaDeviceAdded;

        public TranslatingOscDevice LisaDevice { get; private set; }

        internal LisaKeepalive LisaKeepalive { get; }

        public LisaInstanceManager()
        {
            LisaKeepalive = new LisaKeepalive();
            m_lisaMasterTrackerFunction = new LisaMasterTrackerFunction("LisaMasterTracker");
        }

        public void NotifyLisaOfSessionChange()
        {
            LisaKeepalive.NotifyLisaOfSessionChange();
        }

        internal void HandleLisaDeviceRegistered(TranslatingOscDevice device)
        {
            // A null device is ignored, leaving the current device and its handlers as they were.
            if (device == null)
            {
                return;
            }

            if (LisaDevice != null)
            {
                LisaKeepalive.DeregisterHandling();
                m_lisaMasterTrackerFunction.DeregisterHandling();
            }

            LisaDevice = device;
            LisaKeepalive.RegisterHandlingWithDevice(LisaDevice);
            m_lisaMasterTrackerFunction.RegisterHandlingWithDevice(LisaDevice);

            LisaDeviceAdded?.Invoke(this, EventArgs.Empty);
        }
    }
}
