using System;
using System.Net;

namespace PRIRORA.NetworkUtils
{
    public static class IpAddressUtils
    {
        public static bool IsLegalAdapterIpv4Address(this string ipAddrStr)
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

        public static bool ValidIpv4String(this string ipAddrStr)
        {
            IPAddress ipAddr;
            // Looser than IsLegalAdapterIpv4Address: accepts IPv6 and short dotted forms, and
            // returns false for null.
            return IPAddress.TryParse(ipAddrStr, out ipAddr);
        }

        /// <summary>
        /// The dotted address as one 32-bit word, first part highest ("192.168.1.2" is 0xC0A80102);
        /// 0 when the text is not four numbers.
        /// </summary>
        public static uint IpAddressStrToHexWord(string ipAddrStr)
        {
            var parts = ipAddrStr?.Split('.');
            if (parts == null || parts.Length != 4)
            {
                return 0;
            }

            uint word = 0;
            foreach (var part in parts)
            {
                byte value;
                if (!byte.TryParse(part, out value))
                {
                    return 0;
                }

                word = (word << 8) | value;
            }

            return word;
        }

        /// <summary>
        /// True for text that is a DNS host name (not an address).
        /// </summary>
        public static bool ValidHostName(string hostName)
        {
            return Uri.CheckHostName(hostName) == UriHostNameType.Dns;
        }

        /// <summary>
        /// True for text that is an IPv4 address or a DNS host name.
        /// </summary>
        public static bool ValidIpv4OrHostNameString(this string ipAddrOrHostName)
        {
            return ipAddrOrHostName.ValidIpv4String() || ValidHostName(ipAddrOrHostName);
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
