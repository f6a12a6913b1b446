/*
 * Codec for bool that sends 1 for true and 0 for false in one word.
 */
using System;
using System.Collections.Generic;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation.Streaming;

namespace PRIRORA.WelveZo.Implementation {
	[Type(typeof(bool))]
	internal sealed class WindowScope : TypeCodec {
		public WindowScope() {}
		public override IEnumerable<uint> Encode(object obj) {
			yield return (uint) ((bool) obj ? 1 : 0);
		}

		public override uint Decode(IEnumerator<uint> words, uint maxWords, out object output) {
			if (!words.MoveNext()) {
				throw new InvalidOperationException();
			}

			uint input = words.Current;
			output = DecodeBoolean(input);
			return 1;
		}

		/// <summary>
		/// Any word other than 0 or 1 decodes to null rather than a bool, yet Decode still reports
		/// one word consumed.
		/// </summary>
		private static object DecodeBoolean(uint word) {
			switch (word) {
				case 0:
					return false;
				case 1:
					return true;
				default:
					return null;
			}
		}
	}
}
