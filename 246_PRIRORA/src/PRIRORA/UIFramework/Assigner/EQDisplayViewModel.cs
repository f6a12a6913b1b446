using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using PRIRORA.DisplayUtils;
using PRIRORA.UtilsLib;

namespace PRIRORA.UIFramework.Assigner
{
    /// <summary>
    /// The EQ transfer function display: one response graph per EQ section (the high pass filter,
    /// the low pass filter, then the bands), whose parameters feed one calculator that sums them
    /// into the EQ's curve. Section 0 is the HPF, 1 the LPF and 2 on are bands 1, 2, ...
    /// </summary>
    public class EQDisplayViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        private const double MinFreq = 17d;
        private const double MaxFreq = 23000d;

        public EQDisplayViewModel(int plotPoints, int numFunctions)
        {
            GraphCalc = new MultiEQGraphCalc(MinFreq, MaxFreq, plotPoints, numFunctions);

            AddChildren(Graphs = Enumerable.Range(0, numFunctions)
                .Select(_ => new EQGraphViewModel { PlotPoints = plotPoints }).BuildReadOnlyObservableCollection());

            // Each section's new parameters recompute its own curve in the calculator.
            for (int functionNum = 0; functionNum < numFunctions; functionNum++)
            {
                int section = functionNum;
                Graphs[section].EQGraphParamsChanged += (sender, e) => GraphCalc.Update(section, Graphs[section].EQGraphParams);
            }
        }

        public MultiEQGraphCalc GraphCalc { get; private set; }

        public ReadOnlyObservableCollection<EQGraphViewModel> Graphs { get; private set; }

        public EQGraphViewModel HPFGraph => Graphs[0];
        public EQGraphViewModel LPFGraph => Graphs[1];
        public EQGraphViewModel Band1Graph => Graphs[2];
        public EQGraphViewModel Band2Graph => Graphs[3];
        public EQGraphViewModel Band3Graph => Graphs[4];
        public EQGraphViewModel Band4Graph => Graphs[5];
        public EQGraphViewModel Band5Graph => Graphs[6];
        public EQGraphViewModel Band6Graph => Graphs[7];
        public EQGraphViewModel Band7Graph => Graphs[8];
        public EQGraphViewModel Band8Graph => Graphs[9];

        /// <summary>
        /// The graphs are named "HPFGraph", "LPFGraph" and "Band1Graph", "Band2Graph", ... in the scope.
        /// </summary>
        public void LoadInScope(AssignerScope assignerScope)
        {
            var graphNames = new Dictionary<IBuildsAssignerControl, string>
            {
                { HPFGraph, "HPFGraph" },
                { LPFGraph, "LPFGraph" }
            };
            for (int band = 1; band < Graphs.Count - 1; band++)
            {
                graphNames.Add(Graphs[band + 1], "Band" + band + "Graph");
            }
            assignerScope.BuildAssignerControls(graphNames);
        }
    }
}
