/*
 * Declares a two-way conversion between an Address and an options object, each returning a
 * message.
 */
using PRIRORA.SolraLor;

namespace PatchRouting
{
    internal interface ContextHelperSymbolSite
    {
        ActivatorOptionsSymbolSite RebuildPath(Address address,out string message);
        Address? DisconnectBitmap(ActivatorOptionsSymbolSite options,out string message);
    }
}
