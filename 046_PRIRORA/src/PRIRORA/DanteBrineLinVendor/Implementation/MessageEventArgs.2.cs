/*
 * Carries what every parsed message has in common: the header, the sending device's id, and the
 * channel type and direction given to Parse.
 */
using SolteRen.ConMon;
using System;

namespace PRIRORA.DanteBrineLinVendor.Implementation {
	public class MessageEventArgs : EventArgs {
		public MessageEventArgs(MessageHeader header,  ushort sourceDeviceId, ChannelType containingLog, ChannelDirection messageDirection) {
			Header = header;
			SourceDeviceId = sourceDeviceId;
			ContainingLog = containingLog;
			MessageDirection = messageDirection;
		}

		public MessageHeader Header { get; }

		public ushort SourceDeviceId { get; }

		/// <summary>
		/// Holds the channelType value that Parse was called with.
		/// </summary>
		public ChannelType ContainingLog { get; }

		public ChannelDirection MessageDirection { get; }
	}
}
