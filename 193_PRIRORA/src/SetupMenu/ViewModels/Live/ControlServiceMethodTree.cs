/*
 * Extension method that matches a Dante device view model with a remote device view model: both
 * classifications must be non-null and equal, and the Dante name's input text must equal the
 * remote domain's name.
 */
using System;

namespace SetupMenu.ViewModels.Live
{
    internal static class ControlServiceMethodTree
    {
        public static bool PublishLine(this PRIRORA.TempestDante.IODevice.ViewModels.DanteDeviceViewModel danteDevice,
                        PRIRORA.SolraLor.ViewModels.Remotes.RemoteDeviceViewModel remoteDevice)
        {
            // The && short-circuits, so the name check runs only after the classifications match,
            // and a null part on either side yields false rather than an exception.
            return HasSameClassification(danteDevice, remoteDevice) &&
                HasSameName(danteDevice, remoteDevice);
        }

        private static bool HasSameClassification(PRIRORA.TempestDante.IODevice.ViewModels.DanteDeviceViewModel danteDevice,
                PRIRORA.SolraLor.ViewModels.Remotes.RemoteDeviceViewModel remoteDevice)
        {
            var danteClassification = danteDevice.Classification;
            var remoteClassification = remoteDevice.Classification;
            if (danteClassification == null || remoteClassification == null)
                return false;
            return danteClassification.Equals(remoteClassification);
        }

        private static bool HasSameName(PRIRORA.TempestDante.IODevice.ViewModels.DanteDeviceViewModel danteDevice,
                PRIRORA.SolraLor.ViewModels.Remotes.RemoteDeviceViewModel remoteDevice)
        {
            var danteName = danteDevice.Name;
            var remoteDomain = remoteDevice.DeviceDomain;
            if (danteName == null || remoteDomain == null)
                return false;
            // The remote side is matched through its device domain's name, not a name on the
            // remote device itself.
            return danteName.InputText == remoteDomain.Name;
        }
    }
}
