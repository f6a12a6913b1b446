/*
 * Declares a card contract: read-only state, closing, and attaching to a device with a host.
 */
using PRIRORA.IODevice;


namespace SyncCard
{
    internal interface ISyncCard
    {
        ViewSiteServerLayout State
        {
            get;
        }
        void Close();
        void Attach(StoreTableServerLayout device, PRIRORA.SolraLor.Domains.SubHost host);
    }
}
