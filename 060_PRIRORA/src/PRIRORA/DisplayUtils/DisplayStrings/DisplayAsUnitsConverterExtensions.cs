/*
 * Converts values between their native function units and the units shown to the user. Delay
 * values are in samples, time values in milliseconds (or seconds) and frequency values in Hz (or
 * kHz). GetDisplayValue multiplies by a factor from DisplayAsExchangeFactor and GetFunctionValue
 * divides by the same factor, so the two are inverses. The exception is time shown as Hz or BPM,
 * which both methods route through a reciprocal and the frequency path. The factors depend on a
 * static sample rate, frame rate and speed of sound, and each setter for these raises
 * ConversionChanged.
 */
using System;
using System.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.TimecodeLib;

namespace PRIRORA.DisplayUtils.DisplayStrings;

public static class DisplayAsUnitsConverterExtensions
{
	public delegate bool DelaySamplesToDisplayFactorCallbackDelegate(DisplayUnits displayUnits,
		out double conversionFactor);

	// ReSharper disable once IdentifierTypo
	private static readonly SeverityTraceSource TraceSource =
		new(nameof(DisplayAsUnitsConverterExtensions));

	/// <summary>
	/// Defaults used until the setters run: 48 kHz sample rate, 25 fps, and a speed of sound in
	/// metres per second.
	/// </summary>
	private static SampleRate _sampleRate = SampleRate.Rate48000;
	private static CFrameRate _frameRate = new(eFrameRate.FPS25);

	private static double _speedOfSound = 343.21;

	/// <summary>
	/// Raised with a null sender after every setter call, even when the new value equals the old
	/// one.
	/// </summary>
	public static event EventHandler ConversionChanged;

	public static void SetSampleRate(SampleRate sampleRate)
	{
		_sampleRate = sampleRate;
		ConversionChanged?.Invoke(null, EventArgs.Empty);
	}

	public static void SetFrameRate(CFrameRate frameRate)
	{
		_frameRate = frameRate;
		ConversionChanged?.Invoke(null, EventArgs.Empty);
	}

	public static void SetSpeedOfSound(double speedOfSound)
	{
		_speedOfSound = speedOfSound;
		ConversionChanged?.Invoke(null, EventArgs.Empty);
	}

	public delegate void SubscribeToChangesDelegate(EventHandler changesEventHandler);

	public static bool GetDisplayValue(this DisplayAs displayAs, double functionValue,
		DisplayUnits displayUnits, out double displayValue)
	{
		bool success = true;
		displayValue = functionValue;

		// Unknown units always pass the value through unchanged and succeed.
		if (displayUnits != DisplayUnits.DisplayUnitsUnknown)
		{
			// A period shown as a rate: 500 ms gives 1e3 / 500 = 2 Hz, which shows as 2 Hz or 120
			// BPM. DisplayAsTimeSeconds 0.5 is first scaled to 500 ms. A zero time yields an
			// infinite frequency, because double division does not throw.
			if ((displayAs == DisplayAs.DisplayAsTime || displayAs == DisplayAs.DisplayAsTimeSeconds)
			    && (displayUnits == DisplayUnits.DisplayUnitsHz || displayUnits == DisplayUnits.DisplayUnitsBpm))
			{
				double freq = 1e3 / (displayAs == DisplayAs.DisplayAsTimeSeconds
					? functionValue * 1e3
					: functionValue);
				success = GetDisplayValue(DisplayAs.DisplayAsFreq, freq, displayUnits,
					out displayValue);
			}
			else
			{
				// On failure the factor is 1, so the value passes through unchanged while false is
				// returned.
				success = displayAs.DisplayAsExchangeFactor(displayUnits, out double factor);
				displayValue = functionValue * factor;
			}
		}

		return success;
	}

	public static bool GetFunctionValue(this DisplayAs displayAs, double displayValue,
		DisplayUnits displayUnits, out double functionValue)
	{
		bool success = true;
		functionValue = displayValue;

		if (displayUnits != DisplayUnits.DisplayUnitsUnknown)
		{
			if ((displayAs == DisplayAs.DisplayAsTime || displayAs == DisplayAs.DisplayAsTimeSeconds)
			    && (displayUnits == DisplayUnits.DisplayUnitsHz || displayUnits == DisplayUnits.DisplayUnitsBpm))
			{
				// Inverse of the period case: 120 BPM becomes 2 Hz, then 1e3 / 2 = 500 ms, or 0.5
				// for DisplayAsTimeSeconds.
				success = GetFunctionValue(DisplayAs.DisplayAsFreq, displayValue, displayUnits,
					out double freq);
				functionValue = 1e3 / freq;
				functionValue = displayAs == DisplayAs.DisplayAsTimeSeconds ? functionValue / 1e3 : functionValue;
			}
			else
			{
				success = displayAs.DisplayAsExchangeFactor(displayUnits, out double factor);
				functionValue = displayValue / factor;
			}
		}

		return success;
	}

	/// <summary>
	/// Gives the multiplier from the native function unit to displayUnits. Unknown units always
	/// give 1 and success.
	/// </summary>
	private static bool DisplayAsExchangeFactor(this DisplayAs displayAs, DisplayUnits displayUnits,
		out double conversionFactor)
	{
		if (displayUnits == DisplayUnits.DisplayUnitsUnknown)
		{
			conversionFactor = 1;
			return true;
		}

		switch (displayAs)
		{
			case DisplayAs.DisplayAsDelay:
				return DelaySamplesToDisplayFactor(displayUnits, out conversionFactor);
			case DisplayAs.DisplayAsTime:
			case DisplayAs.DisplayAsTimeSeconds:
				var success = TimeMsToDisplayFactor(displayUnits, out conversionFactor);
				if (displayAs == DisplayAs.DisplayAsTimeSeconds)
				{
					// Seconds are worth 1000 ms, so the millisecond factor is scaled up. For
					// example, seconds to minutes gives 1e-3 / 60 * 1000 = 1/60.
					conversionFactor *= 1000;
				}

				return success;
			case DisplayAs.DisplayAsFreq:
			case DisplayAs.DisplayAsFreqKHz:
				success = FrequencyToDisplayFactor(displayUnits, out conversionFactor);
				if (displayAs == DisplayAs.DisplayAsFreqKHz)
				{
					// A kHz value of 2 gets a factor of 1000 and shows as 2000 Hz, or 120000 BPM.
					conversionFactor *= 1000;
				}

				return success;
			case DisplayAs.DisplayAsLoudness:
				conversionFactor = 1;
				return true;
		}

		// Any DisplayAs without a case logs an error and fails with a factor of 1.
		TraceSource.TraceEvent(TraceEventType.Error, 0, "Don't know how to convert from {0}", displayAs);

		conversionFactor = 1;
		return false;
	}

	private static bool DelaySamplesToDisplayFactor(DisplayUnits displayUnits, out double conversionFactor)
	{
		bool success = true;
		// At 48 kHz one sample is 1/48000 s, so 48000 samples show as 1 s or 1000 ms.
		double samplesToSeconds = 1d / _sampleRate.Rate();
		if (displayUnits == DisplayUnits.DisplayUnitsSeconds)
		{
			conversionFactor = samplesToSeconds;
		}
		else if (displayUnits == DisplayUnits.DisplayUnitsMilliseconds)
		{
			conversionFactor = samplesToSeconds * 1e3;
		}
		else if (displayUnits == DisplayUnits.DisplayUnitsFrames)
		{
			double fps = _frameRate.AsDouble();
			// 48000 samples at 48 kHz and 25 fps gives 1 s * 25 = 25 frames.
			conversionFactor = samplesToSeconds * fps;
		}
		else
		{
			// Distance is how far sound travels during the delay: 48000 samples at 48 kHz gives
			// 343.21 m, or 34321 cm.
			double delaySamplesToMetersFactor = samplesToSeconds * _speedOfSound;
			if (displayUnits == DisplayUnits.DisplayUnitsMeters)
			{
				conversionFactor = delaySamplesToMetersFactor;
			}
			else if (displayUnits == DisplayUnits.DisplayUnitsCentimeters)
			{
				conversionFactor = delaySamplesToMetersFactor * 1e2;
			}
			else if (displayUnits == DisplayUnits.DisplayUnitsFeet)
			{
				const double metersToFeetConversionFactor = 3.280839895;
				double delaySamplesToFeetConversionFactor = delaySamplesToMetersFactor * metersToFeetConversionFactor;
				conversionFactor = delaySamplesToFeetConversionFactor;
			}
			else if (displayUnits == DisplayUnits.DisplayUnitsInches)
			{
				const double metersToFeetConversionFactor = 3.280839895;
				const int inchesPerFoot = 12;
				// Inches are feet times 12, so 1 m is about 39.37 in.
				double delaySamplesToInchesConversionFactor =
					delaySamplesToMetersFactor * metersToFeetConversionFactor * inchesPerFoot;
				conversionFactor = delaySamplesToInchesConversionFactor;
			}
			else
			{
				TraceSource.TraceEvent(TraceEventType.Error, 0,
					"DelaySamplesToDisplayFactor() doesn't know how to convert to units {0}", displayUnits);
				success = false;
				conversionFactor = 1;
			}
		}

		return success;
	}

	private static bool TimeMsToDisplayFactor(DisplayUnits displayUnits, out double conversionFactor)
	{
		bool success = true;
		if (displayUnits == DisplayUnits.DisplayUnitsSeconds)
		{
			conversionFactor = 1e-3;
		}
		else if (displayUnits == DisplayUnits.DisplayUnitsMinutes)
		{
			// A factor from milliseconds: 60000 ms * 1e-3 / 60 = 1 minute.
			conversionFactor = 1e-3 / 60;
		}
		else
		{
			TraceSource.TraceEvent(TraceEventType.Error, 0,
				"TimeMsToDisplayFactor() doesn't know how to convert to units {0}", displayUnits);
			success = false;
			conversionFactor = 1;
		}

		return success;
	}

	private static bool FrequencyToDisplayFactor(DisplayUnits displayUnits, out double conversionFactor)
	{
		bool success = true;
		if (displayUnits == DisplayUnits.DisplayUnitsHz)
		{
			conversionFactor = 1;
		}
		else if (displayUnits == DisplayUnits.DisplayUnitsBpm)
		{
			// One cycle per second is 60 per minute, so 2 Hz shows as 120 BPM.
			conversionFactor = 60;
		}
		else
		{
			TraceSource.TraceEvent(TraceEventType.Error, 0,
				"FrequencyToDisplayFactor() doesn't know how to convert to units {0}", displayUnits);
			success = false;
			conversionFactor = 1;
		}

		return success;
	}
}
