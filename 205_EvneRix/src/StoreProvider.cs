using System.IO;
using System.Runtime.Serialization.Json;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: serializer.ReadObject(stream)
    /// </summary>
    internal static class StoreProvider
    {
        internal static object ChangeLine(DataContractJsonSerializer serializer, Stream stream)
        {
            return serializer.ReadObject(stream);
        }
    }
}
