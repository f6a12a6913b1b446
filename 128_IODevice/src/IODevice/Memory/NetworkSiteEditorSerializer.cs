/*
 * Provides an abstract IReadsMemory base where derived classes implement only single-word
 * ReadMemory and ReadId, while the bulk reads and string conversions return fixed results.
 */
using System;
using System.Xml.Serialization;
using PRIRORA.CmdInterp;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.SolraLor;
using PRIRORA.Severity;
using PRIRORA.Utils;
// ReSharper disable InconsistentNaming

// ReSharper disable once CheckNamespace

namespace PRIRORA.IODevice.Memory
{
    internal abstract class NetworkSiteEditorSerializer : IReadsMemory
    {
        protected NetworkSiteEditorSerializer()
        {
        }

        public bool ConvertStringToWords(String theString, ushort maxWords, StringWriteStyles styles, out ushort[] result)
        {
            // Every call reports failure and sets result to null, so callers must check the return
            // value before using result.
            result = null;
            return false;
        }

        public String ConvertWordsToString(ushort[] words)
        {
            return string.Empty;
        }

        /// <summary>
        /// Returns an empty array for any address and length, without calling the abstract
        /// single-word ReadMemory.
        /// </summary>
        public ushort[] ReadMemory(uint address, uint length)
        {
            return new ushort[0];
        }

        public String ReadMemoryAsString(UInt32 address, uint maxWords)
        {
            return string.Empty;
        }

        public abstract ushort ReadMemory(UInt32 address);

        public abstract ushort ReadId(UInt32 address);
    }
}
