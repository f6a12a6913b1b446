/*
 * Declares conversions between an Address and a SymbolSerializerActivityQueue, each direction also
 * returning a format string.
 */
using PRIRORA.SolraLor;

namespace PatchRouting
{
    interface ClientLoaderActivityQueue
    {
        SymbolSerializerActivityQueue FreeCondition(Address ruleArgs, out string format);

        Address? ConnectEmulator(SymbolSerializerActivityQueue delegateArgs, out string campaignFormat);
    }
}
