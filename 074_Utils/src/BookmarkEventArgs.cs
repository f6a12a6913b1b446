/*
 * Declares IP and MAC address queries, a local-MAC test and SetHostName.
 */
namespace PRIRORA.UtilsLib
{
    public interface BookmarkEventArgs
    {
        string GetMainIpAddress();
        bool MacAddressIsLocal(string macAddress);
        void SetHostName();

        string GetMainMacAddress();

        string GetFallbackMacAddress();
    }
}
