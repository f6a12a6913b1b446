/*
 * Event data that carries one meter slot number, set at construction and read-only afterwards.
 */
using System;

namespace PRIRORA.TempestDante.Metering
{
	public sealed class MeterSlotEventArgs : EventArgs
	{
		private readonly int meterSlot;

		public MeterSlotEventArgs(int meterSlot)
		{
			this.meterSlot = meterSlot;
		}

		public int MeterSlot
		{
			get
			{
				return meterSlot;
			}
		}
	}
}
