/*
 * Translates between serial-port source addresses and source records of one fixed device type,
 * matched by the discovered domain name. DisposeStream turns an address on one of the four serial
 * subhosts into a record named after its domain. BatchBuildEmulator resolves a record of that type
 * back to an Io address by name.
 */
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.PatchRouting;
using PRIRORA.ConsoleIO;

namespace PatchRouting
{
    internal class ActivatorSerializerDriveConverter : PackageDesignerDriveConverter
    {
        private const string DeviceType = "Leitch";

        /// <summary>
        /// Only addresses on these subhosts are translated; any other subhost yields null with no
        /// error.
        /// </summary>
        private static readonly SubHostID[] SerialSubHosts = { SubHostID.SerialA, SubHostID.SerialB, SubHostID.SerialC, SubHostID.SerialD };

        public string[] QuoteActivity
        {
            get { return new[] { DeviceType }; }
        }

        public BookmarkDictionaryDriveConverter DisposeStream(Address address, out string err)
        {
            err = null;
            if (!SerialSubHosts.Contains((SubHostID)address.SubHost))
                return null;

            // Local addresses are first mapped through the redirector to their original domain's
            // nester address, and the domain name is looked up from that address.
            var originalIo = address.IsOnLocalDevice()
                                 ? NetManager.Instance.Domains.Redirector.GetOriginalDomain(address)
                                     .Address.CreateNester()
                                 : address;
            var domain = NetManager.Instance.Domains.GetDomain(originalIo);

            // device name
            return new BookmarkDictionaryDriveConverter(domain.Name, string.Empty, DeviceType);
        }

        public Address? BatchBuildEmulator(BookmarkDictionaryDriveConverter destination, out string err)
        {
            err = null;
            if (!QuoteActivity.Contains(destination.Type))
                return null;

            var io =
                (NetManager.Instance.Domains.GetDomainByDiscoveredName(destination.Id) as Io);

            return io?.Address;
        }
    }
}
