/*
 * Holds one meter slot's current value, peak-hold value and overload flag, which start at NaN, NaN
 * and false. Setting the current value calls the virtual OnValueChanged hook, which subclasses use
 * to derive the peak and overload. ManuallyUpdatedFields flags can block these automatic updates,
 * and hold durations are read from the MeterSettings singleton.
 */
using System.Diagnostics;
using PRIRORA.MeterSlotsLib;
using PRIRORA.UtilsLib;

namespace PRIRORA.MeterSlotsLib
{
	internal class TeltanexInfoOutlineAttribute
	{
		private ManuallyUpdatedFields manuallyUpdatedFields;

		public const double parentPath = double.NaN;

		private double slotValue = double.NaN;

		private double peakHoldValue = double.NaN;

		private bool overload;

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

		protected static bool IsPeakHoldInfinite => Singleton<MeterSettings>.Instance.PeakHoldDuration == 11.0;

		/// <summary>
		/// A setting of exactly 11.0 disables expiry by using 2147483647 seconds. Multiplying by
		/// Stopwatch.Frequency turns the seconds into timestamp ticks.
		/// </summary>
		protected static double PeakHoldTicks => Stopwatch.Frequency * (IsPeakHoldInfinite ? 2147483647.0 : Singleton<MeterSettings>.Instance.PeakHoldDuration);

		protected static bool IsOverloadHoldInfinite => Singleton<MeterSettings>.Instance.OverloadHoldDuration == 61.0;

		protected static double OverloadHoldTicks => Stopwatch.Frequency * (IsOverloadHoldInfinite ? 2147483647.0 : Singleton<MeterSettings>.Instance.OverloadHoldDuration);

		public double CopyControl
		{
			get
			{
				return slotValue;
			}
			internal set
			{
				// With SlotVal flagged, the incoming value is dropped, but the hook still runs so
				// that derived fields keep updating.
				if (!ManuallyUpdatedFields.HasFlag(ManuallyUpdatedFields.SlotVal))
				{
					slotValue = value;
				}
				OnValueChanged();
			}
		}

		public double PeakHoldVal
		{
			get
			{
				return peakHoldValue;
			}
			internal set
			{
				peakHoldValue = value;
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

		protected virtual void OnValueChanged()
		{
		}

		/// <summary>
		/// Setting the value to NaN runs OnValueChanged first, and the peak and overload are then
		/// cleared directly.
		/// </summary>
		public void RemovePlugin()
		{
			CopyControl = double.NaN;
			PeakHoldVal = double.NaN;
			Overload = false;
		}
	}
}
