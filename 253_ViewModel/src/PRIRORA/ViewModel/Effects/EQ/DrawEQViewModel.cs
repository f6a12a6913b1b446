/*
 * Thirty-two-band drawn EQ. The base class receives node bands numbered 1 to 32, and this class
 * adds a 500-point EQ graph and a DSP usage display. LoadInScope binds the base children first and
 * then binds the graph under the name "Graph".
 */
namespace PRIRORA.ViewModel.Effects.EQ
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using NetworkTypes;
    using PRIRORA.DisplayUtils;
    using UIFramework;
    using UIFramework.Assigner;

    public class DrawEQViewModel : BandedEQViewModel
    {
        public const int NumberOfBands = 32;

        public const int NumberOfGraphPlotPoints = 500;

        /// <summary>
        /// This is one sixth of an octave below 16 Hz, about 14.25 Hz. The maximum is one sixth of
        /// an octave above 20 kHz, about 22.45 kHz, so the plot has a margin at both ends of the
        /// audio range.
        /// </summary>
        public static readonly double MinimumPlotFrequencyHz = 16d * Math.Pow(2, -0.16666666666666666);
        public static readonly double MaximumPlotFrequencyHz = 20000d * Math.Pow(2, 0.16666666666666666);

        public string DrawEqImage { get { return "EQ\\Contour\\ContEQ-57.png"; } }

        private readonly EQGraphViewModel eqGraph;
        private readonly MultiEQGraphCalc multiGraphCalc;

        private readonly DspUsageViewModel dspUsage;

        public DrawEQViewModel() : base(CreateBands())
        {
            AddChildren(eqGraph = new EQGraphViewModel { PlotPoints = NumberOfGraphPlotPoints },
                        dspUsage = new DspUsageViewModel());
        }

        public EffectsRackType EffectType { get { return EffectsRackType.DrawEQ; } }

        private static IEnumerable<BandViewModel> CreateBands()
        {
            // The returned sequence is lazy. The base constructor materialises it once, so each
            // band object is created a single time.
            return Enumerable.Range(1, NumberOfBands).Select(CreateBand);
        }

        public EQGraphViewModel EQGraph { get { return eqGraph; } }

        public MultiEQGraphCalc MultiGraphCalc { get { return multiGraphCalc; } }

        public DspUsageViewModel DspUsage { get { return dspUsage; } }

        public override void LoadInScope(AssignerScope assignerScope)
        {
            base.LoadInScope(assignerScope);
            EQGraph.BuildAssignerControl(assignerScope, "Graph");
        }

        private static NodeBandViewModel CreateBand(int number)
        {
            return new NodeBandViewModel(number);
        }
    }
}
