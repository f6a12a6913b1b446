/*
 * Maps a value from an input range onto an output range with a piecewise function: a straight line
 * in the middle and, at each end where a crossover output is given, a quadratic curve over the
 * outer quarter of the input range. The constructor first finds the line's gradient from the
 * crossover points. It then builds each curve so that it meets the line at the crossover with the
 * same slope and reaches the range limit at the far end, leaving no jump or kink. GetOutputValue
 * evaluates the first region whose input span holds the value, and GetInputValue inverts the first
 * region whose output span holds it. Both clamp results that overshoot the range by less than
 * 0.0001.
 */
namespace PRIRORA.TalbeVik;

using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;

// ReSharper disable once InconsistentNaming
class Linearise
{
    // This class provides mapping functionality between one number-space to another, ensuring that
    // the middle region is linear and the extremities are curved
    private readonly List<MappingRegion> regions;
    /// <summary>
    /// Each curve covers this fraction of the input range: for inputs 0 to 100, the curves span 0
    /// to 25 and 75 to 100.
    /// </summary>
    private const double CrossoverFraction = 0.25;

    public Linearise(double minInput, double maxInput, double minOutput, double maxOutput, double lowerCrossoverOutput = double.NaN, double upperCrossoverOutput = double.NaN)        
    {
        this.MinInput = minInput;
        this.MaxInput = maxInput;
        this.MinOutput = minOutput;
        this.MaxOutput = maxOutput;

        var range = this.MaxInput - this.MinInput;

        // NaN means no curve at that end, and the line then runs to the range limit.
        var hasLowerCurve = !double.IsNaN(lowerCrossoverOutput);
        var hasUpperCurve = !double.IsNaN(upperCrossoverOutput);
        double linearMinInput, linearMaxInput, linearMinOutput;

        if (hasLowerCurve)
        {
            linearMinInput = this.MinInput + (range * CrossoverFraction);
            linearMinOutput = lowerCrossoverOutput;
        }
        else
        {
            linearMinInput = this.MinInput;
            linearMinOutput = this.MinOutput;
        }

        double linearMaxOutput;
        if (hasUpperCurve)
        {
            linearMaxInput = this.MaxInput - (range * CrossoverFraction);
            linearMaxOutput = upperCrossoverOutput;
        }
        else
        {
            linearMaxInput = this.MaxInput;
            linearMaxOutput = this.MaxOutput;
        }

        // For Linearise(0, 100, 0, 100, 20, 80) the line runs from (25, 20) to (75, 80), so the
        // gradient is 60 / 50 = 1.2. Its A0 below is the intercept that puts (25, 20) on the line:
        // 20 - 1.2 * 25 = -10.
        var gradient = (linearMaxOutput - linearMinOutput) / (linearMaxInput - linearMinInput); // Straight line has gradient (y2-y1)/(x2-x1)

        this.regions = new List<MappingRegion>();

        if (hasLowerCurve)
        {
            // The lower curve is added first, so regions are in rising input order. At the shared
            // boundary 25, FirstOrDefault picks this curve, and it gives the same value as the
            // line there.
            this.regions.Add(CreateLowerCurve(this.MinInput, this.MinInput + (range * CrossoverFraction), this.MinOutput, lowerCrossoverOutput, gradient));
        }

        // Linear
        this.regions.Add(new MappingRegion
        {
            MinInput = linearMinInput,
            MaxInput = linearMaxInput,
            MinOutput = linearMinOutput,
            MaxOutput = linearMaxOutput,
            A0 = linearMinOutput - gradient * linearMinInput,
            A1 = gradient,
            A2 = 0
        });

        if (hasUpperCurve)
        {
            this.regions.Add(CreateUpperCurve(this.MaxInput - (range * CrossoverFraction), this.MaxInput, upperCrossoverOutput, this.MaxOutput, gradient));
        }
    }

    // Optional crossover outputs add curved regions covering 25% of the input range at either end
    public double MinInput { get; private set; }
    public double MaxInput { get; private set; }
    public double MinOutput { get; private set; }
    public double MaxOutput { get; private set; }

    /// <summary>
    /// Builds y = A2x² + A1x + A0 that starts at (minInput, minOutput) with the line's slope. A2 is
    /// set so that the rise still left after the straight-line part, Δy - gradient * range, is made
    /// up by A2 * range². In the example this gives (20/25 - 1.2) / 25 = -0.016, bending the end
    /// down to 100.
    /// </summary>
    private static MappingRegion CreateUpperCurve(double minInput, double maxInput, double minOutput, double maxOutput, double gradient)
    {
        var range = maxInput - minInput; // Range on X-axis
        var a2 = (((maxOutput - minOutput) / range) - gradient) / range;
        var a1 = gradient - (2 * minInput * a2);
        var a0 = minOutput - (minInput * (a1 + (minInput * a2)));
        return new MappingRegion
        {
            MinInput = minInput,
            MaxInput = maxInput,
            MinOutput = minOutput,
            MaxOutput = maxOutput,
            A0 = a0,
            A1 = a1,
            A2 = a2
        };
    }

    /// <summary>
    /// Builds a quadratic that ends at the crossover with the line's slope. The start slope
    /// 2Δy/range - gradient is chosen so the two end slopes average to the mean slope. In the
    /// example that start slope is 0.4, A2 = 0.016 and A0 = 0, and y(25) = 10 + 10 = 20.
    /// </summary>
    private static MappingRegion CreateLowerCurve(double minInput, double maxInput, double minOutput, double maxOutput, double gradient)
    {
        var range = maxInput - minInput; // Range on X-axis
        var outputRange = maxOutput - minOutput;
        var startGradient = ((2 * outputRange) / range) - gradient;
        var a2 = (gradient - (outputRange / range)) / range;
        var a1 = startGradient - (2 * minInput * a2);
        var a0 = minOutput - (minInput * ((startGradient - (minInput * a2))));
        return new MappingRegion
        {
            MinInput = minInput,
            MaxInput = maxInput,
            MinOutput = minOutput,
            MaxOutput = maxOutput,
            A0 = a0,
            A1 = a1,
            A2 = a2
        };
    }

    /// <summary>
    /// Evaluates the region's quadratic at the input: in the example, 50 gives 1.2 * 50 - 10 = 50.
    /// If no region matches, it asserts and returns MinOutput.
    /// </summary>
    public double GetOutputValue(double input)
    {
        SslAssert.Assert(this.MinInput <= input);
        SslAssert.Assert(input <= this.MaxInput);

        var region = this.regions.FirstOrDefault(r => input >= r.MinInput && input <= r.MaxInput);
        double output;
        if (region == null)
        {
            SslAssert.Assert(false,
                "LinearAccelerator.GetOutputValue: Error setting up mapping regions");
            output = this.MinOutput;
        }
        else
        {
            output = (region.A2 * input * input) + (region.A1 * input) + region.A0;
        }

        // Only overshoots under 0.0001 are clamped, to absorb rounding; larger deviations are
        // returned unchanged.
        if ((output > this.MaxOutput) && (output - this.MaxOutput < 0.0001))
        {
            output = this.MaxOutput;
        }

        if ((output < this.MinOutput) && (this.MinOutput - output < 0.0001))
        {
            output = this.MinOutput;
        }

        return output;
    }

    /// <summary>
    /// Regions are matched by output span, which relies on outputs rising with input across the
    /// regions.
    /// </summary>
    public double GetInputValue(double output)
    {
        SslAssert.Assert(this.MinOutput <= output);
        SslAssert.Assert(output <= this.MaxOutput);

        var region = this.regions.FirstOrDefault(r => output >= r.MinOutput && output <= r.MaxOutput);
        double input;
        if (region == null)
        {
            SslAssert.Assert(false, "LinearAccelerator.GetInputValue: Error setting up mapping regions");
            input = this.MinInput;
        }
        else
        {
            // The linear region stores A2 as exactly 0, so the exact comparison picks the
            // straight-line inverse there. Curves take the + root of A2x² + A1x + (A0 - y) = 0:
            // for the example's lower curve and y = 20, (-0.4 + 1.2) / 0.032 = 25.
            input = region.A2.Equals(0) ? (output - region.A0) / region.A1 :
                (-region.A1 + Math.Sqrt((region.A1 * region.A1) - 4 * region.A2 * (region.A0 - output))) / (2 * region.A2);
        }

        if ((input > this.MaxInput) && (input - this.MaxInput < 0.0001))
        {
            input = this.MaxInput;
        }

        if ((input < this.MinInput) && (this.MinInput - input < 0.0001))
        {
            input = this.MinInput;
        }

        return input;
    }

    /// <summary>
    /// One piece of the mapping: its input and output bounds and the coefficients of y = A2x² + A1x
    /// + A0.
    /// </summary>
    private class MappingRegion
    {
        private double minOutput;
        private double maxOutput;
        private double minInput;
        private double maxInput;
        private double a0;
        private double a1;
        private double a2;

        public double MinOutput
        {
            get => this.minOutput;
            set => this.minOutput = value;
        }

        public double MaxOutput
        {
            get => this.maxOutput;
            set => this.maxOutput = value;
        }

        public double MinInput
        {
            get => this.minInput;
            set => this.minInput = value;
        }

        public double MaxInput
        {
            get => this.maxInput;
            set => this.maxInput = value;
        }

        public double A0
        {
            get => this.a0;
            set => this.a0 = value;
        }

        public double A1
        {
            get => this.a1;
            set => this.a1 = value;
        }

        public double A2
        {
            get => this.a2;
            set => this.a2 = value;
        }
    }
}
