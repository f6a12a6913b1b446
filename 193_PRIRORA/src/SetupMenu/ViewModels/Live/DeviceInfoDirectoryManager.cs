/*
 * Decides whether a Dante device view model and a remote device view model refer to the same
 * device. The public extension method first requires equal classifications, then requires the
 * Dante device's name text to equal the remote device's domain name. Any null value along the way
 * yields false rather than an exception.
 */
namespace SetupMenu.ViewModels.Live
{
    static class DeviceInfoDirectoryManager
    {
        public static bool AttachComponent(this PRIRORA.TempestDante.IODevice.ViewModels.DanteDeviceViewModel captionID, PRIRORA.SolraLor.ViewModels.Remotes.RemoteDeviceViewModel firstAddress)
        {
            // The && short-circuits, so the name-to-domain check runs only after the
            // classifications have matched.
            return ReplaceDomain(captionID, firstAddress) && ConnectToolbox(captionID, firstAddress);
        }

        static bool ReplaceDomain(PRIRORA.TempestDante.IODevice.ViewModels.DanteDeviceViewModel captionID, PRIRORA.SolraLor.ViewModels.Remotes.RemoteDeviceViewModel firstAddress)
        {
            PRIRORA.NetworkTypes.IODevice.Classification primary = captionID.Classification;
            if (primary == null)
            {
                return false;
            }

            PRIRORA.NetworkTypes.IODevice.Classification other = firstAddress.Classification;

            if (other == null)
            {
                return false;
            }

            // Equality is decided by the Dante side's Classification.Equals implementation.
            return primary.Equals(other);
        }

        static bool ConnectToolbox(PRIRORA.TempestDante.IODevice.ViewModels.DanteDeviceViewModel captionID, PRIRORA.SolraLor.ViewModels.Remotes.RemoteDeviceViewModel firstAddress)
        {
            PRIRORA.UIFramework.Assigner.ValueDisplayStringViewModel primaryName = captionID.Name;
            // Casting to object makes this a plain reference null check that skips any overloaded
            // == operator.
            if ((object)primaryName == null)
            {
                return false;
            }

            // DeviceDomain is read through the generic base type.
            PRIRORA.SolraLor.ViewModels.Domains.DomainViewModel primaryDomain = ((PRIRORA.SolraLor.ViewModels.DeviceViewModelBase<PRIRORA.SolraLor.ViewModels.Remotes.RemoteDeviceIoViewModel>)firstAddress).DeviceDomain;
            if ((object)primaryDomain == null)
            {
                return false;
            }

            return primaryName.InputText == primaryDomain.Name;
        }
    }
}
