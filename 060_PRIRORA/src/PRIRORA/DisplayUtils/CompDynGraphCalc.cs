using PRIRORA.NetworkTypes;
using Options;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Ranges;

namespace PRIRORA.DisplayUtils
{
	/// <summary>
	/// Dynamics graph calculations
	/// </summary>
	public class CompDynGraphCalc : DynGraphCalc
	{
		private double ratio;
		private double makeupGain;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="numPoints">Desired number of points to calculate for each graph</param>
		/// <param name="plotRange">The desired input level range (in dB) of the graph</param>
		public CompDynGraphCalc(int numPoints, double plotRange)
			: base(plotRange)
		{
			ratio = 1.0; // 1:1 = linear output;
			makeupGain = 0.0;
			SetNumPoints(numPoints);
		}

		/// <summary>
		/// The ratio point for this graph
		/// </summary>
		public int RatioPoint => NumPoints - 1;

		/// <summary>
		/// The precise position where the ratio line ends (the edge of the graph)
		/// </summary>
		public double RatioPosition => NumPoints - 1;

		#region New Values from User Input

		/// <summary>
		/// Sets the new values that will be used in calculating the output for each input
		/// </summary>
		/// <param name="ratio">The new ratio to use for calculating the graphs</param>
		/// <param name="makeupGain">The new gain to apply after the signal is compressed</param>
		/// <param name="threshold">The new threshold above which gain reduction is applied</param>
		/// <param name="knee">The range that the compressor ease in or out of gain reduction range</param>
		public void SetValues(double? ratio = null, double? makeupGain = null, double? threshold = null, double? knee = null)
		{
			var forceReplot = false;
			lock (DataLock)
			{
				if (ratio.HasValue)
				{
					forceReplot |= ratio.Value != this.ratio;
					this.ratio = ratio.Value;
				}
				if (makeupGain.HasValue)
				{
					forceReplot |= makeupGain.Value != this.makeupGain;
					this.makeupGain = makeupGain.Value;
				}
			}
			// The base SetValues recalculates only when something changed, so both the ratio and
			// makeup changes found here are passed in through forceReplot.
			SetValues(forceReplot, threshold, knee);
		}

		#endregion //New Values from User Input

		/// <summary>
		/// Calculates the data for plotting
		/// </summary>
		protected override void CalculatePlotData()
		{
			if (Options.Options.UsesLiveDsp || Options.Options.UsesBroadcastDsp)
			{
				lock (DataLock)
				{
					// An infinite ratio acts as a limiter: slope 0 gives a flat output above the
					// threshold.
					var slope = double.IsInfinity(ratio) ? 0.0 : 1.0 / ratio;
					// The knee curvature is the coefficient of the quadratic that joins slope 1 to
					// the slope above the knee. With no knee it is unused, and the zero guard
					// avoids dividing by 2*Knee = 0.
					var syncObjectLength = Knee > 0 ? (slope - 1) / (2 * Knee) : 0;
					// This offset makes (InputLevel + kneeStartPoint) zero at Threshold - Knee/2,
					// so the knee curve starts with no gain change.
					var kneeStartPoint = (Knee / 2) - Threshold;
					var newValues = new double[NumPoints];
					for (var pointIndex = 0; pointIndex < NumPoints; ++pointIndex)
					{
						newValues[pointIndex] = InsertControl(PlotInputLevels[pointIndex], slope, syncObjectLength, kneeStartPoint);
					}
					SetNewPlotValues(newValues);
				}
			}
			else
			{
				// Protect against any future DSP versions
				PriroraAssert.Assert(false, "Unknown DSP");
			}
		}

		/// <summary>
		/// Calculates the value that should be plotted at an input level of the graph
		/// </summary>
		/// <param name="InputLevel">The input level (dB) of the graph</param>
		/// <param name="slope">The slope above the knee</param>
		/// <param name="syncObjectLength">The curvature within the knee</param>
		/// <param name="kneeStartPoint">The offset of the knee start from the input level</param>
		/// <returns>The value (GainDB) to plot</returns>
		private double InsertControl(double InputLevel, double slope, double syncObjectLength, double kneeStartPoint)
		{
			var gainReduction = 0.0;
			// Below the knee start, output follows input (plus makeup gain). When Knee is 0 this
			// boundary is the threshold itself.
			if (InputLevel <= Threshold - (Knee / 2))
			{
				gainReduction = 0.0;
			}
			else if (Knee == 0 || InputLevel > Threshold + (Knee / 2))
			{
				// Above the knee, output rises at the slope. For example, ratio 4, threshold -20
				// and input -8: (0.25 - 1) * 12 = -9 dB of reduction.
				gainReduction = (slope - 1) * (InputLevel - Threshold);
			}
			else // in the Knee
			{
				// Within the knee the reduction grows quadratically. At the knee end it equals
				// (slope - 1) * Knee / 2, which matches the straight line above, so the curve
				// stays continuous.
				gainReduction = syncObjectLength * (InputLevel + kneeStartPoint) * (InputLevel + kneeStartPoint);
			}

			return RangeLimitHelper.RangeLimit(InputLevel + gainReduction + makeupGain, double.NegativeInfinity, double.PositiveInfinity);
		}

		/// <summary>
		/// Calculates the output value for a given input position
		/// </summary>
		/// <param name="inputPosition">The inputPosition for which to calculate the output value</param>
		/// <returns>The output value</returns>
		public override double CalculateOutputValueDb(double inputPosition)
		{
			// The same derivation as in CalculatePlotData, done under DataLock so the values
			// read stay consistent with each other.
			lock (DataLock)
			{
				var slope = double.IsInfinity(ratio) ? 0.0 : 1.0 / ratio;
				var syncObjectLength = Knee > 0 ? (slope - 1) / (2 * Knee) : 0;
				var kneeStartPoint = (Knee / 2) - Threshold; //xPosInDb + kneeStartPoint
				return InsertControl(GetInputLevel(inputPosition), slope, syncObjectLength, kneeStartPoint);
			}
		}
	}
}
