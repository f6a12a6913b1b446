/*
 * Packs an owner name's ASCII bytes into eight words through NodeTree.DeleteStore and unpacks
 * eight words into bytes through NodeTree.AttachDialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.UtilsLib;
using PRIRORA.WelveZo.Implementation;

namespace PRIRORA.WelveZo.Implementation
{
	internal static class OwnerNameCodec
	{
		public const UInt16 WordCount = 8;

        public static IEnumerable<UInt32> Encode(OwnerName name)
        {
            return NodeTree.DeleteStore(name.AsciiBytes.AsEnumerable().GetEnumerator(), WordCount);
        }

        public static OwnerName Decode(IEnumerator<UInt32> words, out byte[] nameBytes)
        {
            nameBytes = NodeTree.AttachDialog(words.Take(OwnerNameCodec.WordCount)).ToArray();
            // On invalid bytes Decode returns null, yet nameBytes still holds the raw bytes so the
            // caller can report them.
            if (!OwnerName.BytesDefineValidName(nameBytes)) return null;

            return new OwnerName(nameBytes);
        }
	}
}
