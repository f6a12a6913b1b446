/*
 * Builds the Lissajous plot from consecutive DSP meter pairs starting at the graph's first meter,
 * rotates it 45 degrees, scales it by the zoom bar and publishes it as PhaseScopeValues.
 */
namespace PRIRORA.LiveTabletBridge.MVVM.PathProcessing.Effects
{
    using System;
    using PRIRORA.Effects.ViewModels.Tools.PhaseScope;
    using PRIRORA.MeterSlotsLib;
    using NetworkTypes;

    public class LissajousTabletPhaseScopeVm : TabletPhaseScopeViewModel
    {
        private const double s_rotation = Math.PI / 4;

        public LissajousTabletPhaseScopeVm()
            : base(EffectsRackType.LissajousPhaseScope)
        {
        }

        protected override void UpdateGraphValues()
        {
            var newGraphValues = new double[2 * LissajousGraph.GraphConfig.m_numPointsPerMeterPacket];


            for (var i = 0; i < LissajousGraph.GraphConfig.m_numPointsPerMeterPacket; i++)
            {
                // Meter number first+2i gives x, and the meter after it gives y.
                var x = MeterSlots.GetRawDspMeterValueByIndex(LissajousGraph.GraphConfig.m_firstMeter.MeterNum
                    + 2*i, (int)LissajousGraph.GraphConfig.m_firstMeter.MeterType);
                var y = MeterSlots.GetRawDspMeterValueByIndex(
                    LissajousGraph.GraphConfig.m_firstMeter.MeterNum + 1 + 2*i, (int)LissajousGraph.GraphConfig.m_firstMeter.MeterType);

                // A NaN pair leaves its slot at 0,0 from the freshly allocated array.
                if (double.IsNaN(y) || double.IsNaN(x)) continue;

                var mag = Math.Sqrt(x * x + y * y);
                var theta = Math.Atan2(y, x);

                // The .7071 scale with the 45° rotation turns x = 1, y = 0 into (0.5, 0.5) times
                // zoom.
                var scale = mag * .7071 * ZoomBar.Value.Value;
                x = scale * Math.Cos(theta + s_rotation);
                y = scale * Math.Sin(theta + s_rotation);

                newGraphValues[i * 2] = x;
                newGraphValues[i * 2 + 1] = y;
            }
            PhaseScopeValues = newGraphValues;
        }
    }
}
