/*
 * Drives the tablet EQ page. It wraps an EqVm that shares the instance prefix, builds six reset
 * switches in a per-console scope at regular 1, and republishes the transfer-function graph data
 * as bindable arrays. Load must run before graph data arrives here, because it subscribes to the
 * combined graph's GraphChanged event and to the per-filter EQGraphParamsChanged events, and it
 * sizes PlotValueArrays to the function count. Combined events refresh GraphFillPoints and
 * GraphLinePoints in dB, while each per-filter event refreshes one fixed slot of PlotValueArrays.
 * The band button methods forward presses to the EqVm's band parameter labels.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using PRIRORA.NetworkTypes;
using PRIRORA.SmallScreen.Shared.Data.PathDetails;
using PRIRORA.DisplayUtils;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.LiveTabletBridge.MVVM.PathProcessing
{
    public class TabletEqVm : ContainerViewModel
    {
        /// <summary>
        /// The EqVm and the reset switch scope built in Load both use this per-console regularity.
        /// </summary>
        public const AssignerRegularity Regularity = AssignerRegularity.PerConsole;
        private readonly string m_instancePrefix;

        #region Properties

        public EqVm EqViewModel { get; private set; }
        public ObservableCollection<double[]> PlotValueArrays { get; private set; }
        public LedSwitchAssignerControlViewModel HPFReset { get; private set; }
        public LedSwitchAssignerControlViewModel Band1Reset { get; private set; }
        public LedSwitchAssignerControlViewModel Band2Reset { get; private set; }
        public LedSwitchAssignerControlViewModel Band3Reset { get; private set; }
        public LedSwitchAssignerControlViewModel Band4Reset { get; private set; }
        public LedSwitchAssignerControlViewModel LPFReset { get; private set; }

        private double[] m_graphFillPoints;
        public double[] GraphFillPoints
        {
            get { return m_graphFillPoints;}
            private set { m_graphFillPoints = value; OnPropertyChanged(nameof(GraphFillPoints)); }
        }

        private double[] m_graphLinePoints;
        public double[] GraphLinePoints
        {
            get { return m_graphLinePoints; }
            private set { m_graphLinePoints = value; OnPropertyChanged(nameof(GraphLinePoints)); }

        }

        #endregion

        public TabletEqVm(string instancePrefix)
        {
            m_instancePrefix = instancePrefix;
            EqViewModel = new EqVm(Regularity)
            {
                OptionalInstancePrefix = m_instancePrefix
            };
            // One-element placeholders keep both point arrays non-null, so bindings always have a
            // value and the length checks in MultiGraphCalc_GraphChanged work before the first
            // graph event.
            GraphFillPoints = new double[1];
            GraphLinePoints = new double[1];

            // Starts empty here; Load fills it with one placeholder per graph function.
            PlotValueArrays = new ObservableCollection<double[]>();

            HPFReset = new LedSwitchAssignerControlViewModel();
            Band1Reset = new LedSwitchAssignerControlViewModel();
            Band2Reset = new LedSwitchAssignerControlViewModel();
            Band3Reset = new LedSwitchAssignerControlViewModel();
            Band4Reset = new LedSwitchAssignerControlViewModel();
            LPFReset = new LedSwitchAssignerControlViewModel();
        }

        public override void Load()
        {
            base.Load();

            // The reset switches are bound at regular 1 under the same instance prefix that
            // EqViewModel received.
            var builder = new AssignerScope
            {
                Regularity = Regularity,
                Regular = 1,
                NamePrefix = m_instancePrefix
            };

            // EqViewModel loads before the reset switches are built and before its
            // transfer-function graphs are subscribed to.
            EqViewModel.Load();

            builder.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                {HPFReset, "HPFReset"},
                {Band1Reset, "Band1Reset"},
                {Band2Reset, "Band2Reset"},
                {Band3Reset, "Band3Reset"},
                {Band4Reset, "Band4Reset"},
                {LPFReset, "LPFReset"}
            });

            // Handlers are removed before being added, so a repeated Load leaves exactly one
            // subscription per event.
            EqViewModel.TransferFunction.GraphCalc.GraphChanged -= MultiGraphCalc_GraphChanged;
            EqViewModel.TransferFunction.HPFGraph.EQGraphParamsChanged -= HPFGraphCal_GraphChanged;
            EqViewModel.TransferFunction.LPFGraph.EQGraphParamsChanged -= LPFGraphCal_GraphChanged;
            EqViewModel.TransferFunction.Band1Graph.EQGraphParamsChanged -= Band1GraphCal_GraphChanged;
            EqViewModel.TransferFunction.Band2Graph.EQGraphParamsChanged -= Band2GraphCal_GraphChanged;
            EqViewModel.TransferFunction.Band3Graph.EQGraphParamsChanged -= Band3GraphCal_GraphChanged;
            EqViewModel.TransferFunction.Band4Graph.EQGraphParamsChanged -= Band4GraphCal_GraphChanged;
            EqViewModel.TransferFunction.GraphCalc.GraphChanged += MultiGraphCalc_GraphChanged;
            EqViewModel.TransferFunction.HPFGraph.EQGraphParamsChanged += HPFGraphCal_GraphChanged;
            EqViewModel.TransferFunction.LPFGraph.EQGraphParamsChanged += LPFGraphCal_GraphChanged;
            EqViewModel.TransferFunction.Band1Graph.EQGraphParamsChanged += Band1GraphCal_GraphChanged;
            EqViewModel.TransferFunction.Band2Graph.EQGraphParamsChanged += Band2GraphCal_GraphChanged;
            EqViewModel.TransferFunction.Band3Graph.EQGraphParamsChanged += Band3GraphCal_GraphChanged;
            EqViewModel.TransferFunction.Band4Graph.EQGraphParamsChanged += Band4GraphCal_GraphChanged;

            // The list is rebuilt only when the count differs, so a repeated Load with the same
            // function count keeps arrays already filled by graph events. Otherwise each slot
            // starts as a one-element array.
            int valueCount = EqViewModel.TransferFunction.GraphCalc.NumFunctions;
            if (PlotValueArrays.Count != valueCount)
            {
                PlotValueArrays.Clear();
                for (int index = 0; index < valueCount; index++)
                {
                    PlotValueArrays.Add(new double[1]);
                }
            }
        }

        /// <summary>
        /// Refreshes the combined curve in dB, taking the fill variant from GetPlotValueArray(true,
        /// ...) and the line variant from GetPlotValueArray(false, ...). When a length differs, the
        /// property is first set to a new zeroed array and then to the returned one, so listeners
        /// get two change notifications; otherwise they get one.
        /// </summary>
        private void MultiGraphCalc_GraphChanged(object sender, GraphUpdateEventArgs e)
        {
            var fillPoints = EqViewModel.TransferFunction.GraphCalc.GetPlotValueArray(true, EQGraphPlotType.db);
            if (fillPoints.Length != GraphFillPoints.Length)
            {
                GraphFillPoints = new double[fillPoints.Length];
            }
            GraphFillPoints = fillPoints;

            var linePoints = EqViewModel.TransferFunction.GraphCalc.GetPlotValueArray(false, EQGraphPlotType.db);
            if (linePoints.Length != GraphLinePoints.Length)
            {
                GraphLinePoints = new double[linePoints.Length];
            }
            GraphLinePoints = linePoints;
        }
        /// <summary>
        /// Each per-filter handler refreshes a fixed slot: HPF uses 0, LPF uses 1, and Band1 to
        /// Band4 use 2 to 5.
        /// </summary>
        private void HPFGraphCal_GraphChanged(object sender, EventArgs e)
        {
            UpdatePlotValueArray(0);
        }
        private void LPFGraphCal_GraphChanged(object sender, EventArgs e)
        {
            UpdatePlotValueArray(1);
        }
        private void Band1GraphCal_GraphChanged(object sender, EventArgs e)
        {
            UpdatePlotValueArray(2);
        }
        private void Band2GraphCal_GraphChanged(object sender, EventArgs e)
        {
            UpdatePlotValueArray(3);
        }
        private void Band3GraphCal_GraphChanged(object sender, EventArgs e)
        {
            UpdatePlotValueArray(4);
        }
        private void Band4GraphCal_GraphChanged(object sender, EventArgs e)
        {
            UpdatePlotValueArray(5);
        }

        /// <summary>
        /// Replaces the slot with that function's dB values, which raises a Replace notification on
        /// the ObservableCollection, and discards the visibility output. The list must hold index +
        /// 1 entries; Load gives it six or more only when NumFunctions is at least six.
        /// </summary>
        private void UpdatePlotValueArray(int index)
        {
            bool isVisible;
            PlotValueArrays[index] = EqViewModel.TransferFunction.GraphCalc.GetSinglePlotValueArray(index, out isVisible, EQGraphPlotType.db);
        }

        /// <summary>
        /// The band filter presses pass offsets that grow by three per band: Band1 passes 0, Band2
        /// passes 3, Band3 passes 6 and Band4 passes 9.
        /// </summary>
        public void Band1FilterButtonPress()
        {
            EqViewModel.BandParameterValueLabels.SendFilterButtonPressFor(0);
        }

        public void Band2FilterButtonPress()
        {
            EqViewModel.BandParameterValueLabels.SendFilterButtonPressFor(3);
        }

        public void Band3FilterButtonPress()
        {
            EqViewModel.BandParameterValueLabels.SendFilterButtonPressFor(6);
        }

        public void Band4FilterButtonPress()
        {
            EqViewModel.BandParameterValueLabels.SendFilterButtonPressFor(9);
        }
    }
}
