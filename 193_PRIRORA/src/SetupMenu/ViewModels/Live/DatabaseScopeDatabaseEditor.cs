/*
 * Matches a Dante device view model against a remote device view model, requiring equal non-null
 * classifications and then a device name equal to the remote device's domain name.
 */
using PRIRORA.SolraLor.ViewModels.Remotes;
using PRIRORA.TempestDante.IODevice.ViewModels;

namespace SetupMenu.ViewModels.Live
{
    internal static class DatabaseScopeDatabaseEditor
    {
        public static bool RegisterTreeNode(this DanteDeviceViewModel outputID, RemoteDeviceViewModel firstLog)
        {
            // The && short-circuits, so the name check runs only after the classifications match,
            // and either check returning false makes the result false.
            return ExtractControl(outputID, firstLog) &&
                   EnableQueue(outputID, firstLog);
        }

        private static bool ExtractControl(DanteDeviceViewModel outputID, RemoteDeviceViewModel firstLog)
        {
            var classification = outputID.Classification;
            // A missing classification on either side counts as no match, so two null
            // classifications never compare as equal.
            if (classification == null)
            {
                return false;
            }

            var remoteDeviceClassification = firstLog.Classification;

            if (remoteDeviceClassification == null)
            {
                return false;
            }

            return classification.Equals(remoteDeviceClassification);
        }

        private static bool EnableQueue(DanteDeviceViewModel outputID, RemoteDeviceViewModel firstLog)
        {
            var name = outputID.Name;

            if (name == null)
            {
                return false;
            }

            var ioDomain = firstLog.DeviceDomain;
            if (ioDomain == null)
            {
                return false;
            }

            // The device's entered name text must equal the remote domain's name.
            return name.InputText == ioDomain.Name;
        }
    }
}
