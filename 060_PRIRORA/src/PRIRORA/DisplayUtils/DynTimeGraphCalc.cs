using System;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Ranges;

namespace PRIRORA.DisplayUtils
{
	/// <summary>
	/// Calculates the simple Attack-Hold-Release envelope used to model Attack and Release times in the graphs
	/// </summary>
	public class DynTimeGraphCalc
	{
		/// <summary>
		/// The minimum number of points supported by this class
		/// </summary>
		public const int MinNumPoints = 4;
		private const double defaultValue = 1; // default envelope value

		/// <summary>
		/// The total number of points in this envelope
		/// </summary>
		private int numPoints;

		// The current times
		/// <summary>
		/// The attack time value
		/// </summary>
		private double attackTime;

		/// <summary>
		/// The hold time value
		/// </summary>
		private double holdTime;

		/// <summary>
		/// The release time value
		/// </summary>
		private double releaseTime;

		/// <summary>
		/// The plotted attack time in points
		/// </summary>
		private double attackPoint;

		/// <summary>
		/// The plotted hold end time
		/// </summary>
		private double holdPoint;

		/// <summary>
		/// The maximum attack time value
		/// </summary>
		private double maxAttackTime;

		/// <summary>
		/// The plotted release end time
		/// </summary>
		private double releasePoint;

		/// <summary>
		/// The maximum hold time value
		/// </summary>
		private double maxHoldTime;

		/// <summary>
		/// The maximum release time value
		/// </summary>
		private double maxReleaseTime;

		/// <summary>
		/// The envelope values array
		/// </summary>
		private double[] envelopeValues;

		/// <summary>
		/// The plot type in which we are concerned
		/// </summary>
		private DynTimePlotType plotType;

		/// <summary>
		/// Event handler for GraphChanged event
		/// </summary>
		private EventHandler graphChanged;

		/// <summary>
		/// Object for locking
		/// </summary>
		private readonly object syncObject = new object();

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="numPoints">The number of points to use in the plot</param>
		/// <param name="initPlotType">The plot type to use in calculating the values</param>
		public DynTimeGraphCalc(int numPoints, DynTimePlotType initPlotType)
		{
			plotType = initPlotType;
			attackTime = 0;
			holdTime = 0;
			releaseTime = 0;
			attackPoint = 0;
			holdPoint = 0;
			releasePoint = 0;
			// Avoid divide by zero errors: set defaults to 1 which is the time out of 0ms
			maxAttackTime = defaultValue;
			maxHoldTime = defaultValue;
			maxReleaseTime = defaultValue;
			SetNumPoints(numPoints);
		}

		#region Properties

		/// <summary>
		/// Number of points in the plot
		/// </summary>
		public int NumPoints => numPoints;

		/// <summary>
		/// The type of envelope to plot
		/// </summary>
		public DynTimePlotType PlotType
		{
			get => plotType;
			set
			{
				if (plotType != value)
				{
					plotType = value;
					CalculatePlotData();
				}
			}
		}

		/// <summary>
		/// The position of the end of the attack region
		/// </summary>
		// The attack point will never move outside of the arrays indexes
		public int AttackPoint => CleanPoint(attackPoint);

		/// <summary>
		/// The position of the end of the hold region
		/// </summary>
		// The hold point will never move outside of the arrays indexes
		public int HoldPoint => CleanPoint(holdPoint);

		/// <summary>
		/// The position of the end of the release region
		/// </summary>
		// The release point will never move outside of the arrays indexes
		public int ReleasePoint => CleanPoint(releasePoint);

		#endregion //Properties

		#region Events

		/// <summary>
		/// Triggered when the graph recalculates its data
		/// </summary>
		public event EventHandler GraphChanged
		{
			add => graphChanged += value;
			remove => graphChanged -= value;
		}

		#endregion //Events

		#region Public Methods

		/// <summary>
		/// Returns the actual array index to use from a plot point which could be outside the bounds of the array.
		/// </summary>
		/// <param name="plotPoint">The requested plot point, which could be off the plot</param>
		/// <returns>The actual array index to plot for the requested point</returns>
		private int CleanPoint(double plotPoint)
		{
			return Convert.ToInt32(RangeLimitHelper.RangeLimit(plotPoint, 0, numPoints - 1));
		}

		/// <summary>
		/// Sets the number of points that should be calculated for each plot
		/// </summary>
		/// <param name="numPoints">The number of points to plot</param>
		public void SetNumPoints(int numPoints)
		{
			// The count is clamped to at least 4 so that each of the three envelope segments gets
			// at least one point.
			numPoints = Math.Max(numPoints, MinNumPoints);
			lock (syncObject)
			{
				this.numPoints = numPoints;
				envelopeValues = new double[this.numPoints];
			}
			CalculatePlotData();
		}

		/// <summary>
		/// This method is used to define the maximum possible Attack, Hold and Release times that this plotter will allow. Needs to be set at startup,
		/// and any time the times change
		/// </summary>
		/// <param name="maxAttackTime">Time in ms</param>
		/// <param name="maxHoldTime">Time in ms</param>
		/// <param name="maxReleaseTime">Time in ms</param>
		public void SetMaxTimes(double? maxAttackTime = null, double? maxHoldTime = null, double? maxReleaseTime = null)
		{
			var plotChanged = false;
			// Everything that uses the values in this method must lock its use via the syncObject variable
			lock (syncObject)
			{
				if (maxAttackTime.HasValue)
				{
					plotChanged |= maxAttackTime.Value != this.maxAttackTime;
					this.maxAttackTime = maxAttackTime.Value;
				}
				if (maxHoldTime.HasValue)
				{
					plotChanged |= maxHoldTime.Value != this.maxHoldTime;
					this.maxHoldTime = maxHoldTime.Value;
				}
				if (maxReleaseTime.HasValue)
				{
					plotChanged |= maxReleaseTime.Value != this.maxReleaseTime;
					this.maxReleaseTime = maxReleaseTime.Value;
				}
			}
			if (plotChanged)
			{
				CalculatePlotData();
			}
		}

		/// <summary>
		/// This method is used to set the times that are used to control the envelope plot
		/// </summary>
		/// <param name="attackTime">Time in ms</param>
		/// <param name="holdTime">Time in ms</param>
		/// <param name="releaseTime">Timie in ms</param>
		public void SetTimes(double? attackTime = null, double? holdTime = null, double? releaseTime = null)
		{
			var plotChanged = false;
			// Everything that uses the values in this method must lock its use via the syncObject variable
			lock (syncObject)
			{
				if (attackTime.HasValue)
				{
					plotChanged |= attackTime.Value != this.attackTime;
					this.attackTime = attackTime.Value;
				}
				if (holdTime.HasValue)
				{
					plotChanged |= holdTime.Value != this.holdTime;
					this.holdTime = holdTime.Value;
				}
				if (releaseTime.HasValue)
				{
					plotChanged |= releaseTime.Value != this.releaseTime;
					this.releaseTime = releaseTime.Value;
				}
			}
			if (plotChanged)
			{
				CalculatePlotData();
			}
		}
		#endregion //Public Methods

		#region Private Methods

		/// <summary>
		/// Calculates the values to plot based on the times provided
		/// </summary>
		private void CalculatePlotData()
		{
			// While any time exceeds its maximum, the calculation is skipped and the previous
			// envelope and points are kept.
			if (attackTime > maxAttackTime || holdTime > maxHoldTime || releaseTime > maxReleaseTime)
			{
				// These cases will happen while initializing this object
				// No sense doing any more calculation, let those stragglers finish calling the SetXTime() functions
				return;
			}

			EventHandler localGraphChanged;
			{
				lock (syncObject)
				{
					// Integer division splits the width into three equal segments for attack, hold
					// and release. For example, 100 points gives 33 per segment, so a full
					// envelope ends at 99.
					var pointAdjustment = (numPoints - 1) / 3;
					// Avoid divide by zero errors here
					var attackRatio = maxAttackTime == 0 ? 0 : attackTime / maxAttackTime;
					var holdRatio = maxHoldTime == 0 ? 0 : holdTime / maxHoldTime;
					var releaseRatio = maxReleaseTime == 0 ? 0 : releaseTime / maxReleaseTime;
					// The 0.4 power stretches short times. For example, a ratio of 0.1 fills about
					// 40% of a segment, not 10%.
					attackPoint = Math.Pow(attackRatio, 0.4) * pointAdjustment;
					holdPoint = attackPoint + Math.Pow(holdRatio, 0.4) * pointAdjustment;
					releasePoint = holdPoint + Math.Pow(releaseRatio, 0.4) * pointAdjustment;

					// Repopulate the envelope values
					for (var i = 0; i < numPoints; ++i)
					{
						double value;
						if (i < attackPoint)
						{
							// Reached only when attackPoint > 0 (otherwise i < attackPoint is
							// false for all i), so this cannot divide by zero.
							value = i / attackPoint;
						}
						else if (i <= holdPoint)
						{
							value = 1.0;
						}
						else if (i <= releasePoint)
						{
							// Reached only when i > holdPoint and i <= releasePoint, so
							// releasePoint > holdPoint and the divisor is non-zero.
							value = (releasePoint - i) / (releasePoint - holdPoint);
						}
						else
						{
							value = 0;
						}

						// For a decreasing plot the envelope is mirrored vertically, so the values
						// fall during attack and rise during release.
						if (PlotType == DynTimePlotType.StartOpen)
						{
							value = 1.0 - value;
						}
						envelopeValues[i] = value * defaultValue;
					}
					// The handler is captured under the lock but invoked after it, so subscribers
					// can call back without deadlocking.
					localGraphChanged = graphChanged;
				}
			}
			localGraphChanged?.Invoke(this, EventArgs.Empty);
		}
		/// <summary>
		/// Copies the plot values to a new array that the rest of the code can use for their own purposes
		/// </summary>
		/// <returns></returns>
		public double[] GetPlotValueArray()
		{
			double[] values;
			lock (syncObject)
			{
				// Returns a copy so a later recalculation cannot change data the caller holds.
				values = new double[envelopeValues.Length];
				envelopeValues.CopyTo(values, 0);
			}
			return values;
		}
		#endregion //Private Methods
	}
}
