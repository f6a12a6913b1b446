/*
 * Converts a ParameterId to and from a single word. BuildMemory yields the id's numeric value, and
 * ClonePane reads four big-endian bytes and casts them back to a ParameterId.
 */
using PRIRORA.WelveZo.Implementation.Streaming;

namespace PRIRORA.WelveZo.Implementation
{
    internal static class PaneSite
    {
        #region CancellationType members

        public static System.Collections.Generic.IEnumerable<uint> BuildMemory(this PRIRORA.WelveZo.ParameterId parameterId)
        {
            yield return (uint)parameterId;
        }

        public static PRIRORA.WelveZo.ParameterId ClonePane(System.Collections.Generic.IEnumerator<byte> byteEnumerator)
        {
            return (PRIRORA.WelveZo.ParameterId)byteEnumerator.ClonePane();
        }
        #endregion
    }
}
