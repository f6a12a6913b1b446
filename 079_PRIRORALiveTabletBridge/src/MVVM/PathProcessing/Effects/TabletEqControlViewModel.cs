/*
 * Exposes a tablet EQ's transfer function as bindable data: a combined fill array and a combined
 * line array, plus one single-band array for each graph function in PlotValueArrays. LoadInScope
 * wires the handlers, with bands 5 to 8 only for a parametric EQ, and sizes PlotValueArrays to the
 * calc's function count. Later changes reach the properties through events alone. A combined
 * GraphChanged refreshes both combined arrays. A band's EQGraphParamsChanged refreshes only that
 * band's slot, using a fixed index map from handler to function.
 */
using System;
using System.Collections.ObjectModel;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.DisplayUtils;
using PRIRORA.UIFramework.Assigner;


namespace PRIRORA.LiveTabletBridge.MVVM.PathProcessing.Effects
{
	public class TabletEqControlViewModel : EqControlViewModel, ILoadsInAssignerScope
	{
		public ObservableCollection<double[]> PlotValueArrays { get; }

		private double[] m_graphFillPoints;
		private double[] m_graphLinePoints;

		public double[] GraphFillPoints
		{
			get { return m_graphFillPoints; }
			private set
			{
				m_graphFillPoints = value;
				OnPropertyChanged(nameof(GraphFillPoints));
			}
		}

		public double[] GraphLinePoints
		{
			get { return m_graphLinePoints; }
			private set
			{
				m_graphLinePoints = value;
				OnPropertyChanged(nameof(GraphLinePoints));
			}
		}

		public TabletEqControlViewModel(EffectsRackType effectsRackType)
			: base(effectsRackType)
		{
			// Placeholders keep the length comparisons in MultiGraphCalc_GraphChanged from meeting
			// null on the first event.
			GraphFillPoints = new double[1];
			GraphLinePoints = new double[1];
			PlotValueArrays = new ObservableCollection<double[]>();
		}

		public void LoadInScope(AssignerScope assignerScope)
		{
			base.LoadInScope(assignerScope);

			//EQ Line
			// Handlers are removed before being added, so a repeated load leaves one subscription.
			TransferFunction.GraphCalc.GraphChanged -= MultiGraphCalc_GraphChanged;
			TransferFunction.HPFGraph.EQGraphParamsChanged -= HPFGraph_GraphChanged;
			TransferFunction.LPFGraph.EQGraphParamsChanged -= LPFGraph_GraphChanged;
			TransferFunction.Band1Graph.EQGraphParamsChanged -= Band1Graph_GraphChanged;
			TransferFunction.Band2Graph.EQGraphParamsChanged -= Band2Graph_GraphChanged;
			TransferFunction.Band3Graph.EQGraphParamsChanged -= Band3Graph_GraphChanged;
			TransferFunction.Band4Graph.EQGraphParamsChanged -= Band4Graph_GraphChanged;
			TransferFunction.GraphCalc.GraphChanged += MultiGraphCalc_GraphChanged;
			TransferFunction.HPFGraph.EQGraphParamsChanged += HPFGraph_GraphChanged;
			TransferFunction.LPFGraph.EQGraphParamsChanged += LPFGraph_GraphChanged;
			TransferFunction.Band1Graph.EQGraphParamsChanged += Band1Graph_GraphChanged;
			TransferFunction.Band2Graph.EQGraphParamsChanged += Band2Graph_GraphChanged;
			TransferFunction.Band3Graph.EQGraphParamsChanged += Band3Graph_GraphChanged;
			TransferFunction.Band4Graph.EQGraphParamsChanged += Band4Graph_GraphChanged;

			// Bands 5 to 8 are attached only for ParametricEQ; for other types, slots 6 to 9 are
			// never refreshed by an event.
			if (EffectType == EffectsRackType.ParametricEQ)
			{
				TransferFunction.Band5Graph.EQGraphParamsChanged -= Band5Graph_GraphChanged;
				TransferFunction.Band6Graph.EQGraphParamsChanged -= Band6Graph_GraphChanged;
				TransferFunction.Band7Graph.EQGraphParamsChanged -= Band7Graph_GraphChanged;
				TransferFunction.Band8Graph.EQGraphParamsChanged -= Band8Graph_GraphChanged;
				TransferFunction.Band5Graph.EQGraphParamsChanged += Band5Graph_GraphChanged;
				TransferFunction.Band6Graph.EQGraphParamsChanged += Band6Graph_GraphChanged;
				TransferFunction.Band7Graph.EQGraphParamsChanged += Band7Graph_GraphChanged;
				TransferFunction.Band8Graph.EQGraphParamsChanged += Band8Graph_GraphChanged;
			}

			// Prepare dynamic array of plot value arrays.
			int plotCount = TransferFunction.GraphCalc.NumFunctions;
			// The collection is rebuilt only when its size differs from NumFunctions, so a reload
			// with the same count keeps the arrays already there. Each new slot holds a
			// one-element placeholder until its band handler fills it.
			if (PlotValueArrays.Count != plotCount)
			{
				PlotValueArrays.Clear();
				for (int i = 0; i < plotCount; i++)
				{
					PlotValueArrays.Add(new double[1]);
				}
			}
		}

		private void MultiGraphCalc_GraphChanged(object sender, GraphUpdateEventArgs e)
		{
			// The fill array (true) is published first, then the line array (false), each as the
			// calc's own array.
			var fillArray = TransferFunction.GraphCalc.GetPlotValueArray(true);
			if (fillArray.Length != GraphFillPoints.Length)
			{
				GraphFillPoints = new double[fillArray.Length];
			}
			GraphFillPoints = fillArray;

			var lineArray = TransferFunction.GraphCalc.GetPlotValueArray(false);
			if (lineArray.Length != GraphLinePoints.Length)
			{
				GraphLinePoints = new double[lineArray.Length];
			}
			GraphLinePoints = lineArray;
		}

		// Individual EQ Bands
		private void HPFGraph_GraphChanged(object sender, EventArgs e)
		{
			// The index map is fixed: HPF is 0, LPF is 1 and Band1 to Band8 are 2 to 9. These are
			// the same indices passed to GetSinglePlotValueArray.
			UpdatePlotValueArray(0);
		}
		private void LPFGraph_GraphChanged(object sender, EventArgs e)
		{
			UpdatePlotValueArray(1);
		}
		private void Band1Graph_GraphChanged(object sender, EventArgs e)
		{
			UpdatePlotValueArray(2);
		}
		private void Band2Graph_GraphChanged(object sender, EventArgs e)
		{
			UpdatePlotValueArray(3);
		}
		private void Band3Graph_GraphChanged(object sender, EventArgs e)
		{
			UpdatePlotValueArray(4);
		}
		private void Band4Graph_GraphChanged(object sender, EventArgs e)
		{
			UpdatePlotValueArray(5);
		}
		private void Band5Graph_GraphChanged(object sender, EventArgs e)
		{
			UpdatePlotValueArray(6);
		}
		private void Band6Graph_GraphChanged(object sender, EventArgs e)
		{
			UpdatePlotValueArray(7);
		}
		private void Band7Graph_GraphChanged(object sender, EventArgs e)
		{
			UpdatePlotValueArray(8);
		}
		private void Band8Graph_GraphChanged(object sender, EventArgs e)
		{
			UpdatePlotValueArray(9);
		}

		private void UpdatePlotValueArray(int index)
		{
			bool active;
			// Setting the indexer makes the ObservableCollection report a replacement of this slot
			// only. The index must be below PlotValueArrays.Count, which is NumFunctions after
			// LoadInScope, or the indexer throws. The active flag is ignored.
			PlotValueArrays[index] = TransferFunction.GraphCalc.GetSinglePlotValueArray(index, out active);
		}
	}
}
