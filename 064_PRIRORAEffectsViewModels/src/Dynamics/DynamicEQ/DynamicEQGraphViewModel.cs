using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using PRIRORA.DisplayUtils;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;

namespace PRIRORA.Effects.ViewModels.Dynamics.DynamicEQ
{
    /// <summary>
    /// One curve of the dynamic EQ (below or above threshold, static gain or maximum dynamic gain):
    /// each band's EQ graph, whose parameters feed one calculator that sums the bands into the curve
    /// and plots each band alone. Band n (1 on) is the calculator's function n - 1.
    /// </summary>
    public class DynamicEQGraphViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        private const double MinFreq = 17d;
        private const double MaxFreq = 23000d;
        private const int NumPoints = 200;

        private readonly string namePrefix;

        public DynamicEQGraphViewModel(int numBands, string namePrefix)
        {
            this.namePrefix = namePrefix;
            GraphCalc = new MultiEQGraphCalc(MinFreq, MaxFreq, NumPoints, numBands);

            AddChildren(BandGraphs = Enumerable.Range(0, numBands)
                .Select(_ => new EQGraphViewModel { PlotPoints = NumPoints }).BuildReadOnlyObservableCollection());

            for (int band = 0; band < numBands; band++)
            {
                int functionNum = band;
                BandGraphs[functionNum].EQGraphParamsChanged += (sender, e) => GraphCalc.Update(functionNum, BandGraphs[functionNum].EQGraphParams);
            }
        }

        public MultiEQGraphCalc GraphCalc { get; private set; }

        public ReadOnlyObservableCollection<EQGraphViewModel> BandGraphs { get; private set; }

        /// <summary>
        /// Band n's graph is named prefix + "Band" + n, e.g. "BelowThresh.Band2".
        /// </summary>
        public void LoadInScope(AssignerScope assignerScope)
        {
            var graphNames = new Dictionary<IBuildsAssignerControl, string>();
            for (int band = 1; band <= BandGraphs.Count; band++)
            {
                graphNames.Add(BandGraphs[band - 1], namePrefix + "Band" + band);
            }
            assignerScope.BuildAssignerControls(graphNames);
        }
    }

    /// <summary>
    /// The dynamic EQ's metered curve: each band's biquad coefficients as the DSP applies them
    /// (the band's gain moving with the signal), plotted together as one curve.
    /// </summary>
    public class DynamicEQMeteredGraphViewModel : DynamicEQGraphViewModel
    {
        public DynamicEQMeteredGraphViewModel(int numBands)
            : base(numBands, "BiqCoeffsMeter.")
        {
        }
    }
}
