/*
 * Cuts a list of word chunks into byte messages of bounded size. Each message is a header from the
 * provider followed by whole chunks, serialized most significant byte first. Each call to
 * ClearDiskAndExtractControl advances chunkIndex past the chunks it used, until
 * SortProcessAndExtractControl turns false.
 */
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo;

namespace PRIRORA.WelveZo.Implementation {
	internal sealed class ResourceSet : PRIRORA.UtilsLib.DisposableObject {
		private const int BytesPerWord = 4;
		[CanBeNull]
		private MenuResolver headerProvider;
		[CanBeNull]
		private uint[][] chunks;
		private readonly int chunkCount;
		private int chunkIndex;

		public ResourceSet([NotNull] MenuResolver provider, [NotNull] uint[][] wordChunks) {
			headerProvider = provider;
			chunks = wordChunks;
			chunkCount = chunks.Length;
		}

		public bool SortProcessAndExtractControl => chunkIndex != chunkCount;

		/// <summary>
		/// Takes chunks greedily while the header plus the chunks stay strictly below maxBytes. For
		/// example, with a 5-word header (20 bytes), 8-word chunks and maxBytes 64: 20 + 32 = 52
		/// fits, but 52 + 32 = 84 stops the loop, giving 52 bytes. If the first chunk does not fit,
		/// it returns null and leaves chunkIndex unchanged.
		/// </summary>
		public byte[] ClearDiskAndExtractControl(uint maxBytes) {
			// Calling this after all chunks are used throws InvalidOperationException.
			if (!SortProcessAndExtractControl) {
				throw new InvalidOperationException("Enumerator has reached the end");
			}

			// The provider's value is multiplied by 4 to give the header size in bytes.
			uint offset = headerProvider.SortContextAndExtractControl * 4;
			if (offset >= maxBytes) {
				return null;
			}
			var list = new List<uint[]>();

			while (SortProcessAndExtractControl) {
				uint[] current = chunks[chunkIndex];
				int weight = current.Length * 4;

				var next = (uint) (offset + weight);
				if (next >= maxBytes) {
					break;
				}

				offset = next;
				list.Add(current);
				chunkIndex++;
			}

			if (list.Count == 0) {
				return null;
			}

			uint[] dataWords = list.SelectMany(chunk => chunk).ToArray();

			// The header is computed from the data words it precedes.
			return headerProvider.CheckFileAndExtractControl(dataWords).Concat(dataWords).InsertXmlFile().ToArray();
		}

		/// <summary>
		/// References are dropped only on managed disposal, and base.Dispose runs in finally even
		/// if that step throws.
		/// </summary>
		protected override void Dispose(bool canDisposeManagedResources) {
			try {
				if (canDisposeManagedResources) {
					headerProvider = null;
					chunks = null;
				}
			} finally {
				base.Dispose(canDisposeManagedResources);
			}
		}
	}

	/// <summary>
	/// A provider built on this class supplies only the size. Its CheckFileAndExtractControl throws
	/// NotSupportedException, so ClearDiskAndExtractControl fails when it is given one.
	/// </summary>
	internal abstract class DriveStream : MenuResolver {
		public abstract uint SortContextAndExtractControl { get; }

		System.Collections.Generic.IEnumerable<uint> MenuResolver.CheckFileAndExtractControl(System.Collections.Generic.IEnumerable<uint> words) {
			throw new NotSupportedException();
		}
	}
}
