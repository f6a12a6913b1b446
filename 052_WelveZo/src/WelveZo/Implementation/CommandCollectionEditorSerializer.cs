/*
 * Converts an owner name to eight 32-bit words and back. Each word carries four consecutive name
 * bytes. ReplaceBuilder produces the words for writing. PublishSelection reads eight big-endian
 * words, rebuilds the 32 bytes and returns a name only if those bytes pass validation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.ExtensionMethods;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    static class CommandCollectionEditorSerializer
    {
        #region Constants and Definitions
        public const ushort ThisWordCount = 8;
        #endregion

        #region Creation

        public static IEnumerable<uint> ReplaceBuilder(OwnerName owner) 
        { 
            PriroraAssert.Assert(owner != null);
            // The assert runs at call time, but copying waits until the sequence is enumerated.
            // AsciiBytes needs at least 32 bytes, or Array.Copy throws on a later word.
            return Enumerable.Range(0, ThisWordCount)
                             .Select(i =>
                                     {
                                         var wordBytes = new byte[4];
                                         Array.Copy(owner.AsciiBytes, i * 4, wordBytes, 0, 4);
                                         // On a little-endian host, reversing makes bytes b0 b1 b2
                                         // b3 into b0<<24|b1<<16|b2<<8|b3.
                                         Array.Reverse(wordBytes);
                                         return BitConverter.ToUInt32(wordBytes, 0);
                                     });
        }


        #endregion

        #region Operations

        public static OwnerName PublishSelection(BinaryReader reader, out byte[] bytes)
        {
            PriroraAssert.Assert(reader != null);
            // ToArray reads all eight words before validation, so the reader always advances 32
            // bytes and the raw bytes are returned even when the name is rejected.
            bytes = Enumerable.Range(0, ThisWordCount)
                          .SelectMany(i => BitConverter.GetBytes(reader.ReadUInt32BigEndian()).Reverse())
                          .ToArray();

            return OwnerName.BytesDefineValidName(bytes)
                       ? new OwnerName(bytes)
                       : null;
        }
        #endregion
    }
}
