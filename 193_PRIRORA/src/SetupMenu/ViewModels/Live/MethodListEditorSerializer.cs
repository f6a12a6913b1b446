/*
 * Checks whether a local Dante device view model matches a remote device view model. A match needs
 * both classifications to be non-null and equal, and the local name's input text to equal the
 * remote domain's name. The public extension method combines the two private checks in that order.
 */
using System;
using System.Linq;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.SolraLor.ViewModels.Domains;
using PRIRORA.SolraLor.ViewModels.Remotes;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework.Assigner;

namespace SetupMenu.ViewModels.Live
{
    internal static class MethodListEditorSerializer
    {
        /// <summary>
        ///     Determines whether the specified remote device is equivalent to a remote device
        ///     that can be generated from this local device view model.
        /// </summary>
        /// <param name="localDevice">Local device.</param>
        /// <param name="remoteDevice">Remote device.</param>
        public static bool ChangeProcess(this DanteDeviceViewModel localDevice, RemoteDeviceViewModel remoteDevice)
        {
            // The && short-circuits, so the name check runs only after the classifications match.
            return HasSameClassification(localDevice, remoteDevice) && HasSameName(localDevice, remoteDevice);
        }

        private static bool HasSameClassification(DanteDeviceViewModel localDevice, RemoteDeviceViewModel remoteDevice)
        {
            var localClassification = localDevice.Classification;
            if (localClassification == null)
            {
                return false;
            }

            var remoteClassification = remoteDevice.Classification;
            if (remoteClassification == null)
            {
                return false;
            }

            // Both sides were null-checked above, so two missing classifications never count as a
            // match.
            return localClassification.Equals(remoteClassification);
        }

        private static bool HasSameName(DanteDeviceViewModel localDevice, RemoteDeviceViewModel remoteDevice)
        {
            var localName = localDevice.Name;
            // The object cast forces a plain reference null test, bypassing any overloaded == on
            // the name type.
            if ((object)localName == null)
            {
                return false;
            }

            var remoteDomain = remoteDevice.DeviceDomain;
            if ((object)remoteDomain == null)
            {
                return false;
            }

            // The remote device is matched by its domain's name, not by a name on the device
            // itself.
            return localName.InputText == remoteDomain.Name;
        }
    }
}
