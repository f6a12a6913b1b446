using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.Effects.ViewModels.EQ
{
    /// <summary>
    /// Drawn EQ of 32 node bands with a 500-point response graph and a DSP usage display.
    /// </summary>
    public class DrawEQViewModel : BandedEQViewModel
    {
        public const int NumberOfBands = 32;
        /// <summary>
        /// Plot points span the range from MinimumPlotFrequencyHz to MaximumPlotFrequencyHz.
        /// </summary>
        public const int NumberOfGraphPlotPoints = 500;
        /// <summary>
        /// Lower frequency is 16Hz. Extent of graph is half a third-octave wider, in order to accommodate short curve within frequency range
        /// </summary>
        public static readonly double MinimumPlotFrequencyHz = 16.0 * Math.Pow(2, -0.5 / 3);
        /// <summary>
        /// Upper frequency is 20kHz. Extent of graph is half a third-octave wider, in order to accommodate short curve within frequency range
        /// </summary>
        public static readonly double MaximumPlotFrequencyHz = 20000.0 * Math.Pow(2, +0.5 / 3);

        #region Construction
        public DrawEQViewModel()
            : base(BuildBands())
        {
            AddChildren(
                EQGraph = new EQGraphViewModel { PlotPoints = NumberOfGraphPlotPoints},
                DspUsage = new DspUsageViewModel());
        }
        #endregion // Construction

        #region Model Properties

        public string DrawEqImage => @"EQ\Contour\ContEQ-57.png";

        public EffectsRackType EffectType => EffectsRackType.eOSvfEq;
        static IEnumerable<BandViewModel> BuildBands()
        {
            return Enumerable.Range(1, NumberOfBands).Select(number => new NodeBandViewModel(number));
        }

        public EQGraphViewModel EQGraph { get; }

        /// <summary>
        /// Has no setter and is never assigned in this class, so it stays null.
        /// </summary>
        public MultiEQGraphCalc MultiGraphCalc { get; }

        public DspUsageViewModel DspUsage { get; }

        #endregion // Model Properties

        public override void LoadInScope (AssignerScope assignerScope)
        {
            // The base call binds the bands; the graph is bound after them under the fixed name
            // "Graph".
            base.LoadInScope(assignerScope);
            EQGraph.BuildAssignerControl(assignerScope, "Graph");
        }
    }
}
