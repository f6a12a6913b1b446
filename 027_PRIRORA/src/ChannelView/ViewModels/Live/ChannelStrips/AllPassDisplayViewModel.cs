using System;
using System.Collections.Generic;
using PRIRORA.DisplayUtils;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace ChannelView.ViewModels.Live.ChannelStrips
{
    /// <summary>
    /// The strip's all-pass curve: one response graph ("Graph" in the scope it loads in) whose
    /// parameters feed a calculator that plots the filter's phase over plotPoints points, as the
    /// all-pass panel's graph does.
    /// </summary>
    public class AllPassDisplayViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        private const double MinFreq = 17d;
        private const double MaxFreq = 23000d;
        private const double MaxPlottedPhaseDegrees = 180d;

        public AllPassDisplayViewModel(int plotPoints)
        {
            GraphCalc = new MultiEQGraphCalc(MinFreq, MaxFreq, plotPoints, 1, false, true, MaxPlottedPhaseDegrees);

            AddChildren(Graph = new EQGraphViewModel { PlotPoints = plotPoints });

            // The graph's new parameters recompute the one curve.
            Graph.EQGraphParamsChanged += (sender, e) => GraphCalc.Update(0, Graph.EQGraphParams);
        }

        public MultiEQGraphCalc GraphCalc { get; private set; }

        public EQGraphViewModel Graph { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                { Graph, "Graph" }
            });
        }
    }
}
