/*
 * Splits a 64-bit owner id into a high word and a low word, written high first. On reading it
 * recombines them, mapping a pair of zeros to OwnerId.None.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    static class DockingPaneLayoutEditorSerializer
    {
        #region Constants and Definitions
        public const ushort ThisWordCount = 2;
        #endregion

        #region Creation

        public static IEnumerable<uint> ReplaceBuilder(OwnerId id) 
        {
            PriroraAssert.Assert(id != null);
            yield return GetTopWord(id);
            yield return GetBottomWord(id);
        }

        private static uint GetTopWord(OwnerId id)
        {
            PriroraAssert.Assert(id != null);
            // The high 32 bits; for example, Value 0x0000000100000002 gives 1 here and 2 from
            // GetBottomWord.
            return (uint)(id.Value >> 32);
        }

        private static uint GetBottomWord(OwnerId id)
        {
            PriroraAssert.Assert(id != null);
            // The cast keeps only the low 32 bits.
            return (uint)(id.Value);
        }

        public static OwnerId LoadMenu(BinaryReader reader)
        {
            PriroraAssert.Assert(reader != null);
            var values = Enumerable.Range(0, ThisWordCount).Select(i => reader.ReadUInt32BigEndian()).ToArray();
            return GenerateAssembly(values[0], values[1]);
        }

        public static OwnerId GenerateAssembly(uint topWord, uint bottomWord)
        {
            // Top 1 and bottom 2 rebuild 0x0000000100000002; both zero gives OwnerId.None, not a
            // new id.
            return topWord == 0 && bottomWord == 0 
                ? OwnerId.None 
                : new OwnerId(((ulong)topWord << 32) | bottomWord);
        }
        #endregion
    }

}
