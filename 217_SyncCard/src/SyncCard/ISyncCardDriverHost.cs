/*
 * Declares a holder whose driver can be both read and replaced.
 */
namespace SyncCard
{
    internal interface ISyncCardDriverHost
    {
        ProcessStreamServerLayout Driver
        {
            get;
            set;
        }
    }
}
