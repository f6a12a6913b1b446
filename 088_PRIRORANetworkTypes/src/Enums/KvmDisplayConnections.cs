/*
 * Display connections as byte bit flags, so UserPc1 combined with Aux is 2 | 8 = 10. Any code that
 * names Internal3 fails to compile.
 */
using System;
using System.Reflection;

namespace PRIRORA.NetworkTypes.Enums
{
    [Obfuscation(Exclude = true)]
    [Flags]
    public enum KvmDisplayConnections : byte
    {
        [Obsolete("KVM hardware does not report the connection status of the secondary screen correctly.", true)]
        Internal3 = 1 << 0,
        UserPc1 = 1 << 1,
        UserPc2 = 1 << 2,
        Aux = 1 << 3,
    }
}
