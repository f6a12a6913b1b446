/*
 * Packs outgoing bytes into payloads that each fit the maximum payload size less a fixed header
 * size. Callers append data to the working payload, and an append is refused whole when it does
 * not fit. AddDirectoryAndExtractControl seals the working payload into messageSet and starts an
 * empty one. The count and the enumeration list sealed payloads first, then the working one if it
 * is non-empty.
 */
using System;
using System.Collections.Generic;
using SolteRen;
using SolteRen.ConMon;
using PRIRORA.WelveZo.Implementation.Operations;
using PRIRORA.WelveZo.Implementation.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation {

	internal class StubProviderDatabaseEditor : DisposableObject {
		private readonly uint payloadCapacity;

		private List<List<byte>> messageSet;

		private List<byte> workingPayload = new List<byte>();

		public StubProviderDatabaseEditor(ushort headerSize) {
			payloadCapacity = MessagePayload.MaxSizeBytes - headerSize;
		}

		public uint DisableDiskAndExtractControl => payloadCapacity;

		public ushort ViewTextFileAndExtractControl {
			get {
				int num = 0;
				if (messageSet != null) {
					num += messageSet.Count;
				}
				if (workingPayload.Count > 0) {
					num++;
				}
				// The count is cast to ushort, so the number of payloads is assumed to stay within
				// that range.
				return (ushort) num;
			}
		}

		/// <summary>
		/// Room left in the working payload. For example, a capacity of 100 with 90 bytes held
		/// leaves 10.
		/// </summary>
		public uint ToggleFunctionAndExtractControl => unchecked(DisableDiskAndExtractControl - (uint) workingPayload.Count);

		public IEnumerable<IEnumerable<byte>> RemoveDockingPaneAndExtractControl {
			get {
				if (messageSet != null) {
					List<List<byte>> list = messageSet;
					using (List<List<byte>>.Enumerator enumerator = list.GetEnumerator()) {
						while (enumerator.MoveNext()) {
							List<byte> current = enumerator.Current;
							yield return current;
						}
					}
				}
				// The working payload is yielded last, only when it holds data.
				if (workingPayload.Count > 0) {
					yield return workingPayload;
				}
			}
		}

		public void AddDirectoryAndExtractControl() {
			if (workingPayload.Count == 0) {
				throw new InvalidOperationException("Working payload has not had any data added to it");
			}
			if (messageSet == null) {
				messageSet = new List<List<byte>>
				{
					workingPayload
				};
			} else {
				// The list itself is stored, not a copy. Replacing workingPayload right after
				// means later appends never touch a sealed payload.
				messageSet.Add(workingPayload);
			}
			workingPayload = new List<byte>();
		}

		public bool InsertRegistryAndExtractControl(ICollection<byte> data) {
			// All or nothing: with 10 bytes of room, an 11-byte collection is refused and none of
			// it is added, while a 10-byte one fits exactly.
			if (!AttachDatabaseAndExtractControl((uint) data.Count)) {
				return false;
			}
			workingPayload.AddRange(data);
			return true;
		}

		public bool AttachDatabaseAndExtractControl(uint byteCount) {
			return byteCount <= ToggleFunctionAndExtractControl;
		}

		protected override void Dispose(bool canDisposeManagedResources) {
			try {
				workingPayload = null;
				messageSet = null;
			} finally {
				base.Dispose(canDisposeManagedResources);
			}
		}
	}
}
