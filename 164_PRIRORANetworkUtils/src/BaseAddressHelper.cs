using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PRIRORA.NetworkUtils
{
    public static class BaseAddressHelper
    {
        /// <summary>
        /// Given an enumerable list of base addresses, returns an [comma separated] string of strings of addresses
        /// </summary>
        /// <param name="baseAddresses"></param>
        /// <returns></returns>
        public static string BaseAddressesAsString(IEnumerable<string> baseAddresses)
        {
            // For {"a","b"} this gives "[a, b]", and an empty sequence gives "[]".
            StringBuilder sb = new StringBuilder("[");
            sb.Append(string.Join(", ", baseAddresses.ToArray()));
            sb.Append("]");

            return sb.ToString();
        }

    }
}
