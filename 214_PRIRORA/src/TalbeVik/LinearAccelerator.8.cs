using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;


namespace PRIRORA.TalbeVik {
	///<summary>This class maps input values to output values and vice versa with a linear function that may have a curved start and end section.</summary>
	internal class LinearAccelerator {
		///<summary>The fraction of the input range covered by each curved section.</summary>
		private const double TransitionFraction = 0.25;
		private double minInput;

		///<summary>Gets the minimum input value of the mapping.</summary>
		public double MinInput {
			get { return minInput; }
			private set { minInput = value; }
		}

		private double maxInput;

		///<summary>Gets the maximum input value of the mapping.</summary>
		public double MaxInput {
			get { return maxInput; }
			private set { maxInput = value; }
		}

		private double minOutput;

		///<summary>Gets the minimum output value of the mapping.</summary>
		public double MinOutput {
			get { return minOutput; }
			private set { minOutput = value; }
		}

		private double maxOutput;

		///<summary>Gets the maximum output value of the mapping.</summary>
		public double MaxOutput {
			get { return maxOutput; }
			private set { maxOutput = value; }
		}

		private readonly List<MappingRegion> regions;

		///<summary>Creates the mapping over the given input and output ranges. When startOutput or endOutput is given, the first or last quarter
		///of the input range is a curved section that ends or starts at that output value.</summary>
		public LinearAccelerator (double minInput, double maxInput, double minOutput, double maxOutput, double startOutput = double.NaN, double endOutput = double.NaN) {
			MinInput = minInput;
			MaxInput = maxInput;
			MinOutput = minOutput;
			MaxOutput = maxOutput;

			double inputRange = MaxInput - MinInput;
			bool hasStartCurve = !double.IsNaN(startOutput);
			// Both curve offsets use inputRange * TransitionFraction, so with both curves the
			// linear part covers the middle half of the input, e.g. inputs 0..100 give 25..75.
			double linearEndOutput = endOutput;
			bool hasEndCurve = !double.IsNaN(linearEndOutput);
			double linearStartInput, linearEndInput, linearStartOutput;
			if (hasStartCurve) {
				linearStartInput = MinInput + inputRange * TransitionFraction;
				linearStartOutput = startOutput;
			} else {
				linearStartInput = MinInput;
				linearStartOutput = MinOutput;
			}
			if (hasEndCurve) {
				linearEndInput = MaxInput - inputRange * TransitionFraction;
				linearEndOutput = endOutput;
			} else {
				linearEndInput = MaxInput;
				linearEndOutput = MaxOutput;
			}
			// The linear slope runs between the inner curve end points, not between the range
			// corners, and both curves join it with this same slope; equal min and max input make
			// the denominator zero.
			double slope = (linearEndOutput - linearStartOutput) / (linearEndInput - linearStartInput);

			this.regions = new List<MappingRegion>();
			if (hasStartCurve) {
				// Regions are added in input order, and lookup takes the first region that
				// contains a value, so a shared boundary value maps through the earlier region.
				this.regions.Add(CreateStartRegion(MinInput, MinInput + inputRange * TransitionFraction, MinOutput, startOutput, slope));
			}

			this.regions.Add(new MappingRegion {
				MinInput = linearStartInput,
				MaxInput = linearEndInput,
				MinOutput = linearStartOutput,
				MaxOutput = linearEndOutput,
				A0 = linearStartOutput - slope * linearStartInput,
				A1 = slope,
				A2 = 0.0
			});

			if (hasEndCurve) {
				this.regions.Add(CreateEndRegion(MaxInput - inputRange * TransitionFraction, MaxInput, endOutput, MaxOutput, slope));
			}
		}

		///<summary>Creates a quadratic region from (startInput, startOutput) to (endInput, endOutput) whose slope at the start is startSlope.</summary>
		private static MappingRegion CreateEndRegion (double startInput, double endInput, double startOutput, double endOutput, double startSlope) {
			double width = endInput - startInput;
			// The quadratic starts at startOutput with startSlope and reaches endOutput at
			// endInput, e.g. width 25, startSlope 1, rise 35 gives a2 = (35/25 - 1)/25 = 0.016.
			double a2 = ((endOutput - startOutput) / width - startSlope) / width;
			// A1 and A0 are rewritten so that the polynomial takes raw input rather than input -
			// startInput.
			double a1 = startSlope - (2.0 * startInput * a2);
			double a0 = startOutput - startInput * (a1 + startInput * a2);

			return new MappingRegion {
				MinInput = startInput,
				MaxInput = endInput,
				MinOutput = startOutput,
				MaxOutput = endOutput,
				A0 = a0,
				A1 = a1,
				A2 = a2
			};
		}

		///<summary>Creates a quadratic region from (startInput, startOutput) to (endInput, endOutput) whose slope at the end is endSlope.</summary>
		private static MappingRegion CreateStartRegion (double startInput, double endInput, double startOutput, double endOutput, double endSlope) {
			double width = endInput - startInput;
			double outputRise = endOutput - startOutput;
			// The start curve must end with endSlope, so its start slope follows as twice the mean
			// slope minus endSlope, e.g. rise 10 over width 25 with endSlope 1 gives -0.2.
			double startSlope = 2.0 * outputRise / width - endSlope;
			double a2 = (endSlope - outputRise / width) / width;
			double a1 = startSlope - 2.0 * startInput * a2;
			double a0 = startOutput - startInput * (startSlope - startInput * a2);

			return new MappingRegion {
				MinInput = startInput,
				MaxInput = endInput,
				MinOutput = startOutput,
				MaxOutput = endOutput,
				A0 = a0,
				A1 = a1,
				A2 = a2
			};
		}

		///<summary>One section of the mapping, given by output = A2 * input^2 + A1 * input + A0 over its input range.</summary>
		private class MappingRegion {
			private double minOutput;
			private double maxOutput;
			private double minInput;
			private double maxInput;
			private double a0;
			private double a1;
			private double a2;

			///<summary>Gets or sets the minimum output value of the region.</summary>
			public double MinOutput {
				get { return minOutput; }
				set { minOutput = value; }
			}

			///<summary>Gets or sets the maximum output value of the region.</summary>
			public double MaxOutput {
				get { return maxOutput; }
				set { maxOutput = value; }
			}

			///<summary>Gets or sets the minimum input value of the region.</summary>
			public double MinInput {
				get { return minInput; }
				set { minInput = value; }
			}

			///<summary>Gets or sets the maximum input value of the region.</summary>
			public double MaxInput {
				get { return maxInput; }
				set { maxInput = value; }
			}

			///<summary>Gets or sets the constant coefficient.</summary>
			public double A0 {
				get { return a0; }
				set { a0 = value; }
			}

			///<summary>Gets or sets the linear coefficient.</summary>
			public double A1 {
				get { return a1; }
				set { a1 = value; }
			}

			///<summary>Gets or sets the quadratic coefficient.</summary>
			public double A2 {
				get { return a2; }
				set { a2 = value; }
			}

		}

		///<summary>Returns the output value for the given input value.</summary>
		public double GetOutputValue (double input) {
			PriroraAssert.Assert(MinInput <= input);
			PriroraAssert.Assert(input <= MaxInput);

			// Regions are searched by input range; a value outside every range only happens when
			// the regions are set up wrong, and then MinOutput is returned.
			MappingRegion region = regions.FirstOrDefault(candidate => input >= candidate.MinInput && input <= candidate.MaxInput);
			double output;
			if (region == null) {
				PriroraAssert.Assert(false, "LinearAccelerator.GetOutputValue: Error setting up mapping regions");
				output = MinOutput;
			} else {
				output = region.A2 * input * input + region.A1 * input + region.A0;
			}

			// Differences below 0.0001 come from floating-point rounding and are snapped back to
			// the bound; larger overshoots are returned unchanged.
			if ((output > MaxOutput) && (output - MaxOutput < 0.0001)) {
				output = MaxOutput;
			}
			if ((output < MinOutput) && (MinOutput - output < 0.0001)) {
				output = MinOutput;
			}

			return output;
		}

		///<summary>Returns the input value for the given output value.</summary>
		public double GetInputValue (double output) {
			PriroraAssert.Assert(MinOutput <= output);
			PriroraAssert.Assert(output <= MaxOutput);

			// The search uses output ranges, so this inverse only matches the forward mapping when
			// every region's output rises with input and the regions do not overlap in output.
			MappingRegion region = regions.FirstOrDefault(candidate => output >= candidate.MinOutput && output <= candidate.MaxOutput);
			double input;
			if (region == null) {
				PriroraAssert.Assert(false, "LinearAccelerator.GetInputValue: Error setting up mapping regions");
				input = MinInput;
			} else {
				// Only the linear region has A2 of exactly 0, so it takes the division instead of
				// the quadratic formula.
				if (region.A2.Equals(0.0)) {
					input = (output - region.A0) / region.A1;
				} else {
					// The + root of the quadratic formula is used; a negative discriminant gives
					// NaN, which the clamping below does not catch.
					input = (-region.A1 + Math.Sqrt((region.A1 * region.A1) - 4.0 * region.A2 * (region.A0 - output))) / (2.0 * region.A2);
				}
			}

			if ((input > MaxInput) && (input - MaxInput < 0.0001)) {
				input = MaxInput;
			}
			if ((input < MinInput) && (MinInput - input < 0.0001)) {
				input = MinInput;
			}

			return input;
		}

	}
}
