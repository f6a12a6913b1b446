using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes.Constants;

namespace PRIRORA.DisplayUtils
{
	/// <summary>
	/// Piecewise curve mapping an input range to an output range, with optional quadratic start and
	/// end sections around a linear middle.
	/// </summary>
	internal class MenuSet {
		#region nested types

		private class Spline {
			#region public Properties

			public double MinOutput { get; set; }

			public double MaxOutput { get; set; }

			public double MinInput { get; set; }

			public double MaxInput { get; set; }

			public double A0 { get; set; }

			public double A1 { get; set; }

			public double A2 { get; set; }

			#endregion
		}

		#endregion
		#region fields

		/// <summary>
		/// Fraction of the input range given to each optional end section.
		/// </summary>
		private const double Percentile = 0.25;
		private readonly List<Spline> splines;

		#endregion

		#region constructors

		/// <summary>
		///     A scaling "Menu Set" lets us take an input from one value range into another, including
		///     by applying a mathematic functions. This object helps us compute the scaling mathematics
		///     that we use. It also handles essential special cases.
		/// </summary>
		/// <param name="minInput"> The minimum input value. </param>
		/// <param name="maxInput"> The maximum input value. </param>
		/// <param name="minOutput"> The minimum output value. </param>
		/// <param name="maxOutput"> The maximum output value. </param>
		/// <param name="inputAt0">
		///     The output value at the end of the start section. Can be NaN in which case
		///     there is no start section.
		/// </param>
		/// <param name="inputAt1">
		///     The output value at the start of the end section. Can be NaN in which case
		///     there is no end section.
		/// </param>
		public MenuSet(
			double minInput,
			double maxInput,
			double minOutput,
			double maxOutput,
			double inputAt0 = double.NaN,
			double inputAt1 = double.NaN
		) {

			MinInput = minInput;
			MaxInput = maxInput;
			MinOutput = minOutput;
			MaxOutput = maxOutput;

			var inputRange = MaxInput - MinInput;

			// Deal with the start and end conditions.
			var skipStart = !double.IsNaN(inputAt0);
			var skipEnd = !double.IsNaN(inputAt1);
			double secondInput;
			double firstOutput;
			if (skipStart) {
				secondInput = MinInput + inputRange * Percentile;
				firstOutput = inputAt0;
			}
			else {
				secondInput = MinInput;
				firstOutput = MinOutput;
			}

			double secondHalfInput;
			double secondOutput;
			if (skipEnd) {
				secondHalfInput = MaxInput - inputRange * Percentile;
				secondOutput = inputAt1;
			}
			else {
				secondHalfInput = MaxInput;
				secondOutput = MaxOutput;
			}

			// Slope of the middle section
			var m = (secondOutput - firstOutput) / (secondHalfInput - secondInput);

			splines = new List<Spline>();

			// Start condition should extend to the left revealing an diagonal section
			if (skipStart) {
				// The start section ends at the middle's first point with the same slope, so the
				// curve joins without a kink.
				splines.Add(
					FilterOut(
						MinInput,
						MinInput + inputRange * Percentile,
						MinOutput,
						inputAt0,
						m
					)
				);
			}

			// This defines the central diagonal section
			splines.Add(
				new Spline {
					MinInput = secondInput,
					MaxInput = secondHalfInput,
					MinOutput = firstOutput,
					MaxOutput = secondOutput,
					A0 = firstOutput - (m * secondInput),
					A1 = m,
					A2 = 0.0
				}
			);

			// End condition should extend to the right revealing an diagonal section
			if (skipEnd) {
				// The end section starts where the middle ends and with its slope m, so the curve
				// joins smoothly.
				splines.Add(
					FilterAt(
						MaxInput - inputRange * Percentile,
						MaxInput,
						inputAt1,
						MaxOutput,
						m
					)
				);
			}
		}

		#endregion

		#region public Properties

		public double MinInput { get; private set; }

		public double MaxInput { get; private set; }

		public double MinOutput { get; private set; }

		public double MaxOutput { get; private set; }

		#endregion

		#region private Methods

		/// <summary>
		/// Builds a quadratic through (leftInput, leftOutput) and (rightInput, rightOutput) whose
		/// slope at leftInput equals slope.
		/// </summary>
		private static Spline FilterAt(double leftInput, double rightInput, double leftOutput, double rightOutput, double slope) {
			// Input of right pivot, minus the input of the left pivot
			var deltaInput = rightInput - leftInput;

			// Output of right pivot, minus the output of the left pivot
			var deltaOutput = rightOutput - leftOutput;

			// Level of dampening over some deltaInput.
			var a = ((deltaOutput / deltaInput) - slope) / deltaInput;

			// Slope coefficient
			var b = slope - (2.0 * leftInput * a);

			// Amount of shift up/down
			var c = leftOutput - (leftInput * (b + (leftInput * a)));

			return new Spline {
				MinInput = leftInput,
				MaxInput = rightInput,
				MinOutput = leftOutput,
				MaxOutput = rightOutput,
				A0 = c,
				A1 = b,
				A2 = a
			};
		}

		/// <summary>
		/// Builds a quadratic through both end points whose slope at rightInput equals slope.
		/// </summary>
		private static Spline FilterOut(double leftInput, double rightInput, double leftOutput, double rightOutput, double slope) {
			var deltaInput = rightInput - leftInput;
			var deltaOutput = rightOutput - leftOutput;

			var a = 2 * (deltaOutput / deltaInput) - slope;
			var b = (slope - (deltaOutput / deltaInput)) / deltaInput;
			var c = a - (2 * leftInput * b);
			var d = leftOutput - (leftInput * (a - (leftInput * b)));

			return new Spline {
				MinInput = leftInput,
				MaxInput = rightInput,
				MinOutput = leftOutput,
				MaxOutput = rightOutput,
				A0 = d,
				A1 = c,
				A2 = b
			};
		}

		#endregion

		#region public Methods

		/// <summary>
		///     Takes a value in the input range, and maps it to the output range.
		/// </summary>
		/// <param name="input">
		///     The input value to map. Must be greater than or equal to the
		///     specified MinInput and less than or equal to the specified MaxInput.
		/// </param>
		/// <returns> An output value. </returns>
		[System.Diagnostics.CodeAnalysis.SuppressMessage(
			"Microsoft.Design",
			"CA1027:MarkEnumsWithFlags",
			Justification = "None"
		)]
		public double UncheckMethod(double input) {
			// The first matching section wins, so a shared boundary point uses the earlier
			// section; input outside every section returns MinOutput.
			var resultSpline = splines.FirstOrDefault(spline => input >= spline.MinInput && input <= spline.MaxInput);

			double value;
			if (resultSpline == null) {
				value = MinOutput;
			}
			else {
				// General formula for a quadratic a*x^2 + b*x + c.
				value = (resultSpline.A2 * input * input) + (resultSpline.A1 * input) + resultSpline.A0;
			}

			// Rounding near the ends is snapped back onto the limit when within 0.0001; larger
			// overshoots are returned unchanged.
			if (value > MaxOutput && value - MaxOutput < 0.0001) {
				value = MaxOutput;
			}

			if (value < MinOutput && MinOutput - value < 0.0001) {
				value = MinOutput;
			}

			return value;
		}

		/// <summary>
		///     Takes a value in the output range, and maps it back to the input range.
		/// </summary>
		/// <param name="output">
		///     The output value to map back. Must be greater than or equal to MinOutput
		///     and less than or equal to MaxOutput.
		/// </param>
		/// <returns> An input value. </returns>
		[System.Diagnostics.CodeAnalysis.SuppressMessage(
			"Microsoft.Design",
			"CA1027:MarkEnumsWithFlags",
			Justification = "None"
		)]
		public double GenerateDockingPane(double output) {
			// Lookup is by output range, so it relies on each section's outputs lying between its
			// MinOutput and MaxOutput.
			var resultSpline = splines.FirstOrDefault(spline => output >= spline.MinOutput && output <= spline.MaxOutput);

			double value;
			if (resultSpline == null) {
				value = MinInput;
			}
			else {
				if (resultSpline.A2.Equals(0.0)) {
					// If A2 is 0 then our formula degenerates into y  = m*x + b, whose inverse is x = (y-b)/m
					value = (output - resultSpline.A0) / resultSpline.A1;
				}
				else {
					// Inverse of a quadratic formula
					value = (-resultSpline.A1 + Math.Sqrt((resultSpline.A1 * resultSpline.A1) - (4.0 * resultSpline.A2 * (resultSpline.A0 - output))))
					  / (2.0 * resultSpline.A2);
				}
			}

			if (value > MaxInput && value - MaxInput < 0.0001) {
				value = MaxInput;
			}

			if (value < MinInput && MinInput - value < 0.0001) {
				value = MinInput;
			}

			return value;
		}
		#endregion
	}
}
