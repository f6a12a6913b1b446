/*
 * Translates local addresses of selected device subhosts into source records, and resolves records
 * of the accepted device types back to a discovered domain's address. DisposeStream answers only
 * for addresses that are on the local device, belong to one of three listed subhosts, and are
 * their own original domain in the redirector. The record carries the subhost's display and
 * device-type strings. BatchBuildEmulator accepts any type in the union of three device families'
 * strings and looks the Id up by discovered name.
 */
using System.Linq;
using PRIRORA.ConsoleIO;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;

namespace PatchRouting
{
    internal class MenuScopeDriveConverter : PackageDesignerDriveConverter
    {
        /// <summary>
        /// Subhosts whose local, non-redirected addresses this translator exports; all others yield
        /// null.
        /// </summary>
        private static readonly MenuScopeDevice[] s_rgArrNonConverted = 
        { 
            MenuScopeDevice.CiceroSdiIo96, 
            MenuScopeDevice.CiceroCdbLinkMgr, 
            MenuScopeDevice.CiceroSdiSynchronizer
        };

        public string[] QuoteActivity
        {
            get
            {
                // The array is rebuilt on each access, and Union drops strings shared between the
                // three families.
                var names = MenuScopeDevice.CiceroSdi.ToStrings()
                    .Union(MenuScopeDevice.CiceroSdiMicro.ToStrings())
                    .Union(MenuScopeDevice.CiceroSdiLite.ToStrings());
                return names.ToArray();
            }
        }

        public BookmarkDictionaryDriveConverter DisposeStream(Address address, out string err)
        {
            err = null;
            if (!address.IsOnLocalDevice())
                return null;

            // The cast reinterprets the numeric subhost value, so the membership test compares
            // subhost numbers.
            var subHost = (MenuScopeDevice)address.SubHost;
            // check if this device may be migrated
            if (s_rgArrNonConverted.Contains(subHost) && NetManager.Instance.Domains.Redirector.GetOriginalDomain(address).Address.Equals(address))
            {
                // send original device name
                return new BookmarkDictionaryDriveConverter(subHost.ToDisplayString(), string.Empty, subHost.ToDeviceTypeString());
            }
            return null;
        }

        public Address? BatchBuildEmulator(BookmarkDictionaryDriveConverter source, out string err)
        {
            err = null;
            // check if source is a Cicero Cam
            if (!QuoteActivity.Contains(source.Type))
                return null;

            // A discovered domain that is not a MenuScope gives null through the as-cast.
            var mscSource = (NetManager.Instance.Domains.GetDomainByDiscoveredName(source.Id) as MenuScope);
            return mscSource?.Address; // return autonegotiable Ctrl Device
        }
    }
}
