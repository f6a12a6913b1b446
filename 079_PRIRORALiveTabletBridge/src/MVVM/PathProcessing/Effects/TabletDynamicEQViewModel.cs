/*
 * Turns a dynamic EQ's graphs into bindable point arrays for the tablet: below-threshold and
 * above-threshold curves, a fill for the selected band, and a metered curve. LoadInScope
 * subscribes to the GraphChanged events of four graph calcs and to the selection LED of every
 * band. Each handler copies the matching calc's plot array into a property that raises
 * PropertyChanged. The metered curve has no event; it is pulled only when
 * UpdateDynamicEQMeterValues is called.
 */
using System;
using System.Collections.ObjectModel;
using PRIRORA.Effects.ViewModels.Dynamics.DynamicEQ;
using PRIRORA.NetworkTypes;
using PRIRORA.DisplayUtils;
using PRIRORA.UIFramework.Assigner;


namespace PRIRORA.LiveTabletBridge.MVVM.PathProcessing.Effects
{
	public class TabletDynamicEQViewModel : DynamicEQViewModel
	{
		public ObservableCollection<double[]> PlotValueArrays { get; }

		private double[] m_belowThresholdLinePoints;
		private double[] m_aboveThresholdLinePoints;
		private double[] m_selectedBandFillPoints;
		private double[] m_meteredLinePoints;

		public double[] BelowThresholdLinePoints
		{
			get { return m_belowThresholdLinePoints; }
			private set
			{
				m_belowThresholdLinePoints = value;
				OnPropertyChanged(nameof(BelowThresholdLinePoints));
			}
		}

		public double[] AboveThresholdLinePoints
		{
			get { return m_aboveThresholdLinePoints; }
			private set
			{
				m_aboveThresholdLinePoints = value;
				OnPropertyChanged(nameof(AboveThresholdLinePoints));
			}
		}

		public double[] SelectedBandFillPoints
		{
			get { return m_selectedBandFillPoints; }
			private set
			{
				m_selectedBandFillPoints = value;
				OnPropertyChanged(nameof(SelectedBandFillPoints));
			}
		}

		public double[] MeteredLinePoints
		{
			get { return m_meteredLinePoints; }
			private set
			{
				m_meteredLinePoints = value;
				OnPropertyChanged(nameof(MeteredLinePoints));
			}
		}

		public TabletDynamicEQViewModel(EffectsRackType type)
			: base(type, true, false, false, true)
		{
			// One-element placeholders give the length checks below a non-null array to compare
			// against before any graph has reported.
			BelowThresholdLinePoints = new double[1];
			AboveThresholdLinePoints = new double[1];
			SelectedBandFillPoints = new double[1];
			MeteredLinePoints = new double[1];
			PlotValueArrays = new ObservableCollection<double[]>();
		}

		public void LoadInScope(AssignerScope assignerScope)
		{
			base.LoadInScope(assignerScope);

			//Above Threshold EQ Line
			AboveThreshGraph.GraphCalc.GraphChanged += AboveThreshold_GraphChanged;
			BelowThreshGraph.GraphCalc.GraphChanged += BelowThreshold_GraphChanged;
			StaticGainGraph.GraphCalc.GraphChanged += SelectedBandFill_GraphChanged;
			// Static gain and maximum dynamic gain both feed the single selected-band fill, so a
			// change in either graph rebuilds it.
			MaxDynamicGainGraph.GraphCalc.GraphChanged += SelectedBandFill_GraphChanged;

			foreach (var dynamicEQBandViewModel in Bands)
			{
				// A change in band selection changes which band the fill shows, so it reuses the
				// fill handler; the null sender and arguments are never read there.
				dynamicEQBandViewModel.IsSelected.BoolLedStateChanged += IsSelectedOnBoolLedStateChanged;
			}
		}

		private void IsSelectedOnBoolLedStateChanged(object sender, EventArgs eventArgs)
		{
			SelectedBandFill_GraphChanged(null, null);
		}

		private void AboveThreshold_GraphChanged(object sender, GraphUpdateEventArgs e)
		{
			// The above-threshold curve is taken from the line plot (false), while the
			// below-threshold curve is taken from the fill plot (true).
			double[] lineArray = AboveThreshGraph.GraphCalc.GetPlotValueArray(false);
			if (lineArray.Length != AboveThresholdLinePoints.Length)
			{
				AboveThresholdLinePoints = new double[lineArray.Length];
			}
			AboveThresholdLinePoints = lineArray;
		}

		private void BelowThreshold_GraphChanged(object sender, GraphUpdateEventArgs e)
		{
			double[] lineArray = BelowThreshGraph.GraphCalc.GetPlotValueArray(true);
			if (lineArray.Length != BelowThresholdLinePoints.Length)
			{
				BelowThresholdLinePoints = new double[lineArray.Length];
			}
			BelowThresholdLinePoints = lineArray;
		}

		private void SelectedBandFill_GraphChanged(object sender, GraphUpdateEventArgs e)
		{
			double[] lineArray = null;
			// With no selected band, SelectedBandFillPoints keeps its previous value.
			if (SelectedBand != null)
			{
				bool active;
				// Static gain takes priority when both select LEDs are on; if neither is on,
				// lineArray stays null and SelectedBandFillPoints becomes null. BandNum counts
				// from 1, so band 3 reads single plot 2. The active flag is not used.
				if (SelectedBand.EQ.StaticGain.SelectViewModel.BoolLedState)
				{
					lineArray = StaticGainGraph.GraphCalc.GetSinglePlotValueArray(SelectedBand.BandNum - 1, out active);
				}
				else if (SelectedBand.EQ.GainRange.SelectViewModel.BoolLedState)
				{
					lineArray = MaxDynamicGainGraph.GraphCalc.GetSinglePlotValueArray(SelectedBand.BandNum - 1, out active);
				}
				if (lineArray != null && SelectedBandFillPoints != null && lineArray.Length != SelectedBandFillPoints.Length)
				{
					SelectedBandFillPoints = new double[lineArray.Length];
				}
				SelectedBandFillPoints = lineArray;
			}
		}

		public void UpdateDynamicEQMeterValues()
		{
			// Reads the metered graph's line plot each time it is polled; MeteredLinePoints
			// changes only through this call.
			var meteredArray = MeteredGraph.GraphCalc.GetPlotValueArray(false);
			if (MeteredLinePoints != null && meteredArray.Length != MeteredLinePoints.Length)
			{
				MeteredLinePoints = new double[meteredArray.Length];
			}
			MeteredLinePoints = meteredArray;
		}
	}
}
