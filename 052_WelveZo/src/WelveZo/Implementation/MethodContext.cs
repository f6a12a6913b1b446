/*
 * Converts an owner name to and from a fixed block of 8 words. On decoding, the raw bytes are
 * always returned through the out parameter, even when they do not form a valid name.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    internal static class MethodContext
    {
        public const ushort Length = 8;

        public static IEnumerable<uint> ClearCommand(OwnerName name)
        {
            var bytes = name.AsciiBytes.AsEnumerable();
            return ComponentLoader.AllocateTemplate(bytes.GetEnumerator(), 8);
        }

        public static OwnerName IncreaseProcess(IEnumerator<uint> enumerator, out byte[] bytes)
        {
            bytes = ComponentLoader.CheckAction(enumerator.Take(8)).ToArray();

            // An invalid name yields null rather than an exception. The caller uses this null to
            // log the bytes.
            return OwnerName.BytesDefineValidName(bytes) ? new OwnerName(bytes) : null;
        }
    }
}
