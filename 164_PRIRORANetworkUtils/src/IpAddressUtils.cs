using System.Net;

namespace PRIRORA.NetworkUtils
{
    public static class IpAddressUtils
    {
        public static bool IsLegalAdapterIpv4Address(string ipAddrStr)
        {
            if (string.IsNullOrWhiteSpace(ipAddrStr))
            {
                return false;
            }

            // Requires exactly four dotted parts, because IPAddress.TryParse also accepts shorter
            // forms such as "10.1" and IPv6 text.
            if (ipAddrStr.Split('.').Length != 4)
            {
                return false;
            }

            IPAddress ipAddr;
            return IPAddress.TryParse(ipAddrStr, out ipAddr) && !Equals(ipAddr, IPAddress.Any) && !Equals(ipAddr, IPAddress.None);
        }

        public static bool ValidIpv4String(string ipAddrStr)
        {
            IPAddress ipAddr;
            // Looser than IsLegalAdapterIpv4Address: accepts IPv6 and short dotted forms, and
            // returns false for null.
            return IPAddress.TryParse(ipAddrStr, out ipAddr);
        }

        public static string GetValidatedIpString(string ipAddrStr, out bool parseResult)
        {
            IPAddress addr;
            parseResult = IPAddress.TryParse(ipAddrStr, out addr);
            if (!parseResult)
            {
               return IPAddress.None.ToString();
            }

            return addr.ToString();
        }
    }
}
