/*
 * Gain parameter that maps a 16-bit hardware code to a formatted value using a logarithmic curve
 * around a reference point of 26.05. The value from RebuildCommandAndTestStream is treated as an
 * offset: it is added before conversion and subtracted after. The limits are delegates, so they
 * follow the current offset.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using PRIRORA.IODevice.Memory;
using PRIRORA.SolraLor.Parameters;


namespace PRIRORA.IOCard
{
    [SuppressMessage("Microsoft.Maintainability", "CA1500:VariableNamesShouldNotMatchFieldNames", Justification = "This class requires a base class whose name conflicts with derived class.")]
    internal sealed class TextFileProviderRegistryTree : EmulatorEditorRegistryTree
    {
        /// <summary>
        /// Integer division gives 16383, the code for the top of the curve.
        /// </summary>
        private const double FullScale = ushort.MaxValue / 4;

        public TextFileProviderRegistryTree(NetworkTokenRegistryTree hostedDevice)
            : base(hostedDevice)
        {
            this.CheckComponentAndTestStream = CreateLimits();
            this.JoinCommand(0d);
        }

        public override string Name
        {
            get
            {
                return PathTokenRegistryTree.Gain.ToString();
            }
        }

        private DiskOptionsRegistryTree CreateLimits()
        {
            // Bound to the methods, not to values, so each read of the limits reflects the current
            // offset.
            return new DiskOptionsRegistryTree { LowerLimit = this.GetMinimum, UpperLimit = this.GetMaximum };
        }

        public override bool ConvertFormattedValueToNativeValue(double formattedValue, out ushort nativeValue)
        {
            // Example with offset 0: 26.05 gives 10^0, so 16383; 6.05 gives 10^-1, so
            // floor(1638.3) = 1638; -20 gives about 0.00498, so 81. Convert.ToUInt16 throws
            // OverflowException if the result exceeds 65535.
            double volts = formattedValue + this.RebuildCommandAndTestStream();

            double proportionalGain = Math.Pow(10.0, (volts - 26.05) / 20.0);

            nativeValue = Convert.ToUInt16(Math.Floor(FullScale * proportionalGain));

            return true;
        }

        public override bool ConvertNativeValueToFormattedValue(ushort nativeValue, out double formattedValue)
        {
            // A native value of 0 makes Math.Log return negative infinity, so the formatted value
            // becomes negative infinity.
            double proportionalGain = Convert.ToDouble(nativeValue) / FullScale;

            double volts = 26.05 + 20 * Math.Log(proportionalGain, 10);

            formattedValue = volts - this.RebuildCommandAndTestStream();

            return true;
        }

        private double GetMinimum()
        {
            return -20 - this.RebuildCommandAndTestStream();
        }

        private double GetMaximum()
        {
            return 26.05 - this.RebuildCommandAndTestStream();
        }
    }
}
