/*
 * Decides whether a discovered Dante device and a remote device view model describe the same unit,
 * requiring both an equal classification and a name match.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Microsoft.Win32;
using PRIRORA.SolraLor.ViewModels.Remotes;
using PRIRORA.TempestDante.IODevice.ViewModels;

namespace SetupMenu.ViewModels.Live
{
    internal static class DanteDeviceMatching
    {
        /// <summary>
        /// The &amp;&amp; operator short-circuits, so names are compared only when the
        /// classifications agree.
        /// </summary>
        public static bool Matches(this DanteDeviceViewModel danteDevice, RemoteDeviceViewModel remoteDevice) => ClassificationsMatch(danteDevice, remoteDevice) && NamesMatch(danteDevice, remoteDevice);

        private static bool ClassificationsMatch(DanteDeviceViewModel danteDevice, RemoteDeviceViewModel remoteDevice)
        {
            var danteClassification = danteDevice.Classification;
            // A null classification on either side, even on both, counts as no match.
            if (danteClassification == null)
                return false;

            var remoteClassification = remoteDevice.Classification;
            if (remoteClassification == null)
                return false;

            return danteClassification.Equals(remoteClassification);
        }

        private static bool NamesMatch(DanteDeviceViewModel danteDevice, RemoteDeviceViewModel remoteDevice)
        {
            var name = danteDevice.Name;
            if (name == null)
                return false;

            var deviceDomain = remoteDevice.DeviceDomain;
            if (deviceDomain == null)
                return false;

            // Compares the Dante name's input text with the remote device's domain name using
            // case-sensitive ordinal string equality, so "Stage" and "stage" differ.
            return name.InputText == deviceDomain.Name;
        }
    }
}
