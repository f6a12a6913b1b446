using System;
using System.Diagnostics;

using PRIRORA.NetworkTypes;

using PRIRORA.Severity;

namespace PRIRORA.DisplayUtils.Laws {
	/// <summary>
	/// This class is used to convert from a value to a position and vice versa. Values are in the range (minValue, maxValue),
	/// positions are in the range (minControlPosition, maxControlPosition). Optionally, accelerateBelow and accelerateAbove
	/// can be specified, which changes the movement of the control at those points on a linear scale.
	/// </summary>
	public class PositionConverter : ILaw
	{
		/// <summary>
		/// Trace source
		/// </summary>
		static readonly SeverityTraceSource traceSource = new SeverityTraceSource("PositionConverter");

		readonly FaderValueMapper accelerationMapping;
		readonly double travelMin;
		readonly double travelMax;
		readonly double scaledMin;
		readonly double scaledMax;
		readonly ScaleType mappingScale;
		readonly bool travelInverted;
		readonly double minPosition, maxPosition;
		readonly double lowerActivePosition, upperActivePosition;

		/// <summary>
		/// Creates a converter from the prepare event args and the control's position range.
		/// </summary>
		/// <param name="prepareEventArgs"></param>
		/// <param name="maxControlPosition"></param>
		/// <param name="minControlPosition"></param>
		/// <param name="controlEndZonePercentage"></param>
		public PositionConverter(RealPrepareEventArgs prepareEventArgs, double maxControlPosition,
			double minControlPosition = 0, double controlEndZonePercentage = 0.25)
		{
			travelMin = prepareEventArgs.TravelMin;
			travelMax = prepareEventArgs.TravelMax;
			scaledMin = prepareEventArgs.ScaledMin;
			scaledMax = prepareEventArgs.ScaledMax;
			mappingScale = prepareEventArgs.MappingScale;
			travelInverted = prepareEventArgs.TravelInverted;
			minPosition = minControlPosition;
			maxPosition = maxControlPosition;

			// The percentage is divided by 100, so the default 0.25 on a 0..1000 travel gives an
			// end zone of 2.5 units.
			var controlEndZone = controlEndZonePercentage * (maxControlPosition - minControlPosition) / 100;

			// An end zone is reserved only when the scaled range stops short of the travel range,
			// so the zone can snap to the travel extreme.
			if(scaledMin > travelMin) { lowerActivePosition = minPosition + controlEndZone; }
			else { lowerActivePosition = minPosition; }

			if(scaledMax < travelMax) { upperActivePosition = maxPosition - controlEndZone; }
			else { upperActivePosition = maxPosition; }

			// Acceleration applies when either bound is set, but only to linear scales; other
			// scales log an error and fall back to plain mapping.
			if(!(double.IsNaN(prepareEventArgs.AccelerateBelow) && double.IsNaN(prepareEventArgs.AccelerateAbove)))
			{
				if(mappingScale == ScaleType.Linear)
				{
					accelerationMapping = new FaderValueMapper(minPosition, maxPosition, scaledMin, scaledMax, prepareEventArgs.AccelerateBelow,
						prepareEventArgs.AccelerateAbove);
				}
				else
				{
					traceSource.TraceEvent(TraceEventType.Error, 0, "Scale type {0} does not currently support acceleration", mappingScale);
				}
			}

			// Log mapping divides by scaledMin and takes the ratio scaledMax/scaledMin, so a range
			// touching or crossing zero cannot be mapped.
			if(mappingScale == ScaleType.Logarithmic && scaledMin <= 0.0 && scaledMax >= 0.0)
			{
				traceSource.TraceEvent(TraceEventType.Error, 0, "Logarithmic scaling cannot be used with value range which includes 0.0");
				traceSource.TraceEvent(TraceEventType.Error, 0, "StackTrace:\n{0}", Environment.StackTrace);
				throw new ArgumentOutOfRangeException("prepareEventArgs", prepareEventArgs,
					"Scaled Range for logarithmic function mustn't include 0.0");
			}
		}

		/// <summary>
		/// This method performs a linear conversion, returning the position in the range (minTravel, maxTravel)
		/// given a position in the range (minFunc, maxFunc)
		/// </summary>
		/// <param name="x">x to be converted</param>
		/// <param name="minFunc">Minimum function</param>
		/// <param name="maxFunc">Maximum function</param>
		/// <param name="minTravel">Minimum travel</param>
		/// <param name="maxTravel">Maximum travel</param>
		/// <returns></returns>
		static double LinearConversion(double x, double minFunc, double maxFunc, double minTravel, double maxTravel)
		{
			// Equal minFunc and maxFunc divide by zero, which is why FunctionToControl handles
			// scaledMin == scaledMax first.
			var percent = (x - minFunc) / (maxFunc - minFunc);
			return minTravel + (percent * (maxTravel - minTravel));
		}

		/// <summary>
		/// This method performs logarithmic conversion, returning the position in the range (minTravel, maxTravel)
		/// given a position in the range (minFunc, maxFunc)
		/// </summary>
		/// <param name="x">x to be converted</param>
		/// <param name="minFunc">Minimum function</param>
		/// <param name="maxFunc">Maximum function</param>
		/// <param name="minTravel">Minimum travel</param>
		/// <param name="maxTravel">Maximum travel</param>
		/// <returns></returns>
		static double LogConversion(double x, double minFunc, double maxFunc, double minTravel, double maxTravel)
		{
			var percent = (x - minFunc) / (maxFunc - minFunc);
			// Geometric interpolation: with travel 20..20000 and percent 0.5 this gives 20 *
			// 1000^0.5, about 632.
			return minTravel * Math.Pow(maxTravel / minTravel, percent);
		}

		/// <summary>
		/// This method performs a logarithmic conversion, returning the position in the range (minFunc, maxFunc)
		/// given a position in the range (minTravel, maxTravel)
		/// </summary>
		/// <param name="x">x to be converted</param>
		/// <param name="minFunc">Minimum function</param>
		/// <param name="maxFunc">Maximum function</param>
		/// <param name="minTravel">Minimum travel</param>
		/// <param name="maxTravel">Maximum travel</param>
		/// <returns></returns>
		static double LogReverseConversion(double x, double minFunc, double maxFunc, double minTravel, double maxTravel)
		{
			// a = minTravel, b = maxTravel, c = minFunc, d = maxFunc
			var percent = Math.Log(x / minFunc, maxFunc / minFunc);
			// Inverse of LogConversion: the log of x/minFunc in base maxFunc/minFunc gives the
			// fraction, which is then spread linearly over the travel.
			return minTravel + (percent * (maxTravel - minTravel));
		}

		/// <summary>
		/// Positions from bottom of travel, where that's required (ie inverted control)
		/// </summary>
		/// <param name="position"></param>
		/// <returns></returns>
		double ApplyInversion(double position)
		{
			// Mirrors the position inside min..max, so with a range of 0..100 a position of 30
			// becomes 70. Applying it twice gives back the original position.
			return travelInverted ? minPosition + (maxPosition - position) : position;
		}

		/// <summary>
		/// Positions inside an end zone, or exactly at an extreme, snap to travelMin or travelMax
		/// rather than the scaled bounds.
		/// </summary>
		public double ControlToFunction(double controlPosition)
		{
			var position = ApplyInversion(controlPosition);
			double result;
			if(position < lowerActivePosition || position == minPosition)
			{
				result = travelMin;
			}
			else if(position > upperActivePosition || position == maxPosition)
			{
				result = travelMax;
			}
			else if(mappingScale == ScaleType.Logarithmic)
			{
				result = LogConversion(position, lowerActivePosition, upperActivePosition, scaledMin, scaledMax);
			}
			else if(accelerationMapping != null)
			{
				result = accelerationMapping.MapInputToOutput(position);
			}
			else
			{
				result = LinearConversion(position, lowerActivePosition, upperActivePosition, scaledMin, scaledMax);
			}

			return result;
		}

		/// <summary>
		/// Convert functionValue to control position
		/// </summary>
		/// <param name="functionValue"></param>
		/// <returns></returns>
		public double FunctionToControl(double functionValue)
		{
			double position;
			// Out-of-range values pin to the physical ends, not to the active-zone limits.
			if(functionValue < scaledMin) { position = minPosition; }
			else if(functionValue > scaledMax) { position = maxPosition; }
			else if(scaledMin == scaledMax) { position = minPosition; }
			else if(mappingScale == ScaleType.Logarithmic)
			{
				position = LogReverseConversion(functionValue, scaledMin, scaledMax, lowerActivePosition, upperActivePosition);
			}
			else if(accelerationMapping != null)
			{
				position = accelerationMapping.MapOutputToInput(functionValue);
			}
			else
			{
				position = LinearConversion(functionValue, scaledMin, scaledMax, lowerActivePosition, upperActivePosition);
			}

			// Inversion is applied last, after the unmirrored position is computed, which keeps it
			// symmetric with ControlToFunction.
			return ApplyInversion(position);
		}

		/// <summary>
		/// Returns whether this law accepts the PrepareEventArgs passed in
		/// </summary>
		/// <param name="prepareEventArgs"></param>
		/// <returns></returns>
		public bool UseMe(PrepareEventArgs prepareEventArgs)
		{
			// by definition this should ALWAYS work!!
			return true;
		}
	}
}
