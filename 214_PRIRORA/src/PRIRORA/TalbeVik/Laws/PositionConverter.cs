/*
 * Converts between a physical control position and a function value in both directions. The
 * constructor fixes the control, travel and scaled ranges and the scale type, and carves small end
 * zones at the control ends that snap to the travel limits. It can also build a linear
 * accelerator. ControlToFunction mirrors the position when travel is inverted, snaps the end zones
 * to the travel limits and otherwise interpolates across the inner range into the scaled range.
 * FunctionToControl clamps the value, runs the inverse curve and then mirrors the result.
 */
using System;
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.TalbeVik;

namespace PRIRORA.TalbeVik.Laws
{
    public class PositionConverter : ILaw
    {
        /// <summary>
        /// Note that maxControlPosition comes before minControlPosition. controlEndZonePercentage
        /// is a percent of the control range, so the default 0.25 means a quarter of one percent.
        /// </summary>
        public PositionConverter(RealPrepareEventArgs prepareEventArgs
            , double maxControlPosition
            , double minControlPosition = 0.0
            , double controlEndZonePercentage = 0.25)
        {
            _minTravel = prepareEventArgs.TravelMin;
            _maxTravel = prepareEventArgs.TravelMax;
            _minScaled = prepareEventArgs.ScaledMin;
            _maxScaled = prepareEventArgs.ScaledMax;
            _mappingScale = prepareEventArgs.MappingScale;
            _invertTravel = prepareEventArgs.TravelInverted;
            _skew = prepareEventArgs.Skew;
            _minControl = minControlPosition;
            _maxControl = maxControlPosition;

            // Invariant: _minControl < _maxControl
            double absMappingRange = maxControlPosition - minControlPosition;
            // Control 0..1000 with 0.25 gives an end zone 2.5 wide. An end zone exists only on a
            // side where the scaled range stops short of the travel range: scaled min -60 with
            // travel min -100 moves _minControlFull to 2.5, while equal maxima leave
            // _maxControlFull at 1000.
            double endZoneFullThreshold = controlEndZonePercentage * absMappingRange / 100.0;
            if (_minScaled > _minTravel)
                _minControlFull = _minControl + endZoneFullThreshold;
            else
                _minControlFull = _minControl;
            if (_maxScaled < _maxTravel)
                _maxControlFull = _maxControl - endZoneFullThreshold;
            else
                _maxControlFull = _maxControl;

            //////////////////////////////////////////////////////////
            // identify special cases
            //////////////////////////////////////////////////////////
            if (!double.IsNaN(prepareEventArgs.AccelerateBelow) ||
                !double.IsNaN(prepareEventArgs.AccelerateAbove))
            {
                // we have at least one acceleration pivot point
                if (_mappingScale == ScaleType.Linear)
                {
                    // The accelerator spans the whole control range, not the inner end-zone
                    // limits. This runs before the logarithmic fallback below, so a log scale that
                    // is later switched to Linear gets no accelerator.
                    _postAccelerationConverter =
                        new LinearAccelerator(_minControl
                                                     , _maxControl
                                                     , _minScaled
                                                     , _maxScaled
                                                     , prepareEventArgs
                                                        .AccelerateBelow
                                                     , prepareEventArgs
                                                        .AccelerateAbove);
                }
                else
                {
                    ((TraceSource)trace).TraceEvent(TraceEventType.Error
                                                    , 0
                                                    , "Scale type {0} does not currently support acceleration"
                                                    , _mappingScale);
                }
            }

            //---------------------- check for and rectify degenerate cases ---------

            if (_mappingScale == ScaleType.Logarithmic || _mappingScale == ScaleType.SkewedLogarithmic)
            {
                // symmetric log scale is shifted by the skew
                double textStart = _mappingScale == ScaleType.SkewedLogarithmic ? _skew : _minScaled;
                // For SkewedLogarithmic the whole range is shifted by (skew - minScaled); for example min
                // -10, max 10, skew 1 gives 1..21, which stays above zero.
                double textEnd = _mappingScale == ScaleType.SkewedLogarithmic ? _maxScaled + (_skew - _minScaled) : _maxScaled;

                // Log needs arguments that don't cross 0
                if (textStart <= 0 && textEnd >= 0)
                {
                    ((TraceSource)trace).TraceEvent(TraceEventType.Error
                                                    , 0
                                                    , "Logarithmic scaling cannot be used with value range which includes 0.0");
                    // Only ranges that include zero are caught; a wholly negative range passes,
                    // since the ratio the log helpers use stays positive.
                    PriroraAssert.Fail("Scaled Range for logarithmic function mustn't include 0.0");

                    // fall back to linear scaling because the range doesn't work for log
                    _mappingScale = ScaleType.Linear;
                }
            }
        }

        private double InverseCheck(double controlPosition)
        {
            // check for inverse; note that we assume scaledMin to be at buttons up position
            if (_invertTravel)
            {
                // Mirrors the position within the control range: with 0..1000, 200 becomes 800.
                // Applying it twice returns the input, which is why FunctionToControl can reuse it
                // after the inverse curve.
                return _minControl + (_maxControl - controlPosition);
            }
            return controlPosition;
        }

        public double ControlToFunction(double controlPosition)
        {
            double usedPosition = InverseCheck(controlPosition);
            // The exact-end comparisons make the control ends return the travel limits even on a
            // side with no end zone, where _minControlFull equals _minControl. With control
            // 0..1000, travel -100..10, scaled -60..10 and 0.25 percent, position 1 lies inside
            // the 0..2.5 zone and returns -100.
            if (usedPosition < _minControlFull || usedPosition == _minControl)
                return _minTravel;
            if (usedPosition > _maxControlFull || usedPosition == _maxControl)
                return _maxTravel;
            // at this point we know the position falls in the linear interpolation range;
            // we check if we have an acceleration converter and use it to return a scaled control position over that entire range
            if (_mappingScale == ScaleType.Logarithmic)
            {
                return ValueInterpolation.LinToLogScale(usedPosition, _minControlFull, _maxControlFull, _minScaled, _maxScaled);
            }
            if (_mappingScale == ScaleType.SkewedLogarithmic)
            {
                // Shifts the scaled range so that it starts at _skew, interpolates geometrically
                // there and shifts back. Min -10, max 10 and skew 1 shift by 11 to 1..21, and the
                // midpoint gives sqrt(21) ≈ 4.58, minus 11 ≈ -6.42.
                double skew = _skew - _minScaled;
                return ValueInterpolation.LinToLogScale(usedPosition, _minControlFull, _maxControlFull
                                                        , _minScaled + skew, _maxScaled + skew) - skew;
            }
            if (_mappingScale == ScaleType.Skew)
            {
                // The exponent is 1/_skew here and _skew in FunctionToControl, so the two
                // directions undo each other. With skew 2, a point a quarter of the way along the
                // inner range maps to 0.25^0.5 = 0.5 of the scaled range, and 0.5^2 = 0.25 maps it
                // back.
                return ValueInterpolation.ExponentScale(usedPosition, _minControlFull, _maxControlFull
                                                        , _minScaled, _maxScaled, 1 / _skew);
            }
            if (_mappingScale == ScaleType.SymmetricSkew)
            {
                return ValueInterpolation.SymmetricExponentScale(usedPosition, _minControlFull, _maxControlFull
                                                                 , _minScaled, _maxScaled, 1 / _skew);
            }
            // With the figures above, position 501.25 gives t = (501.25-2.5)/997.5 = 0.5, and
            // -60+0.5*70 = -25.
            return (_postAccelerationConverter != null
                        ? _postAccelerationConverter.GetOutputValue(usedPosition)
                        : ValueInterpolation.LinearScale(usedPosition, _minControlFull, _maxControlFull
                                                         , _minScaled, _maxScaled));
        }

        public double FunctionToControl(double functionValue)
        {
            double controlPosition;

            // Out-of-range values clamp to the outer control ends before mirroring, so with
            // inverted travel a value below _minScaled lands at _maxControl. In-range values map
            // only onto _minControlFull.._maxControlFull, never into the end zones.
            if (functionValue < _minScaled)
                controlPosition = _minControl;
            else if (functionValue > _maxScaled)
                controlPosition = _maxControl;
            else if (_minScaled == _maxScaled)
                controlPosition = _minControl;
            else if (_mappingScale == ScaleType.Logarithmic)
            {
                controlPosition = ValueInterpolation.LogToLinScale(functionValue, _minScaled, _maxScaled, _minControlFull, _maxControlFull);
            }
            else if (_mappingScale == ScaleType.SkewedLogarithmic)
            {
                double skew = _skew - _minScaled;
                // Applies the same shift by _skew - _minScaled as ControlToFunction, to the value
                // and to both bounds, so the log works on the shifted range.
                controlPosition = ValueInterpolation.LogToLinScale(functionValue + skew, _minScaled + skew, _maxScaled + skew, _minControlFull, _maxControlFull);
            }
            else if (_mappingScale == ScaleType.Skew)
            {
                controlPosition = ValueInterpolation.ExponentScale(functionValue, _minScaled, _maxScaled, _minControlFull, _maxControlFull, _skew);
            }
            else if (_mappingScale == ScaleType.SymmetricSkew)
            {
                controlPosition = ValueInterpolation.SymmetricExponentScale(functionValue, _minScaled, _maxScaled, _minControlFull, _maxControlFull, _skew);
            }
            else
            {
                controlPosition = _postAccelerationConverter != null
                                      ? _postAccelerationConverter.GetInputValue(functionValue)
                                      : ValueInterpolation.LinearScale(functionValue, _minScaled, _maxScaled, _minControlFull, _maxControlFull);
            }
            controlPosition = InverseCheck(controlPosition);
            return controlPosition;
        }

        public bool UseMe(PrepareEventArgs prepareEventArgs)
        {
            // Accepts whatever the prepare data.
            return true;
        }

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("PositionConverter");
        private readonly double _minTravel;
        private readonly double _maxTravel;
        private readonly LinearAccelerator _postAccelerationConverter;
        private readonly double _minScaled;
        private readonly double _maxScaled;
        private readonly ScaleType _mappingScale;
        private readonly bool _invertTravel;
        private readonly double _skew;
        private readonly double _minControl;
        private readonly double _maxControl;
        private readonly double _minControlFull;
        private readonly double _maxControlFull;
    }
}
