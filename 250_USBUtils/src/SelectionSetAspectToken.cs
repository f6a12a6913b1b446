/*
 * Builds an outgoing message in a fixed byte buffer through a BinaryWriter whose position is both
 * the next write offset and the message length. Callers write a three-byte header and then the
 * payload. CloseEmulator then patches the length into header byte 2 and appends an additive check
 * byte.
 */
using System.IO;
using System.Text;
using PRIRORA.UtilsLib.MemoryPool;

namespace USBUtils {
	public class SelectionSetAspectToken : IMemoryPoolable {
		private const int reasonInstance = 2;

		private const int childManager = 3;

		private readonly byte[] pathCache;

		private readonly BinaryWriter queryLength;

		private readonly bool wrapperInitialized;

		public byte[] PrintWindow => pathCache;

		/// <summary>
		/// The write position doubles as the message length sent by Send.
		/// </summary>
		public int SaveContext => (int)queryLength.BaseStream.Position;

		/// <summary>
		/// The buffer cannot grow, so writes beyond queryID bytes throw. activeFont decides whether
		/// byte 0 is left out of the check sum.
		/// </summary>
		protected SelectionSetAspectToken(int queryID, bool activeFont) {
			pathCache = new byte[queryID];
			queryLength = new BinaryWriter(new MemoryStream(pathCache));
			wrapperInitialized = activeFont;
		}

		/// <summary>
		/// Only the position is rewound; earlier bytes stay until overwritten.
		/// </summary>
		public void Reset() {
			queryLength.Seek(0, SeekOrigin.Begin);
		}

		public void Free() {
		}

		public void DeployAspect(bool queryID) {
			queryLength.Write(queryID);
		}

		public void GenerateReference(byte queryID) {
			queryLength.Write(queryID);
		}

		public void RebuildVector(short queryID) {
			queryLength.Write(queryID);
		}

		public void IncreaseStore(ushort queryID) {
			queryLength.Write(queryID);
		}

		public void ExtractPackage(int queryID) {
			queryLength.Write(queryID);
		}

		public void ResolveFile(uint queryID) {
			queryLength.Write(queryID);
		}

		public void ExitBuilder(byte[] queryID) {
			queryLength.Write(queryID);
		}

		public void ExitBuilder(byte[] queryID, int activeFont, byte sessionCache) {
			queryLength.Write(queryID, activeFont, sessionCache);
		}

		/// <summary>
		/// The length byte is position minus 3, truncated to a byte. Example with byte 0 skipped:
		/// FF 05 00 10 20 gets byte 2 set to 02. The check byte is 05+02+10+20 = 37 hex, wrapping
		/// mod 256, and is appended at position 5.
		/// </summary>
		public void CloseEmulator() {
			var num = (int)queryLength.BaseStream.Position;
			var num2 = num - 3;
			queryLength.BaseStream.Position = 2L;
			queryLength.Write((byte)num2);
			queryLength.BaseStream.Position = num;
			byte b = 0;
			var saveContext = SaveContext;
			var num3 = 0;
			if (wrapperInitialized)
				num3++;
			for (var i = num3; i < saveContext; i++) {
				b = (byte)(b + PrintWindow[i]);
			}

			queryLength.Write(b);
		}

		public override string ToString() {
			var stringBuilder = new StringBuilder();
			for (var i = 0; i < 3; i++) {
				stringBuilder.AppendFormat("{0:x2} ", PrintWindow[i]);
			}

			stringBuilder.Append("| ");
			for (var j = 3; j < SaveContext - 1; j++) {
				stringBuilder.AppendFormat("{0:x2} ", PrintWindow[j]);
			}

			stringBuilder.Append("| ");
			stringBuilder.AppendFormat("{0:x2} ", PrintWindow[SaveContext - 1]);
			return stringBuilder.ToString();
		}
	}
}
