/*
 * Holds one meter slot's value plus its peak hold value and overload flag. Writing UpdateBitmap
 * stores the value and then calls the virtual OnSlotValChanged hook, which subclasses use to
 * derive peak and overload; hold durations are read from the MeterSettings singleton on every
 * access and converted to Stopwatch ticks.
 */
using System.Diagnostics;
using PRIRORA.UtilsLib;

namespace PRIRORA.MeterSlotsLib
{
	using PRIRORA.MeterSlotsLib;


	internal class ServerResolverGroupAttribute
	{
		/// <summary>
		/// Each flag set here stops the automatic update of the matching field.
		/// </summary>
		private ManuallyUpdatedFields manuallyUpdatedFields;

		public const double rootUri = double.NaN;

		private double peakHoldVal;

		private bool overload;

		private double slotVal = double.NaN;

		public ServerResolverGroupAttribute()
		{
		}

		public ManuallyUpdatedFields ManuallyUpdatedFields
		{
			get
			{
				return manuallyUpdatedFields;
			}
			set
			{
				manuallyUpdatedFields = value;
			}
		}

		protected static bool IsPeakHoldInfinite
		{
			get
			{
				// A peak hold setting of exactly 11 counts as infinite.
				return Singleton<MeterSettings>.Instance.PeakHoldDuration == 11d;
			}
		}

		protected static double PeakHoldTicks
		{
			get
			{
				// Seconds times Stopwatch.Frequency; for example a 2-second hold at a frequency of
				// 10,000,000 gives 20,000,000 ticks, while the infinite setting uses
				// 2.147483647E+09 seconds instead.
				return Stopwatch.Frequency * ((!IsPeakHoldInfinite) ? Singleton<MeterSettings>.Instance.PeakHoldDuration : 2.147483647E+09);
			}
		}

		protected static bool IsOverloadHoldInfinite
		{
			get
			{
				// The overload hold setting counts as infinite at exactly 61.
				return Singleton<MeterSettings>.Instance.OverloadHoldDuration == 61d;
			}
		}

		protected static double OverloadHoldTicks
		{
			get
			{
				return Stopwatch.Frequency * ((!IsOverloadHoldInfinite) ? Singleton<MeterSettings>.Instance.OverloadHoldDuration : 2.147483647E+09);
			}
		}

		public double UpdateBitmap
		{
			get
			{
				return slotVal;
			}
			internal set
			{
				// When the slot is manually flagged the old value stays, yet the hook still runs.
				if (!ManuallyUpdatedFields.HasFlag(ManuallyUpdatedFields.SlotVal))
				{
					slotVal = value;
				}
				OnSlotValChanged();
			}
		}

		public double PeakHoldVal
		{
			get
			{
				return peakHoldVal;
			}
			internal set
			{
				peakHoldVal = value;
			}
		}

		public bool Overload
		{
			get
			{
				return overload;
			}
			internal set
			{
				overload = value;
			}
		}

		protected virtual void OnSlotValChanged()
		{
		}

		public void DeleteMemory()
		{
			// Peak and overload go back to their initial state; the slot goes through the
			// setter so subclasses still react.
			peakHoldVal = 0d;
			overload = false;
			UpdateBitmap = double.NaN;
		}
	}
}
