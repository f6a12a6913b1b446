using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Ranges;

namespace PRIRORA.DisplayUtils
{
	/// <summary>
	/// Contains data and base-class methods that can be used to calculate
	/// Reusable logic for plotting various Dynamics processors
	/// All plotting is done in the x-axis:input and y-axis:gain plane
	/// InputVal <-> InputPosition - the x-axis is labeled in values of InputVal, but behind the scenes the plot
	/// is being calculated in Position terms, where 0 = min and Point(NumPoints-1) = max
	/// </summary>
	public abstract class DynGraphCalc
	{
		private int numPoints;
		private double threshold;
		private double knee;
		private double threshPosition;
		private double threshKneeStartPos;
		private double threshKneeEndPos;
		private double plotInputRange;
		private double dbPerPoint;
		private IReadOnlyList<double> plotValues; // Values calculated at each point, for use in plotting
		private IReadOnlyList<double> plotInputLevels; // The list of input levels (dB) for each point, for plotting
		private readonly object dataLock = new object();
		protected abstract void CalculatePlotData();
		public abstract double CalculateOutputValueDb(double inputPosition);
		public event EventHandler GraphChanged;

		#region Properties - Plot points
		/// <summary>
		/// Where the x-value and y-value equality (unity gain) is plotted
		/// </summary>
		public int ThresholdPoint => RoundAndLimit(ThresholdPosition);
		/// <summary>
		/// The x-position of the beginning of the knee
		/// </summary>
		public int ThresholdKneeStartPoint => RoundAndLimit(ThresholdKneeStartPos);
		/// <summary>
		/// The x-position of the end of the knee
		/// </summary>
		public int ThresholdKneeEndPoint => RoundAndLimit(ThresholdKneeEndPos);
		#endregion //Properties - Plot points

		#region Properties of Graph Shape
		protected DynGraphCalc(double plotInputRange)
		{
			PlotInputRange = plotInputRange;
			Threshold = 0;
			Knee = 0;
			ThresholdPosition = 0;
			ThresholdKneeStartPos = 0;
			ThresholdKneeEndPos = 0;
		}

		/// <summary>
		/// The number of points in the plot
		/// </summary>
		public int NumPoints
		{
			get => numPoints;
			protected set => numPoints = value;
		}

		/// <summary>
		/// The threshold above which gain reduction begins
		/// </summary>
		protected double Threshold
		{
			get => threshold;
			set => threshold = value;
		}

		/// <summary>
		/// The width (in dB) of the transition between gain reducing (or increasing) to 1:1 gain plotting
		/// </summary>
		protected double Knee
		{
			get => knee;
			set => knee = value;
		}

		/// <summary>
		/// The threshold position for plotting
		/// </summary>
		public double ThresholdPosition
		{
			get => threshPosition;
			protected set => threshPosition = value;
		}
		/// <summary>
		/// The position (double) of the beginning of the transition from unity to 1:1 gain
		/// </summary>
		protected double ThresholdKneeStartPos
		{
			get => threshKneeStartPos;
			set => threshKneeStartPos = value;
		}
		/// <summary>
		/// The position (double) where the transition is back to 1:1 gain
		/// </summary>
		protected double ThresholdKneeEndPos
		{
			get => threshKneeEndPos;
			set => threshKneeEndPos = value;
		}
		#endregion //Properties of Graph Shape

		#region Plotting Ranges and Arrays

		/// <summary>
		/// The range of input levels (in dB) that are calculated for the graph
		/// </summary>
		public double PlotInputRange
		{
			get => plotInputRange;
			protected set => plotInputRange = value;
		}

		/// <summary>
		/// The minimum level to plot
		/// </summary>
		public double MinLevelPlotted => -PlotInputRange;
		/// <summary>
		/// PlotInputRange / (numPoints - 1)
		/// </summary>
		protected double DbPerPoint
		{
			get => dbPerPoint;
			private set => dbPerPoint = value;
		}

		/// <summary>
		/// The array of points that are generated from the other input data
		/// </summary>
		protected IReadOnlyList<double> PlotValues
		{
			get => plotValues;
			private set => plotValues = value;
		}

		/// <summary>
		/// The array of points (level) that will be input to the algorithm the calculate the values
		/// </summary>
		protected IReadOnlyList<double> PlotInputLevels
		{
			get => plotInputLevels;
			private set => plotInputLevels = value;
		}

		/// <summary>
		/// Lock for needing to provide mutually-exclusive data access from another thread
		/// </summary>
		protected object DataLock => dataLock;

		/// <summary>
		/// Rounds a position down and limits it to the plot's point range
		/// </summary>
		/// <param name="xPos">The position to convert to a point</param>
		protected int RoundAndLimit(double xPos)
		{
			// Math.Floor truncates toward lower points, and the limit keeps the result a valid
			// index even when the threshold lies off the plot.
			return RangeLimitHelper.RangeLimit(Convert.ToInt32(Math.Floor(xPos)), 0, NumPoints - 1);
		}

		#endregion //Public Plotting Variables and Arrays

		#region Setting Up Calculations

		/// <summary>
		/// Sets the number of points that should be calculated for each plot
		/// </summary>
		/// <param name="numPoints"></param>
		public void SetNumPoints(int numPoints)
		{
			lock (DataLock)
			{
				NumPoints = numPoints;

				// Precalculate this value which is used for a lot of the calculations in this class
				DbPerPoint = PlotInputRange / (numPoints - 1);
				// Remove all old values
				PlotValues = Array.AsReadOnly(new double[NumPoints]);
				// Create the input levels array to use when plotting
				PlotInputLevels = CreateInputLevels();
			}
			// Runs outside the lock because it calls into the derived class, which takes DataLock
			// itself, and then raises GraphChanged.
			CalculatePlotValues();
		}

		/// <summary>
		/// Sets the new plot values for the graph
		/// This would be done internally, but some graphs (multi-band compressor) perform
		/// their plotting internally.
		/// </summary>
		/// <param name="newValues">The new set of plot values</param>
		protected void SetNewPlotValues(double[] newValues)
		{
			// Protecting this list to prevent it from being accessed while it's being modified
			lock (DataLock)
			{
				// The incoming array is wrapped, not copied, so the caller must not modify it
				// afterwards.
				PlotValues = Array.AsReadOnly(newValues);
			}
		}

		/// <summary>
		/// Copies the plot values to a new array that the rest of the code can use for their own purposes
		/// </summary>
		/// <returns></returns>
		public double[] GetPlotValueArray()
		{
			double[] values;
			lock (DataLock)
			{
				values = new double[PlotValues.Count];
				// Copying under the lock gives callers a snapshot that a later replot cannot
				// change.
				PlotValues.ToArray().CopyTo(values, 0);
			}
			return values;
		}

		/// <summary>
		/// Sets the external plotting values for the Threshold and Knee sections
		/// </summary>
		/// <param name="forceReplot">True to force a recalculation of the plot</param>
		/// <param name="threshold">The new threshold</param>
		/// <param name="knee">The new knee width</param>
		protected void SetValues(bool forceReplot, double? threshold = null, double? knee = null)
		{
			var shouldForceReplot = forceReplot;
			lock (DataLock)
			{
				if (threshold.HasValue)
				{
					// Only a real change triggers a replot, so repeated identical values do not
					// raise GraphChanged.
					shouldForceReplot |= threshold.Value != Threshold;
					Threshold = threshold.Value;
				}
				if (knee.HasValue)
				{
					shouldForceReplot |= knee.Value != Knee;
					Knee = knee.Value;
				}
			}
			// The replot runs after the lock is released, so handlers can call back into this
			// object.
			if (shouldForceReplot)
			{
				CalculatePlotValues();
			}
		}

		/// <summary>
		/// Calculates the plot values based on the current Knee, Threshold and Gain
		/// </summary>
		private void CalculatePlotValues()
		{
			// This data is used to plot the value where 1:1 gain (unity) value is plotted
			ThresholdPosition = (Threshold - MinLevelPlotted) / DbPerPoint;
			// A knee half-width in dB becomes points by dividing by DbPerPoint. For example, a 6
			// dB knee spans positions 37 to 43.
			ThresholdKneeStartPos = ThresholdPosition - Knee / (2 * DbPerPoint);
			ThresholdKneeEndPos = ThresholdPosition + Knee / (2 * DbPerPoint);

			// Calculate the plot data in the derived class
			CalculatePlotData();
			// Notify listeners that the graph has changed
			GraphChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// The calculation from inputPosition to level that's being plotted
		/// </summary>
		/// <param name="inputPosition">The input position value</param>
		protected double GetInputLevel(double inputPosition)
		{
			// Position 0 maps to -PlotInputRange and the last point to 0 dB, so the x axis always
			// ends at 0 dB.
			return MinLevelPlotted + (inputPosition * DbPerPoint);
		}
		/// <summary>
		/// Creates the new list of input levels that map to a plot point
		/// </summary>
		/// <returns>The list of input levels to plot</returns>
		private IReadOnlyList<double> CreateInputLevels()
		{
			var points = new double[NumPoints];
			for (var pointIndex = 0; pointIndex < NumPoints; ++pointIndex)
			{
				points[pointIndex] = GetInputLevel(pointIndex);
			}
			return Array.AsReadOnly(points);
		}
		#endregion //Setting Up Calculations
	}
}
