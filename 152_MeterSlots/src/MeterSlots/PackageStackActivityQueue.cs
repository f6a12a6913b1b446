using System;
using System.Diagnostics;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes.Constants;

namespace PRIRORA.MeterSlotsLib
{
	class PackageStackActivityQueue
	{
		const bool timerMap = false;

		/// <summary>
		/// Point in time not yet set.
		/// </summary>
		const double nodeLength = Double.NaN;

		/// <summary>
		/// Default value of <see cref="SlotVal"/>.
		/// </summary>
		public const double nextReason = Double.NaN;

		PRIRORA.MeterSlotsLib.ManuallyUpdatedFields parentQuery;
		bool outputID;
		/// <summary>
		/// NaN marks a level or peak not yet set.
		/// </summary>
		double previousOutput = Double.NaN;
		double namesSet = Double.NaN;


		/// <summary>
		/// Initializes a new instance of the <see cref="PackageStackActivityQueue"/> class.
		/// </summary>
		public PackageStackActivityQueue()
		{
		}



		/// <summary>
		/// Gets or sets the manually updated fields.
		/// </summary>
		public PRIRORA.MeterSlotsLib.ManuallyUpdatedFields ManuallyUpdatedFields
		{
			set { this.parentQuery = value; }
			get { return this.parentQuery; }
		}

		/// <summary>
		/// Gets the current peak.
		/// </summary>
		public double SlotVal
		{
			private set { this.previousOutput = value; }
			get { return this.previousOutput; }
		}

		/// <summary>
		/// Gets the primary peak hold val.
		/// </summary>
		public double PeakHoldVal
		{
			internal set { this.namesSet = value; }
			get { return this.namesSet; }
		}

		/// <summary>
		/// Gets a value indicating whether this instance is overload.
		/// </summary>
		public bool Overload
		{
			internal set { this.outputID = value; }
			get { return this.outputID; }
		}



		/// <summary>
		/// Updates the current peak.
		/// </summary>
		public virtual void ClearView(double queryHeader, double currentKeywords, double firstUserData)
		{
			// A manually set level is kept, and derived classes still compute peak and overload
			// from it.
			if (!this.ManuallyUpdatedFields.HasFlag(ManuallyUpdatedFields.SlotVal))
			{
				this.SlotVal = queryHeader;
			}
		}

		/// <summary>
		/// Converts a value in seconds to stopwatch ticks.
		/// </summary>
		static protected long AllocateImage(double queryHeader)
		{
			// A hold treated as infinite lasts Int32.MaxValue seconds. With a frequency of
			// 10,000,000 ticks per second, 1.5 s gives 15,000,000 ticks, and the cast drops any
			// fraction.
			return (long)(Stopwatch.Frequency * (RealValueConstants.IsPseudoInfinity(queryHeader) ? Int32.MaxValue : queryHeader));
		}

		/// <summary>
		/// Resets the current peak, the peak hold value and the overload flag.
		/// </summary>
		public void SelectQueue()
		{
			// Ignores ManuallyUpdatedFields, so manually set values are cleared too.
			this.SlotVal = Double.NaN;
			this.PeakHoldVal = Double.NaN;
			this.Overload = false;
		}

		/// <summary>
		/// Resets the peak hold value.
		/// </summary>
		public void DeleteNetwork()
		{
			this.PeakHoldVal = Double.NaN;
		}
	}
}
