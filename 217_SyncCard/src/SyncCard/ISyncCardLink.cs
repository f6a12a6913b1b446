/*
 * Declares a link with a settable connection and an attach step taking device and host.
 */
using PRIRORA.IODevice;

namespace SyncCard
{
    internal interface ISyncCardLink
    {
        PackageConverterServerLayout Connection
        {
            get;
            set;
        }

        void Attach(StoreTableServerLayout device, PRIRORA.SolraLor.Domains.SubHost host);
    }
}
