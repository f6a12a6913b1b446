/*
 * Immutable key built from a multi-part id, a source device id, a channel type and a channel
 * direction. Equality is by value over all four fields, so two instances built from the same
 * values match as dictionary keys. The properties only expose the fields. Equals and GetHashCode
 * both read every field, so adding or dropping a field means changing both.
 */
using System;
using SolteRen;
using SolteRen.ConMon;

namespace PRIRORA.WelveZo.Implementation {

	internal class SelectionStreamDatabaseEditor : IEquatable<SelectionStreamDatabaseEditor> {
		private readonly uint multiPartId;

		private readonly DeviceId deviceId;

		private readonly ChannelType channelType;

		private readonly ChannelDirection channelDirection;

		public SelectionStreamDatabaseEditor(uint multiPartId, DeviceId deviceId, ChannelType channelType, ChannelDirection channelDirection) {
			this.multiPartId = multiPartId;
			this.deviceId = deviceId;
			this.channelType = channelType;
			this.channelDirection = channelDirection;
		}

		public uint BatchBuildMemory => multiPartId;

		public DeviceId JoinCondition => deviceId;

		public ChannelType SortStream => channelType;

		public ChannelDirection DisconnectStub => channelDirection;

		public bool Equals(SelectionStreamDatabaseEditor other) {
			if (other == null) {
				return false;
			}
			if ((object) other == this) {
				return true;
			}
			// All four fields must match. The device id is compared with ==, which uses DeviceId's
			// own operator if it defines one and reference equality otherwise.
			if (multiPartId == other.BatchBuildMemory && deviceId == other.JoinCondition && channelType == other.SortStream) {
				return channelDirection == other.DisconnectStub;
			}
			return false;
		}

		public override bool Equals(object obj) {
			return Equals(obj as SelectionStreamDatabaseEditor);
		}

		public override int GetHashCode() {
			// Combines fields with the 397 multiplier; a null device id hashes as 0, matching
			// Equals.
			return unchecked((((int) (multiPartId * 397) ^ ((deviceId != null) ? deviceId.GetHashCode() : 0)) * 397 ^ (int) channelType) * 397 ^ (int) channelDirection);
		}
	}
}
