using System;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums.Displays;
using PRIRORA.TalbeVik.Laws;

namespace PRIRORA.MeterSlotsLib
{
    /******************************************************************************
    *
    *  MeterScaleLaw
    *
    *  Describes how linear motion of a meter ladder control maps onto the
    *  (non-linear) dB scale of the meter being displayed.
    *
    *  The 'forward' law maps control position to the dB level being displayed.
    *  The 'inverse' law maps a dB level to control position.
    *
    *****************************************************************************/

    public class MeterScaleLaw : ILaw
    {
        private readonly MeterDisplayType _meterDisplayType;
        private readonly MeterScale? _meterScale;
        private readonly double _minControlPos;
        private readonly double _maxControlPos;

        public MeterScaleLaw(MeterDisplayType meterDisplayType, double minControlPos, double maxControlPos, MeterScale? meterScale = null)
        {
            _meterDisplayType = meterDisplayType;
            _meterScale = meterScale;

            _minControlPos = minControlPos;
            _maxControlPos = maxControlPos;
        }

        public double ControlToFunction(double controlPosition)
        {
            // The minimum is subtracted before dividing by the span, so the fraction runs from
            // 0 to 1 over the control's travel.
            double controlFraction = (controlPosition - _minControlPos)/(_maxControlPos - _minControlPos);
            double dBLevel = MeterTableScale.GetDb(controlFraction, _meterDisplayType, _meterScale);
            return dBLevel;
        }

        public double FunctionToControl(double functionValue)
        {
            double percent = MeterTableScale.GetMeterFill(functionValue, _meterDisplayType, _meterScale);
            // The fill fraction from the table is rescaled onto the control's travel, so a fill of
            // 0.5 over 0 to 200 gives 100.
            double fillPos = _minControlPos + percent*(_maxControlPos - _minControlPos);
            return fillPos;
        }

        // Only use us if the travel range matches the range of the meter scale.

        public bool UseMe(PrepareEventArgs prepareEventArgs)
        {
            var args = prepareEventArgs as RealPrepareEventArgs;

            if (args != null)
            {
                // Both ends must equal the scale limits exactly; any other prepare arguments, or
                // travel that differs at all, reject this law.
                if (args.TravelMin.Equals(MeterTableScale.MinScaleVal(_meterDisplayType, _meterScale)) &&
                    args.TravelMax.Equals(MeterTableScale.MaxScaleVal(_meterDisplayType, _meterScale)))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
