/*
 * Holds a graph and minimum and maximum range meters for a loudness-range histogram, and converts
 * between bin numbers and loudness values. The histogram has 120 bins of width 1 starting at -70.
 * The caller can supply the range meters. Supplied meters are neither added as children nor built
 * in this scope; only meters created here are. The flags recorded in the constructor carry that
 * choice through to LoadInScope.
 */
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework;
using PRIRORA.DisplayUtils;

namespace PRIRORA.ViewModel.Effects.Tools.LoudnessMeter
{
	public class LoudnessRangeHistogramViewModel : ContainerViewModel, ILoadsInAssignerScope
	{
        #region Constants

        public const double MinMeterUpdateMs = 200;

        public const double HistogramMeterNoValue = -1;

        public const int NumHistogramBins = 120;
        
        private const double HistogramStart = -70;
        private const double HistogramBinWidth = 1.0;

        #endregion

        /// <summary>
        /// These flags are true when the matching meter was created here and is owned by this view
        /// model.
        /// </summary>
        private readonly bool _rangeMinIsLocal;
        private readonly bool _rangeMaxIsLocal;

        private MeterGraphViewModel _graph;
        private MeterViewModel _rangeMin;
        private MeterViewModel _rangeMax;

        /// <summary>
        /// When a meter argument is null, a new meter is created and added as a child. Otherwise
        /// the supplied meter is only referenced.
        /// </summary>
        public LoudnessRangeHistogramViewModel(MeterViewModel rangeMin = null, MeterViewModel rangeMax = null)
        {
            AddChildren(Graph = new MeterGraphViewModel());

            _rangeMinIsLocal = rangeMin == null;
            if (_rangeMinIsLocal)
            {
                AddChildren(RangeMin = new MeterViewModel());
            }
            else
            {
                RangeMin = rangeMin;
            }
            
            _rangeMaxIsLocal = rangeMax == null;
            if (_rangeMaxIsLocal)
            {
                AddChildren(RangeMax = new MeterViewModel());
                return;
            }
            RangeMax = rangeMax;
        }
        public LoudnessRangeHistogramViewModel()
            : this(null, null)
        {

        }

        /// <summary>
        /// This returns the lower edge of a bin, so bin 0 gives -70 and bin 119 gives 49. It is the
        /// inverse of LoudnessToBinNumber only up to that edge.
        /// </summary>
        public static double BinNumberToLoudness(int bin)
        {
            return HistogramStart + bin * HistogramBinWidth;
        }

        public static int? LoudnessToBinNumber(double loudness)
        {
            double argf = (loudness - HistogramStart) / HistogramBinWidth;
            // Flooring sends -70.5 (argf -0.5) to -1, so it gives null rather than bin 0.
            int lufs = (int)System.Math.Floor(argf);
            // A value that lands exactly on a boundary goes into the lower bin, so each bin
            // includes its upper edge. For example, -69 gives argf 1, which becomes bin 0, while
            // -70 gives 0, which becomes -1 and so null.
            if (argf.Equals((double)lufs))
            {
                --lufs;
            }
            if (lufs < 0)
            {
                return null;
            }
            // Loudness above the top bin is clamped into the last bin. For example, 60 gives 130,
            // which becomes 129 after the boundary step and is then clamped to 119.
            if (lufs >= NumHistogramBins)
            {
                lufs = NumHistogramBins - 1;
            }
            return lufs;
        }
        
        public MeterGraphViewModel Graph
        {
            get { return _graph; }
            private set { _graph = value; }
        }

        public MeterViewModel RangeMin
        {
            get { return _rangeMin; }
            private set { _rangeMin = value; }
        }

        public MeterViewModel RangeMax
        {
            get { return _rangeMax; }
            private set { _rangeMax = value; }
        }
        
        /// <summary>
        /// Only range meters owned by this view model are built here; supplied meters are left to
        /// whoever built them.
        /// </summary>
        public void LoadInScope(AssignerScope assignerScope)
        {
            using (AssignerScope childScope = assignerScope.Extend("LRAHistogram."))
            {
                childScope.BuildAssignerControl(Graph, "Graph");
                if (_rangeMinIsLocal)
                {
                    childScope.BuildAssignerControl(RangeMin, "RangeMin");
                }
                if (_rangeMaxIsLocal)
                {
                    childScope.BuildAssignerControl(RangeMax, "RangeMax");
                }
            }
        }
	}
}
