/*
 * Publishes a contour EQ curve to the tablet as two bindable point arrays, one for the fill plot
 * and one for the line plot. LoadInScope must run first, because it attaches the handlers that
 * drive every update. A change to EQGraph's parameters is passed into MultiGraphCalc as function
 * 0. The GraphChanged event that follows makes UpdateTabletData pull both arrays and raise
 * PropertyChanged for each.
 */
using System;
using PRIRORA.ViewModel.Effects.EQ;
using PRIRORA.DisplayUtils;
using PRIRORA.UIFramework.Assigner;


namespace PRIRORA.LiveTabletBridge.MVVM.PathProcessing.Effects
{
    public class TabletContourEqVm : DrawEQViewModel
    {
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

        public TabletContourEqVm()
        {
            // One-element placeholders keep both arrays non-null, so the first UpdateTabletData
            // can compare lengths before any graph data arrives.
            GraphFillPoints = new double[1];
            GraphLinePoints = new double[1];
        }

        public override void LoadInScope(AssignerScope assignerScope)
        {
	        base.LoadInScope(assignerScope);
	        // Nothing here removes these handlers, so each further call adds another subscription
	        // and each update then runs once per call.
	        EQGraph.EQGraphParamsChanged += EQGraphParams_GraphChanged;
	        MultiGraphCalc.GraphChanged += MultiGraphCalc_GraphChanged;
        }

        private void EQGraphParams_GraphChanged(object sender, EventArgs e)
        {
	        MultiGraphCalc.Update(0, EQGraph.EQGraphParams);
        }
        
        private void MultiGraphCalc_GraphChanged(object sender, EventArgs e)
        {
	        UpdateTabletData();
        }

        protected void UpdateTabletData()
        {
	        // true asks MultiGraphCalc for the fill plot and false, further down, for the line
	        // plot; the last assignment of each pair publishes the calc's own array.
	        var fillArray = MultiGraphCalc.GetPlotValueArray(true);
            if (fillArray.Length != GraphFillPoints.Length)
            {
	            GraphFillPoints = new double[fillArray.Length];
            }
            GraphFillPoints = fillArray;

	        var lineArray = MultiGraphCalc.GetPlotValueArray(false);
            if (lineArray.Length != GraphLinePoints.Length)
            {
	            GraphLinePoints = new double[lineArray.Length];
            }
            GraphLinePoints = lineArray;
        }

    }
}
