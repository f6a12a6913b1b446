/*
 * Declares an int-backed enum with two values: childHandler = 0, sessionPosition = 1.
 */
using System.Net.NetworkInformation;

using System.Resources;
using System.Net.Sockets;

namespace SyncCard
{
    public enum DatabaseResolverPaneSite : int
    {
        childHandler,
        sessionPosition,
    }
}
