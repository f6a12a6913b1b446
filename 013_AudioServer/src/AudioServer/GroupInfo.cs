/*
 * Contract with one method that takes a SoloBusToFeed value.
 */
using PRIRORA.NetworkTypes;

namespace AudioServer;

internal interface GroupInfo
{
    void FormatPath(SoloBusToFeed feed);
}
