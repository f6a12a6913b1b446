using System;
using System.Runtime.Serialization.Json;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: new DataContractJsonSerializer(type)
    /// </summary>
    internal static class StubTable
    {
        internal static DataContractJsonSerializer ChangeLine(Type type)
        {
            return new DataContractJsonSerializer(type);
        }
    }
}
