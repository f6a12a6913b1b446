/*
 * Wraps a received message as two fixed byte arrays, a header and a body, and reads typed values
 * from the body in order through one BinaryReader that keeps a running position. A subclass fixes
 * the array sizes and which header bytes hold the leading value and the body length. The length
 * byte tells how much of the body is payload and where its trailing check byte sits. Reset rewinds
 * the reader so the next read starts at body offset zero.
 */
using System.IO;
using System.Text;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.MemoryPool;

namespace USBUtils {
	public class ActivityResolverAspectToken : IMemoryPoolable {
		private readonly uint dataEnabled;

		private readonly int childSession;

		private readonly int syncObjectSet;

		private readonly byte[] lockMap;

		private readonly byte[] logToken;

		private readonly BinaryReader uriCache;

		private readonly StringBuilder activePropStore;

		public byte[] SelectDirectory => lockMap;

		public byte[] RemoveAssembly => logToken;

		/// <summary>
		/// Header byte at the configured index; TileRxMessage uses index 0.
		/// </summary>
		public byte CloneMenu => lockMap[childSession];

		public byte ConnectTreeNode => lockMap[syncObjectSet];

		public uint ListPane => dataEnabled;

		/// <summary>
		/// The header array is sized by queryID and the body by activeFont. The reader sits over
		/// the body, whose stream cannot grow, so reading past its end throws.
		/// </summary>
		protected ActivityResolverAspectToken(uint queryID, int activeFont, int sessionCache, int uriHandle) {
			lockMap = new byte[(long)queryID];
			logToken = new byte[activeFont];
			dataEnabled = queryID;
			childSession = sessionCache;
			syncObjectSet = uriHandle;
			uriCache = new BinaryReader(new MemoryStream(logToken));
			activePropStore = new StringBuilder(128);
		}

		public void Reset() {
			uriCache.BaseStream.Position = 0L;
		}

		public void Free() {
		}

		public bool ToggleMethod() {
			return uriCache.ReadBoolean();
		}

		public byte ViewCondition() {
			return uriCache.ReadByte();
		}

		public sbyte NavigateDirectory() {
			return uriCache.ReadSByte();
		}

		public short ReplaceWindow() {
			return uriCache.ReadInt16();
		}

		public ushort RebuildView() {
			return uriCache.ReadUInt16();
		}

		public int DeployIcon() {
			return uriCache.ReadInt32();
		}

		public uint ResolveServer() {
			return uriCache.ReadUInt32();
		}

		public ushort ReduceDomain() {
			return BinaryReaderHelpers.ReadUInt16BigEndian(uriCache);
		}

		/// <summary>
		/// Reads bytes until a zero byte and turns each into the char with the same code; the zero
		/// is consumed but not kept, and the builder is reused between calls.
		/// </summary>
		public string SaveSelection() {
			activePropStore.Clear();
			byte b;
			while ((b = uriCache.ReadByte()) != 0) {
				activePropStore.Append((char)b);
			}

			return activePropStore.ToString();
		}

		public override string ToString() {
			var stringBuilder = new StringBuilder();
			var array = SelectDirectory;
			for (var i = 0; i < array.Length; i++) {
				stringBuilder.AppendFormat("{0:x2} ", array[i]);
			}

			stringBuilder.Append("| ");
			int num;
			for (num = 0; num < ConnectTreeNode; num++) {
				stringBuilder.AppendFormat("{0:x2} ", RemoveAssembly[num]);
			}

			stringBuilder.Append("| ");
			stringBuilder.AppendFormat("{0:x2} ", RemoveAssembly[(int)ConnectTreeNode]);
			return stringBuilder.ToString();
		}
	}
}
