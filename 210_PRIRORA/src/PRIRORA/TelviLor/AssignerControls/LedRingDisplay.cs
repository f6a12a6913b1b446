/*
 * Renders a value on a ring of LEDs. Prepare picks a bar display mode and a law when the output is
 * valid, stores the arguments and colours every LED. Value requests turn the value into a 0-to-1
 * fraction per LED, either from a bitfield or through the law and the chosen bar or dot layout.
 * UpdateLeds then scales each fraction by the product of all registered dimmers and maps it to a
 * supported brightness step. The last fractions are remembered so dimmer changes can redraw them.
 * mLock serialises prepare, display and dimmer updates, and the dimmer list has its own lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.DeviceManagement.AssignerControls;
using PRIRORA.DeviceManagement.IO.Leds;
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik.Laws;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Ranges;
using PRIRORA.Severity;

namespace PRIRORA.TelviLor.AssignerControls
{
    public class LedRingDisplay : IDisplayer
    {
        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource(nameof(LedRingDisplay), SourceLevels.Information);
        private readonly IReadOnlyList<ILed> mLeds;
        /// <summary>
        /// Guards the display mode, the law and the remembered LED fractions.
        /// </summary>
        private readonly object mLock = new object();
        private readonly List<ILedDimmer> mLedDimmers = new List<ILedDimmer>();
        /// <summary>
        /// Brightness steps chosen by splitting 0 to 1 into equal bands. The default {0, 100} means
        /// fractions below 0.5 are off and the rest are full.
        /// </summary>
        private readonly double[] mSupportedLedBrightnessPercentages;
        private ILaw mCurrentLaw;
        private BarValueDisplayMode mDisplayMode;
        /// <summary>
        /// Fractions last applied, redrawn when a dimmer changes; they start as the all-zero array.
        /// </summary>
        private IReadOnlyList<double> mPrevLedValues;
        private PrepareEventArgs mCurrentPrepareEventArgs;

        /// <summary>
        /// Sized to the ring and never written, so it stays all zero and serves as the all-off set
        /// when output becomes invalid.
        /// </summary>
        private readonly double[] mPreviousLedValues;
        

        public LedRingDisplay(IReadOnlyList<ILed> leds, double[] supportedLedBrightnessPercentages = null)
        {
            mLeds = leds;
            mSupportedLedBrightnessPercentages = supportedLedBrightnessPercentages ?? new double[] { 0, 100 };

            mPreviousLedValues = new double[leds.Count];
            mPrevLedValues = mPreviousLedValues;
        }

        public void RegisterLedDimmer(ILedDimmer ledDimmer)
        {
            // The dimmer list has its own lock because UpdateLeds reads it while holding mLock.
            lock (mLedDimmers)
            {
                mLedDimmers.Add(ledDimmer);
            }
            // Subscribed after the dimmer is added, so its first change already counts it in the
            // product.
            ledDimmer.BrightnessFractionChanged += LedDimmerOnBrightnessFractionChanged;
        }

        private void LedDimmerOnBrightnessFractionChanged(object sender, EventArgs e)
        {
            lock (mLock)
            {
                // Redraws the remembered fractions with the new dimmer product.
                UpdateLeds();
            }
        }

        void IDisplayer.RequestPrepare(PrepareEventArgs e)
        {
            lock (mLock)
            {
                // Invalid output resets the mode to the enum's default value and clears the law;
                // until the next valid prepare, real values in a law-based mode are logged as
                // errors.
                if (e.OutputValid != OutputValidity.OutputValid)
                {
                    mDisplayMode = default(BarValueDisplayMode);
                    mCurrentLaw = null;
                }
                else
                {
                    mDisplayMode = BarValueDisplayModeHelpers.GetBarValueDisplayMode(e, out _);
                    mCurrentLaw = LawBuilder.MakeMeALaw(e, 1.0, 0, 0.25);
                }
                mCurrentPrepareEventArgs = e;
                // Called inside the lock, so the colour and reset updates here cannot interleave
                // with a concurrent RequestDisplayValue.
                HandlePrepare(e);
            }
        }

        void IDisplayer.RequestDisplayValue(ValueEventArgs e, bool? useColour2, uint? maxPercentage)
        {
            // Starts all zero, so Off mode or any failed conversion still turns every LED off
            // through UpdateLeds.
            var values = new double[mLeds.Count];
            lock (mLock)
            {
                switch (mDisplayMode)
                {
                    case BarValueDisplayMode.Off:
                        break;
                    case BarValueDisplayMode.Bitfield:
                        if (e is DawLedRingValueEventArgs led)
                        {
                            var individualLedStates = led.GetIndividualLedStates();
                            // Counts must match exactly; a mismatch leaves all fractions at zero.
                            if (values.Length == individualLedStates.Count)
                            {
                                for (int i = 0; i < values.Length; i++)
                                {
                                    values[i] = individualLedStates[i] ? 1.0 : 0;
                                }
                            }
                            else
                            {
                                TraceSource.TraceEvent(
                                    TraceEventType.Error,
                                    $"Can't display {nameof(DawLedRingValueEventArgs)} with {individualLedStates.Count} LEDs on display with {values.Length} LEDs"
                                );
                            }
                        }
                        else
                        {
                            TraceSource.TraceEvent(
                                TraceEventType.Error,
                                $"Can't display {e.GetType()} on bitfield mode display"
                            );
                        }
                        break;
                    default:
                        double? normalisedControlPosition = null;
                        // Only real values go through the law; other types leave the position null
                        // and are logged below.
                        if (e is RealValueEventArgs realArgs)
                        {
                            if (mCurrentLaw == null)
                            {
                                TraceSource.TraceEvent(
                                    TraceEventType.Error,
                                    $"Can't display {nameof(RealValueEventArgs)} in display mode {mDisplayMode} without a Law"
                                );
                            }
                            else
                            {
                                // The law maps the function value to a control position, which the
                                // layouts expect in 0 to 1.
                                normalisedControlPosition = mCurrentLaw.FunctionToControl(realArgs.RealValue);
                            }
                        }

                        if (normalisedControlPosition.HasValue)
                        {
                            GetLedValuesFromControlPosition(normalisedControlPosition.Value, mDisplayMode, values);
                        }
                        else
                        {
                            TraceSource.TraceEvent(
                                TraceEventType.Error,
                                $"Failed to find a Control Position for {e} in display mode {mDisplayMode}"
                            );
                        }
                        break;
                }
                // Runs even after an error, so the ring shows the all-zero set.
                UpdateLeds(values);
            }
        }

        /// <summary>
        /// Fills ledValues in place. Centre modes light both middle LEDs; with an odd count both
        /// indices are the same LED.
        /// </summary>
        private void GetLedValuesFromControlPosition(double controlPosition, BarValueDisplayMode displayMode, double[] ledValues)
        {
            int numberOfLeds = ledValues.Length;

            switch (displayMode)
            {
                case BarValueDisplayMode.SingleDot:
                    // Slightly over 1/n, so a position of exactly 1.0 falls in the last band. With
                    // 4 LEDs each band is about 0.25000025 wide and 1.0 lights LED 3.
                    double oneOmNumberOfLeds = 1.000001 / numberOfLeds;
                    for (int i = 0; i < numberOfLeds; i++)
                    {
                        ledValues[i] = (controlPosition >= i * oneOmNumberOfLeds) && (controlPosition < (i + 1) * oneOmNumberOfLeds) ? 1 : 0;
                    }
                    break;
                case BarValueDisplayMode.BarFromCentre:
                    {
                        // Distance from the centre scaled to 0 to 1; for example, a position of
                        // 0.75 gives 0.5, on the right-hand side.
                        double absControlPosition = Math.Abs((controlPosition - 0.5) * 2);
                        bool greaterThanCentre = controlPosition > 0.5;

                        // Each side beyond the centre has (n-1)/2 LEDs. With 11 LEDs the centre is
                        // index 5, and the bar runs through 6..10 or 4..0. With 12 LEDs the centre
                        // is 5 and 6, and the bar runs through 7..11 or 4..0.
                        var moveCentreTo = GetPartialLedValues((numberOfLeds - 1) / 2, absControlPosition);
                        ledValues[(numberOfLeds - 1) / 2] = 1;
                        ledValues[numberOfLeds / 2] = 1;
                        for (int i = 0; i < moveCentreTo.Length; i++)
                        {
                            int index = greaterThanCentre ? (numberOfLeds / 2) + (i + 1) : (numberOfLeds - 1) / 2 - (i + 1);
                            ledValues[index] = moveCentreTo[i];
                        }

                        break;
                    }
                case BarValueDisplayMode.BarFromLeft:
                    {
                        // n-1 LEDs follow the always-lit first one. With 5 LEDs and a position of
                        // 0.6 the bands are 0.25 wide: partials {1, 1, 0.4, 0}, giving LEDs {1, 1,
                        // 1, 0.4, 0}.
                        var valuesFromLeft = GetPartialLedValues(numberOfLeds - 1, controlPosition);
                        ledValues[0] = 1;
                        for (int i = 0; i < valuesFromLeft.Length; i++)
                        {
                            ledValues[i + 1] = valuesFromLeft[i];
                        }
                        break;
                    }
                case BarValueDisplayMode.BarFromRight:
                    {
                        var valuesFromRight = GetPartialLedValues(numberOfLeds - 1, 1 - controlPosition);
                        ledValues[numberOfLeds - 1] = 1;
                        for (int i = 0; i < valuesFromRight.Length; i++)
                        {
                            // Reversed so the bar grows leftwards from the always-lit last LED.
                            ledValues[i] = valuesFromRight[(valuesFromRight.Length - 1) - i];
                        }
                        break;
                    }
                case BarValueDisplayMode.SpreadFromCentre:
                case BarValueDisplayMode.InvertibleSpreadFromCentre:
                    {
                        // Spread uses the position directly; the invertible spread uses the
                        // distance from the centre, so both ends of travel give a full spread.
                        double linearControlPosition = displayMode == BarValueDisplayMode.SpreadFromCentre ? controlPosition : Math.Abs((controlPosition - 0.5) * 2);

                        var partialLedValues = GetPartialLedValues((numberOfLeds - 1) / 2, linearControlPosition);
                        ledValues[(numberOfLeds - 1) / 2] = 1;
                        ledValues[numberOfLeds / 2] = 1;
                        for (int i = 0; i < partialLedValues.Length; i++)
                        {
                            var partialLedValue = partialLedValues[i];
                            ledValues[numberOfLeds / 2 + (i + 1)] = partialLedValue;
                            ledValues[(numberOfLeds - 1) / 2 - (i + 1)] = partialLedValue;
                        }

                        break;
                    }
                default:
                    TraceSource.TraceEvent(
                        TraceEventType.Error,
                        $"{nameof(GetLedValuesFromControlPosition)} doesn't support display mode {displayMode}"
                    );
                    break;
            }
        }

        /// <summary>
        /// Full bands become 1 and the next band gets the fractional remainder. A count of 0 gives
        /// an infinite band width and an empty array, so a one-LED ring shows only its centre.
        /// </summary>
        private static double[] GetPartialLedValues(int valueCount, double controlPosition)
        {
            double[] generatedValues = new double[valueCount];
            double valueRange = (1.0 / valueCount);
            int i = 0;
            for (; controlPosition >= (i + 1) * valueRange; i++)
            {
                generatedValues[i] = 1;
            }
            if (i < valueCount)
            {
                // Remainder within the current band; for example, 0.6 / 0.25 = 2.4 gives 0.4.
                generatedValues[i] = ((controlPosition / valueRange) % 1);
            }
            return generatedValues;
        }

        private void HandlePrepare(PrepareEventArgs e)
        {
            // Invalid output shows the all-zero set and remembers it, so dimmer changes keep the
            // ring dark.
            if (e.OutputValid != OutputValidity.OutputValid)
            {
                UpdateLeds(mPreviousLedValues);
            }
            foreach (var led in mLeds)
            {
                // The colour is applied on every prepare, whether or not the output is valid.
                led.MainColour = e.BaseColour;
            }
        }

        void UpdateLeds(IReadOnlyList<double> overrideValues = null)
        {
            if (overrideValues != null)
            {
                // A given set becomes the remembered one; null redraws the remembered set.
                mPrevLedValues = overrideValues;
            }
            else
            {
                overrideValues = mPrevLedValues;
            }
            double brightnessAdjustmentFactor = 1.0;
            lock (mLedDimmers)
            {
                foreach (var ledDimmer in mLedDimmers)
                {
                    // The product of all dimmer fractions; with no dimmers it stays at 1.0.
                    brightnessAdjustmentFactor *= ledDimmer.BrightnessFraction;
                }
            }

            // A count mismatch is logged and the LEDs keep their current state.
            if (overrideValues.Count == mLeds.Count)
            {
                for (int i = 0; i < mLeds.Count; i++)
                {
                    UpdateLed(mLeds[i], overrideValues[i], brightnessAdjustmentFactor);
                }

                // The string is only built when verbose tracing is on.
                if (TraceSource.Switch.ShouldTrace(TraceEventType.Verbose))
                {
                    TraceSource.TraceEvent(
                        TraceEventType.Verbose,
                        $"Setting LED values to:\n{overrideValues.AsString()}\n" +
                        $"BrightnessAdjustmentFactor = { brightnessAdjustmentFactor }"
                    );
                }
            }
            else
            {
                TraceSource.TraceEvent(
                    TraceEventType.Error,
                    $"{nameof(UpdateLeds)}: Invalid number of LED values specified: Got {overrideValues.Count}, expected {mLeds.Count}."
                );
            }
        }

        private void UpdateLed(ILed led, double ledValue, double brightnessAdjustmentFactor)
        {
            // Out-of-range fractions are logged and then clamped to 0 to 1.
            if (ledValue < 0 || ledValue > 1)
            {
                TraceSource.TraceEvent(
                    TraceEventType.Error,
                    $"{nameof(UpdateLed)} given invalid {nameof(ledValue)} {ledValue}" 
                );
                ledValue = RangeLimitHelper.RangeLimit(ledValue, 0.0, 1.0);
            }

            int numBrightnesses = mSupportedLedBrightnessPercentages.Length;
            // With steps {0, 50, 100}, a fraction of 0.4 gives (int)1.2 = 1, or 50%. A fraction of
            // 1.0 gives 3, clamped to 2, or 100%.
            int maxPercentageIndex = Math.Min((int)(ledValue * numBrightnesses), numBrightnesses - 1);

            var brightnessPercentage = mSupportedLedBrightnessPercentages[maxPercentageIndex] * brightnessAdjustmentFactor;
            led.MainBrightnessPercentage = (float)brightnessPercentage;
            // Status follows the scaled percentage, so a dimmer product of 0 switches the LED off.
            led.LedStatus = brightnessPercentage > 0 ? LedStatus.On : LedStatus.Off;
        }
    }
}
