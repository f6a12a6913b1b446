/*
 * Reports true only when a Dante device and a remote device have equal classifications and the
 * Dante name's input text equals the remote domain's name; any missing value on either side yields
 * false.
 */
using PRIRORA.TempestDante.IODevice.ViewModels;

namespace SetupMenu.ViewModels.Live
{
    internal static class FileInfoConditionSet
    {
        public static bool HideEmulator(this DanteDeviceViewModel dante, PRIRORA.SolraLor.ViewModels.Remotes.RemoteDeviceViewModel remote)
        {
            // The && short-circuits, so names are compared only after the classifications match.
            return ClassificationMatch(dante, remote) && NameMatchesDomain(dante, remote);
        }

        private static bool ClassificationMatch(DanteDeviceViewModel dante, PRIRORA.SolraLor.ViewModels.Remotes.RemoteDeviceViewModel remote)
        {
            var danteClassification = dante.Classification;
            // The (object) cast tests the reference for null directly, skipping any overloaded ==
            // on the classification type.
            if ((object)danteClassification == null) return false;

            var remoteClassification = remote.Classification;
            if ((object)remoteClassification == null) return false;

            return danteClassification.Equals(remoteClassification);
        }

        private static bool NameMatchesDomain(DanteDeviceViewModel dante, PRIRORA.SolraLor.ViewModels.Remotes.RemoteDeviceViewModel remote)
        {
            var danteName = dante.Name;
            if ((object)danteName == null) return false;

            var remoteDomain = remote.DeviceDomain;
            if ((object)remoteDomain == null) return false;

            return danteName.InputText == remoteDomain.Name;
        }
    }
}
