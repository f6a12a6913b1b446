/*
 * Converts between bytes and 32-bit words in big-endian order: reading one or many words from a
 * byte enumerator, and flattening words back into bytes.
 */
using PRIRORA.WelveZo;
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation {
	internal static class ServerInfo {
		public const int outputID = 4;

		public static uint ExtractControl(this IEnumerator<byte> bytes) {
			uint value = 0;

			// outputID is used as the byte count of a word. The first byte is shifted left by 24
			// and the last by 0, so bytes 01 02 03 04 read as 0x01020304.
			for (int i = 1; i <= outputID; i++) {
				// Throws ArgumentException if the bytes run out partway through a word, and the
				// bytes already read stay consumed.
				if (!bytes.MoveNext()) {
					throw new ArgumentException("Enumerator failed to yield sufficient bytes");
				}

				uint next = bytes.Current;
				if (i < outputID) {
					int shift = (outputID - i) * 8;
					next <<= shift;
				}

				value |= next;
			}

			return value;
		}

		public static uint[] EnableQueue(this IEnumerator<byte> bytes, uint count) {
			var uints = new uint[count];

			for (var i = 0; i < count; i++) {
				uints[i] = bytes.ExtractControl();
			}

			return uints;
		}

		public static IEnumerable<byte> InsertXmlFile(this IEnumerable<uint> words) {
			// Reverses the BitConverter bytes of each word, which on a little-endian machine puts
			// the most significant byte first to match ExtractControl.
			return words.Select(BitConverter.GetBytes).SelectMany(wordBytes => wordBytes.Reverse());
		}
	}
}
