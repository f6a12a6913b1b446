/*
 * Sends one fixed frequency label, such as "500" or "2k5", to the displays at construction, and
 * ignores any input afterwards. Labels are kept in a static dictionary keyed by frequency, so each
 * distinct value is formatted once and reused by later instances.
 */
using System.Collections.Generic;
using System.Globalization;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class PathEventArgs : PRIRORA.AssignerLib.DisableableAssignerFunction
    {
        private static readonly string[] legends = { "FqLb" };
        private static readonly Dictionary<double, TextValueEventArgs> labelCache = new Dictionary<double, TextValueEventArgs>();

        public PathEventArgs(string assignerName, AssignerRegularity assignerGroup, int assignerBlock, int assignerResource, double frequency)
            : base(assignerName, assignerGroup, assignerBlock, assignerResource,
                   DisplayAs.DisplayAsNothing, null, // no display - just send on labels
                   InputValidity.InputValid, OutputValidity.OutputValid, 
                   DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet)
        {
            AddLegends(legends);

            // A frequency seen before reuses the cached label object instead of formatting it
            // again.
            if (!labelCache.TryGetValue(frequency, out var value))
            {
                value = FormatFrequency(frequency);
                labelCache.Add(frequency, value);
            }
            SendToDisplays(value);
        }

        private TextValueEventArgs FormatFrequency(double frequency)
        {
            string num;
            // Below 1000 the number is printed as it is, so 500 gives "500".
            if (frequency < 1000)
            {
                // This uses the invariant culture, like the format used below.
                num = frequency.ToString(CultureInfo.InvariantCulture);
            }
            else if (frequency % 1000 == 0)
            {
                // Whole thousands get a k suffix, so 2000 gives "2k".
                num = (frequency * 0.001).ToString() + "k";
            }
            else
            {
                var cultureInfo = (CultureInfo)CultureInfo.InvariantCulture.Clone();
                cultureInfo.NumberFormat.NumberDecimalSeparator = "k";
                // The comma just before the point divides by 1000, and "k" replaces the decimal
                // separator. So 2500 gives "2k5" and 1250 gives "1k25".
                num = frequency.ToString("0,.0##", cultureInfo);
            }
            return new TextValueEventArgs(num);
        }

        /// <summary>
        /// Left empty, because this function only outputs labels.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
        }
    }
}
