/*
 * Holds the Spacemap device and the update requester created in the constructor; registering a
 * non-null device stores it, hands it to the requester and raises SpacemapDeviceAdded.
 */
using System;
using PRIRORA.OscControl.Assigner;
using PRIRORA.OscControl.Assigner.LISA;
using PRIRORA.UtilsLib;

namespace PRIRORA.OscControl.Assigner.Spacemap
{
    public class SpacemapInstanceManager : Singleton<SpacemapInstanceManager>
    {
        public event EventHandler SpacemapDeviceAdded;

        public TranslatingOscDevice SpacemapDevice { get; private set; }

        public SpacemapUpdateRequester UpdateRequester { get; }

        public SpacemapInstanceManager()
        {
            UpdateRequester = new SpacemapUpdateRequester();
        }

        internal void HandleSpacemapDeviceRegistered(TranslatingOscDevice device)
        {
            // Null devices are ignored; a later registration replaces the stored device with no
            // deregistration step.
            if (device == null)
            {
                return;
            }

            SpacemapDevice = device;
            UpdateRequester.Device = SpacemapDevice;
            SpacemapDeviceAdded?.Invoke(this, EventArgs.Empty);
        }
    }
}
