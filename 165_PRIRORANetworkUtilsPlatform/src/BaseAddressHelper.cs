/*
 * Joins a sequence of base addresses into one bracketed, comma-separated string, such as "[a, b]";
 * an empty sequence gives "[]".
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PRIRORA.NetworkUtils.Platform
{
    public static class BaseAddressHelper
    {
        public static string BaseAddressesAsString(IEnumerable<string> baseAddresses)
        {
            StringBuilder sb = new StringBuilder("[");
            sb.Append(string.Join(", ", baseAddresses.ToArray()));
            sb.Append("]");
            return sb.ToString();
        }
    }
}
