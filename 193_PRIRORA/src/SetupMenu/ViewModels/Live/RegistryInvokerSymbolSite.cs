/*
 * Extension logic that decides whether a local Dante device view model and a remote device view
 * model describe the same unit. Both classifications must be present and equal, and the local
 * device's name text must equal the remote device's domain name.
 */
namespace SetupMenu.ViewModels.Live 
{
    using System;
    using
                     System.Linq
;using PRIRORA.NetworkTypes;
    using PRIRORA.SolraLor.ViewModels.Domains;
    using PRIRORA.SolraLor.ViewModels.Remotes;
    using PRIRORA.UIFramework.Assigner;
    using PRIRORA.UIFramework.Assigner.Versioning;
    using PRIRORA.UtilsLib;
    using PRIRORA.TempestDante.IODevice.ViewModels;
    using
PRIRORA.TempestUtils
;using
            PRIRORA.UtilsLib.Platform
;    internal static class RegistryInvokerSymbolSite
    {
        /// <summary>
        /// The &amp;&amp; short-circuits, so the name check runs only when the classifications
        /// match.
        /// </summary>
        public static bool TogglePlugin(this DanteDeviceViewModel activeSession, RemoteDeviceViewModel parentLock) => HaveSameClassification(activeSession, parentLock) && HaveSameName(activeSession, parentLock);
        private static bool HaveSameClassification(DanteDeviceViewModel device, RemoteDeviceViewModel remoteDevice)
        {
            var classification = device.Classification;
            // Either classification missing means no match, rather than an exception.
            if (classification == null)
            {
                return false;
            }

            var remoteClassification = remoteDevice.Classification;
            if (remoteClassification == null)
            {
                return false;
            }

            return classification.Equals(remoteClassification);
        }

        private static bool HaveSameName(DanteDeviceViewModel device, RemoteDeviceViewModel remoteDevice)
        {
            // stageboxes don't have names so access the domain
            var name = device.Name;
            if (name == null)
            {
                return false;
            }

            var localDomain = remoteDevice.DeviceDomain;
            if (localDomain == null)
            {
                return false;
            }

            // Plain string equality, which is ordinal and case-sensitive.
            return name.InputText == localDomain.Name;
        }
    }
}
