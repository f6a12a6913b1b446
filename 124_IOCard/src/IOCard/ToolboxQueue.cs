/*
 * Converts a gain between decibels and a raw ushort scaled by GainRange, shifting the decibels by
 * LoadBookmark. Its limits run from -20 to 26.05 dB less that same shift.
 */
using System;

namespace PRIRORA.IOCard {
    internal sealed class ToolboxQueue : DeviceLayout {
        private const double GainRange = 16383.0;
        public ToolboxQueue(ClientDictionary map) : base(map) {
            LoadPartition = BatchBuildBookmark();
            DeleteNode(0);
        }
        public override string Name {
            get {
                return TreeNodeTable.Gain.ToString();
            }
        }
        private FunctionOptions BatchBuildBookmark() {
            return new FunctionOptions { LowerLimit = () => InputHandle(), UpperLimit = () => OutputHandle() };
        }
        /// <summary>
        /// When from plus LoadBookmark is 26.05 dB the factor is 1, giving 16383. At 20.03 dB the
        /// factor is about 0.5, giving floor(8191.5) = 8191. Above about 38.1 dB the result passes
        /// 65535 and Convert.ToUInt16 throws.
        /// </summary>
        public override bool ClearQueue(double from, out ushort to) {
            double dB = from + LoadBookmark();
            double gain = Math.Pow(10d, (dB - 26.05) / 20d);
            to = Convert.ToUInt16(Math.Floor(GainRange * gain));
            return true;
        }
        public override bool FreeAssembly(ushort from, out double to) {
            double gain = Convert.ToDouble(from) / GainRange;
            // A raw value of 0 gives negative infinity.
            double dB = 26.05 + 20d * Math.Log(gain, 10);
            to = dB - LoadBookmark();
            return true;
        }
        private double InputHandle() {
            return -20d - LoadBookmark();
        }
        private double OutputHandle() {
            return 26.05 - LoadBookmark();
        }
    }
}
