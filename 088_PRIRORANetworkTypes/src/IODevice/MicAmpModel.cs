/*
 * Mic amp model choices; None, value 0, is the default.
 */
using System.Reflection;

namespace PRIRORA.NetworkTypes.IODevice
{
    [Obfuscation(Exclude = true)]
    public enum MicAmpModel
    {
        None, // N/A
        Live,
        NetworkIO
    }
}
