using System;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.DisplayUtils
{
	/// <summary>
	/// Calculates and stores the EQ values for the Dynamic EQ sections
	/// Instead of having a small EQGraphCalc for each Dynamic EQ section
	/// The plot for each section will always include all bands data included
	/// Delegates back to an embedded MultiEQGraphCalc internally to handle the actual calculation.
	/// </summary>
	public class DynamicEQGraphCalc : IMultiEQGraphCalc
	{
		private readonly MultiEQGraphCalc eqGraph;
		private readonly EQGraphPlotType eqGraphPlotType;
		private readonly int numBands;
		private readonly object syncObject = new object();
		private double[] plotValues;

		#region Properties

		/// <summary>
		/// The number of points calculated
		/// </summary>
		public int NumPoints => eqGraph?.NumPoints ?? 0;

		/// <summary>
		/// The number of EQ bands on this graph
		/// </summary>
		public int NumFunctions => numBands;

		#endregion //Properties

		#region Events

		/// <summary>
		/// Triggered when the graph recalculates its data
		/// </summary>
		public event EventHandler<GraphUpdateEventArgs> GraphChanged;

		#endregion //Events

		#region Constructor

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="minFreq">The minimum frequency (points) that's supported on this graph</param>
		/// <param name="maxFreq">The maximum frequency (points) that's supported on this graph</param>
		/// <param name="numPoints">The number of points to calculate</param>
		/// <param name="numBands">The number of EQ bands to support on this graph</param>
		/// <param name="plotType">The type of data that this object plots</param>
		public DynamicEQGraphCalc(double minFreq, double maxFreq, int numPoints, int numBands, EQGraphPlotType plotType)
		{
			this.numBands = numBands;
			eqGraphPlotType = plotType;
			// The dB and phase flags come from the single plot type, so this graph computes only
			// the kind it was built for.
			eqGraph = new MultiEQGraphCalc(minFreq, maxFreq, numPoints, NumFunctions, eqGraphPlotType == EQGraphPlotType.db, eqGraphPlotType == EQGraphPlotType.phase, 180.0);
			plotValues = new double[numPoints];
		}

		#endregion //Constructor

		#region Public Methods

		/// <summary>
		/// Creates the EQ curve for one function and calculates the plot data for it
		/// </summary>
		/// <param name="band">The band number to use</param>
		/// <param name="args">The EQ settings to use when calculating the graph</param>
		/// <param name="updatePlotValues">Whether to update the GraphChange immediately</param>
		public void Update(int band, EQGraphValueEventArgs args, bool updatePlotValues = true)
		{
			// These changes could be coming in from the EQGraphsDisplays plot values thread or from the theme change thread
			lock (syncObject)
			{
				// Bands at or beyond numBands and null args are ignored silently instead of
				// throwing. A negative band is not filtered out here.
				if (band >= numBands || args == null)
				{
					return; // Nothing to calculate
				}
				eqGraph.Update(band, args);
				// Passing false lets a caller update several bands and recalculate once at the end
				// with UpdatePlotValues.
				if (updatePlotValues)
				{
					UpdatePlotValues();
				}
			}
		}

		/// <summary>
		/// Recalculates the plot data
		/// </summary>
		public void UpdatePlotValues()
		{
			// These changes could be coming in from the EQGraphsDisplays plot values thread or from the theme change thread
			lock (syncObject)
			{
				// The combined curve for the in-circuit bands is always computed with the plot
				// type fixed at construction.
				plotValues = eqGraph.GetPlotValueArray(true, eqGraphPlotType);
				// Now everything else can use it
				GraphChanged?.Invoke(this, new GraphUpdateEventArgs(null));
			}
		}

		/// <summary>
		/// Gets all of the x,y pairs for this function
		/// </summary>
		/// <param name="onlyInCircuit">Whether to calculate only for the in-circuit bands</param>
		/// <param name="plotType">Whether to plot phase or gain</param>
		/// <returns></returns>
		public double[] GetPlotValueArray(bool onlyInCircuit, EQGraphPlotType plotType)
		{
			// These changes could be coming in from the EQGraphsDisplays plot values thread or from the theme change thread
			lock (syncObject)
			{
				// Returns a copy so callers cannot modify the shared array. The arguments are
				// ignored; the result always reflects the construction settings.
				return (double[]) plotValues.Clone();
			}
		}

		/// <summary>
		/// This method is not implemented for a Dynamic EQ because the generic Graph code gets passed an IMultiEQGraphCalc
		/// </summary>
		/// <param name="functionNum">The function for which to calculate the data</param>
		/// <param name="inCircuit">Is True if the EQ section is in-circuit, false if it's not</param>
		/// <param name="plotType">Whether to plot phase or gain</param>
		/// <returns>The array containing the plotting values for this function</returns>
		public double[] GetSinglePlotValueArray(int functionNum, out bool inCircuit, EQGraphPlotType plotType)
		{
			throw new NotImplementedException("Per-band Dynamic EQ graphs are not supported");
		}
		
		/// <summary>
		/// Given a frequency, plot its y-value from the graph calc
		/// </summary>
		/// <param name="frequency">The frequency to calculate</param>
		/// <returns>The y-value of the calculation</returns>
		public double GetPoint(double frequency)
		{
			// This data is used by the displays to position frequencies on the plot
			return eqGraph.GetPoint(frequency);
		}

		#endregion //Public Methods
	}
}
