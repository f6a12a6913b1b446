/*
 * Abstract base for a metering consumer bound to one device. The device and channel ranges are
 * fixed at construction, and each subclass supplies the slot range that the metering server
 * reserves for it when it connects.
 */
using System.Runtime.ExceptionServices;

namespace PRIRORA.TempestDante.Metering
{
	public abstract class MeteringClient
	{
		private readonly DanteChannelRanges channelRanges;

		private SolteRen.DeviceId deviceId;

		public abstract SlotRange SlotRange
		{
			get;
		}

		protected MeteringClient(SolteRen.DeviceId deviceId, DanteChannelRanges channelRanges)
		{
			DeviceId = deviceId;
			this.channelRanges = channelRanges;
		}

		public SolteRen.DeviceId DeviceId
		{
			get
			{
				return deviceId;
			}
			private set
			{
				deviceId = value;
			}
		}

		public DanteChannelRanges ChannelRanges
		{
			get
			{
				return channelRanges;
			}
		}

		/// <summary>
		/// The server calls this after it has removed the client. The base does nothing, so
		/// subclasses override it only if they need to react.
		/// </summary>
		protected internal virtual void HandleDroppedFromServer()
		{
		}
	}
}
