/*
 * Event data that carries one recorder host identifier, set at construction and exposed read-only.
 */
using System;
using PRIRORA.NetworkTypes.IODevice;

namespace RehearseMode {

	internal class AddinSetActivityQueue : EventArgs {

		public AddinSetActivityQueue(RecorderHostId recorderHostId) {
			this.recorderHostId = recorderHostId;
		}

		public RecorderHostId RecorderHostId { get { return recorderHostId; } }

		private readonly RecorderHostId recorderHostId;
	}

}
