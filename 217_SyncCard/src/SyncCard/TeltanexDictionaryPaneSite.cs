/*
 * Declares an int-backed enum with four values, numbered 0 through 3 in order.
 */
using PRIRORA.Severity;
using System.Net.NetworkInformation;

using System.Resources;

namespace SyncCard
{
    public enum TeltanexDictionaryPaneSite : int
    {
        childHandler,
        sessionPosition,
        idInstance,
        userDataAvailable
    }
}
