using System;
using System.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.SettingsViewer;

namespace PRIRORA.DisplayUtils
{
    /// <summary>
    /// Extensions for processing DisplayAs&lt;-->DisplayUnits
    /// </summary>
    public static class DisplayAsUnitsConverterExtensions
    {
        /// <summary>
        /// The track source
        /// </summary>
        static readonly SeverityTraceSource TrackSource = new SeverityTraceSource(nameof(DisplayAsUnitsConverterExtensions));

        /// <summary>
        /// Registers for the change conversion changed callback With the SystemSettingsViewer's displayUnitsConverter
        /// </summary>
        /// <param name="OnConversionChanged">The on conversion changed callBack property</param>
        public static void RegisterConversionChangedCallback(EventHandler OnConversionChanged)
        {
            // Every setting that feeds a conversion factor (sample rate, speed of sound, frame
            // rate) raises the same callback, so displayed values can be recomputed.
            SystemSettingsViewer.TheSettingsViewer.SpeedOfSound.ValueChanged += OnConversionChanged;
            SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.ValueChanged += OnConversionChanged;
            SystemSettingsViewer.TheSettingsViewer.CurrentVideoFrameRate.ValueChanged += OnConversionChanged;
        }



        /// <summary>
        /// Converts <see cref="DisplayAs"/> units from into <see cref="DisplayUnits"/> value By
        /// default, or if the displayAs/displayUnits combination is not known, the functionValue is simply used.
        /// </summary>
        /// <param name="displayAs">The display system as Distance/time/freq. type</param>
        /// <param name="functionValue">actual function value to convert</param>
        /// <param name="displayUnits">destination display unit</param>
        /// <param name="displayValue">double converted to displayUnit</param>
        /// <returns>true if we converted, or false if we just used the function value</returns>
        public static bool GetDisplayValue(this DisplayAs displayAs, double functionValue, DisplayUnits displayUnits, out double displayValue)
        {
            var retVal = true;

            // start with the assumption that the functionValue needs no conversion
            displayValue = functionValue;

            // TimeInSamples needs no conversion here; the value passes through unchanged and the
            // method reports success.
            if (displayUnits != DisplayUnits.TimeInSamples)
            {
                double ratioTimeToFrequency;

                // special conversion case.
                if ((displayAs == DisplayAs.TimeInMilliseconds) && ((displayUnits == DisplayUnits.FrequencyInHz) || (displayUnits == DisplayUnits.FrequencyInBPM)))
                {
                    // get the time in ms as a frequency in Hz
                    ratioTimeToFrequency = 1000 / functionValue;
                    // Milliseconds become a frequency first, then reuse the Hz path; e.g. 500 ms
                    // gives 2 Hz, which is 120 BPM. A value of 0 gives infinity.
                    retVal = GetDisplayValue(DisplayAs.FrequencyInHz, ratioTimeToFrequency, displayUnits, out displayValue);
                }
                else
                {
                    // get the pattern factor converter for this pattern and units
                    retVal = TryGetDisplayValueFactorforSpecifiedUnit(displayAs, displayUnits, out var displayValueFactorForDisplayUnit);
                    // On an unknown combination the factor is 1, so the value is unchanged and
                    // false is returned.
                    displayValue = functionValue * displayValueFactorForDisplayUnit;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Converts <see cref="DisplayUnits"/> units from into DisplayAs value By
        /// default, or if the displayAs/displayUnits combination is not known, the displayValue is simply used.
        /// </summary>
        /// <param name="displayAs">The display system as.</param>
        /// <param name="displayValue">The display value.</param>
        /// <param name="displayUnits">The display units.</param>
        /// <param name="functionValue">The function value.</param>
        /// <returns></returns>
        public static bool GetFunctionValue(this DisplayAs displayAs, double displayValue, DisplayUnits displayUnits, out double functionValue)
        {
            var retVal = true;

            // start with the assumption that the displayValue needs no conversion
            functionValue = displayValue;

            if (displayUnits != DisplayUnits.TimeInSamples)
            {
                double ratioFrequencyToTime;

                // special conversion case.
                if ((displayAs == DisplayAs.TimeInMilliseconds) && ((displayUnits == DisplayUnits.FrequencyInHz) || (displayUnits == DisplayUnits.FrequencyInBPM)))
                {
                    // get the frequency in Hz, then invert it to ms
                    retVal = GetFunctionValue(DisplayAs.FrequencyInHz, displayValue, displayUnits, out ratioFrequencyToTime);
                    // Inverse of the display path: 120 BPM gives 2 Hz, then 1000 / 2 = 500 ms.
                    functionValue = 1000/ratioFrequencyToTime;
                }
                else
                {
                    // get the pattern factor converter for this pattern and units
                    retVal = TryGetDisplayValueFactorforSpecifiedUnit(displayAs, displayUnits, out var displayValueFactorForDisplayUnit);

                    // convert from the display unit back to the function value.
                    functionValue = displayValue / displayValueFactorForDisplayUnit;
                }
            }

            return retVal;
        }


        #region Callback Registration/Conversion Sources

        /// <summary>
        /// Gets the conversion ratio From the given DisplayAs To the given DisplayUnits,
        /// </summary>
        /// <param name="displayAs">The display system as</param>
        /// <param name="displayUnits">The display units.</param>
        /// <param name="outputFactorForUnits">The output factor for units.</param>
        /// <returns></returns>
        private static bool TryGetDisplayValueFactorforSpecifiedUnit(this DisplayAs displayAs, DisplayUnits displayUnits, out double outputFactorForUnits)
        {
            var retVal = true;

            // Samples as display units is always a factor of 1, whatever the source type.
            if (displayUnits == DisplayUnits.TimeInSamples)
            {
                outputFactorForUnits = 1.0;
            }
            else
            {
                switch (displayAs)
                {
                    case DisplayAs.TimeInSamples:
                        retVal = DelaySamplesToDisplayFactor(displayUnits, out outputFactorForUnits);

                        break;
                    case DisplayAs.TimeInMilliseconds:
                        retVal = TimeMsToDisplayFactor(displayUnits, out outputFactorForUnits);

                        break;
                    case DisplayAs.FrequencyInHz:
                        retVal = FrequencyToDisplayFactor(displayUnits, out outputFactorForUnits);

                        break;
                    case DisplayAs.Percent:
                        outputFactorForUnits = 1.0;

                        break;
                    default:
                        TrackSource.TraceEvent(
                            TraceEventType.Error,
                            0,
                            "Don't know how to convert from {0}",
                            displayAs);

                        // Since we don't know how to convert to units, just return a factor of 1 -- which is a no-op.
                        outputFactorForUnits = 1.0;
                        retVal = false;
                        break;
                }
            }

            return retVal;
        }

        private static bool DelaySamplesToDisplayFactor(DisplayUnits displayUnits, out double outputFactorForUnits)
        {
            var retVal = true;

            // Despite the name DelaySamplesToDisplayFactor( ... ), this function returns a multiplicative factor that converts
            //   TIME (in samples!) to the given DisplayUnits
            double samplePeriod = SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetPeriod();
            if (displayUnits == DisplayUnits.TimeInSeconds)
            {
                outputFactorForUnits = samplePeriod;
            }
            else if (displayUnits == DisplayUnits.TimeInMilliseconds)
            {
                outputFactorForUnits = 1000.0 * samplePeriod; // ms
            }
            else if (displayUnits == DisplayUnits.TimeInFrames)
            {
                var videoFrameRateAsDouble = SystemSettingsViewer.TheSettingsViewer.CurrentVideoFrameRate.GetFrameRate().AsDouble();
                // Samples to video frames: seconds times frames per second; e.g. 48000 samples at
                // 48 kHz and 30 fps gives 30 frames.
                outputFactorForUnits = samplePeriod * videoFrameRateAsDouble;
            }
            else
            {
                double speedOfSoundInOurUnits = SystemSettingsViewer.TheSettingsViewer.SpeedOfSound.GetRealValue();
                // Distance sound travels in one sample, assuming the setting is in metres per
                // second.
                var meters = samplePeriod * speedOfSoundInOurUnits;
                if (displayUnits == DisplayUnits.DistanceInMeters)
                {
                    outputFactorForUnits = meters;
                }
                else if (displayUnits == DisplayUnits.DistanceInCentimeters)
                {
                    outputFactorForUnits = meters * 100.0;
                }
                else
                {
                    // Metres to feet; inches then follow as feet times 12.
                    var feet = meters * 3.280839895; // from meters
                    if (displayUnits == DisplayUnits.DistanceInFeet)
                    {
                        outputFactorForUnits = feet;
                    }
                    else if (displayUnits == DisplayUnits.DistanceInInches)
                    {
                        outputFactorForUnits = feet * 12.0;
                    }
                    else
                    {
                        TrackSource.TraceEvent(
                            TraceEventType.Error,
                            0,
                            "DelaySamplesToDisplayFactor() doesn't know how to convert to units {0}",
                            displayUnits);

                        retVal = false;
                        // Default to TimeInSamples
                        outputFactorForUnits = 1.0;
                    }
                }
            }

            return retVal;
        }

        private static bool TimeMsToDisplayFactor(DisplayUnits displayUnits, out double outputFactorForUnits)
        {
            var retVal = true;

            if (displayUnits == DisplayUnits.TimeInSeconds)
            {
                outputFactorForUnits =  1e-3; // convert milliseconds to seconds
            }
            else if (displayUnits == DisplayUnits.TimeInMinutes)
            {
                // Milliseconds to minutes: 60000 ms gives 1.
                outputFactorForUnits =  1e-3 / 60.0;
            }
            else
            {
                TrackSource.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "TimeMsToDisplayFactor() doesn't know how to convert to units {0}",
                    displayUnits);

                // Default to TimeInSamples
                outputFactorForUnits = 1.0;
                retVal = false;
            }

            return retVal;
        }

        private static bool FrequencyToDisplayFactor(DisplayUnits displayUnits, out double outputFactorForUnits)
        {
            var retVal = true;

            if ( displayUnits == DisplayUnits.FrequencyInHz )
            {
                outputFactorForUnits = 1.0 ;
            }
            else if (displayUnits == DisplayUnits.FrequencyInBPM)
            {
                    // Hz to beats per minute: 2 Hz gives 120 BPM.
                    outputFactorForUnits =  60.0;
            }
            else
            {
                TrackSource.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "FrequencyToDisplayFactor() doesn't know how to convert to units {0}",
                    displayUnits);

                retVal = false;
                // Default to TimeInSamples
                outputFactorForUnits = 1.0;
            }

            return retVal;
        }
        #endregion
    }
}
