using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.ProjectLib
{    
    /*
     When we need a list of client details that have sorted concurrent audio servers and front panels first we use
     Reference: http://msdn.microsoft.com/en-gb/library/bb549151.aspx
     */
    public static class ProxyClientListExtensions
    {
        /// <summary>
        /// A stable partition: audio servers come first, and the relative order inside each group
        /// is kept. For example, [FP1, AS1, FP2, AS2] becomes [AS1, AS2, FP1, FP2].
        /// </summary>
        public static List<ProxyClient> OrderByAudioServersFirst(this List<ProxyClient> clients)
        {
            var result = new List<ProxyClient>();
            result.AddRange(clients.Where(client => client.Details.Type == NetworkTypes.ComponentType.AudioServer));
            result.AddRange(clients.Where(client => client.Details.Type != NetworkTypes.ComponentType.AudioServer));
            return result;
        }
        /// <summary>
        /// The same stable partition with front panels first; the input list is never modified.
        /// </summary>
        public static List<ProxyClient> OrderByFrontPanelsFirst(this List<ProxyClient> clients)
        {
            var result = new List<ProxyClient>();
            result.AddRange(clients.Where(client => client.Details.Type == NetworkTypes.ComponentType.FrontPanel));
            result.AddRange(clients.Where(client => client.Details.Type != NetworkTypes.ComponentType.FrontPanel));
            return result;
        }
    }
}
