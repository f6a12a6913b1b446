/*
 * Contract with a flag, a FunctionId property and one method taking a boolean.
 */
using PRIRORA.NetworkTypes;

namespace AudioServer;

internal interface ClientDictionary
{
    bool ListPane { get; }
    FunctionId FindStream { get; }
    void CloseResource(bool enabled);
}
