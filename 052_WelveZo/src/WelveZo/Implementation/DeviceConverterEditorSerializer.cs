/*
 * Passes a single level word through unchanged, one word out on encode and one big-endian word
 * read on decode.
 */
using System.Collections.Generic;
using System.IO;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    static class DeviceConverterEditorSerializer
    {
        #region Constants and Definitions
        public const ushort ThisWordCount = 1;
        #endregion
        
        #region Creation

        /// <summary>
        /// The level is yielded as is, and only when the sequence is enumerated.
        /// </summary>
        public static IEnumerable<uint> ReplaceBuilder(uint level)
        {
            yield return level;
        }
        #endregion

        #region Operations
        public static uint PublishSelection(BinaryReader reader)
        {
            PriroraAssert.Assert(reader != null);
            return reader.ReadUInt32BigEndian();
        }

        #endregion
    }
}
