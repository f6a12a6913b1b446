/*
 * Shows a frequency as a read-only text label on the displays. The constructor formats the
 * frequency once, keeps the text in a static cache keyed by that frequency, and sends it out.
 * Later labels with the same frequency reuse the cached text. Input is ignored because the label
 * takes no operations.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Helpers;
using System.Collections.Generic;
using System.Globalization;

namespace AudioServer
{
    /// <summary>
    /// Represents a function with the label or value based on a Frequency configuration.
    /// </summary>
    internal class FiltEQLabelFunction :  DisableableAssignerFunction
    {
        private static readonly string[] labelLegends = new[] { "FqLb" };

        /// <summary>
        /// Shared by all instances and keyed by the exact double value, so two frequencies that
        /// differ only slightly each get their own entry.
        /// </summary>
        private static readonly Dictionary<double, TextValueEventArgs> labelCache = new Dictionary<double, TextValueEventArgs>();

        public FiltEQLabelFunction(string genericFunctionIdentifier, AssignerRegularity functionDataRegion, int assignableFunctionIndex, int pageIndex, double frequency) : 
            base(genericFunctionIdentifier, functionDataRegion, assignableFunctionIndex, pageIndex, DisplayAs.DisplayAsStringList, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet)
        {
            AddLegends(labelLegends);

            TextValueEventArgs label;
            // Looking up the key before adding it keeps a repeated frequency from throwing a
            // duplicate-key error.
            if (!labelCache.TryGetValue(frequency, out label))
            {
                label = FormatFrequency(frequency);
                labelCache.Add(frequency, label);
            }
            
            SendToDisplays(label);
        }

        private TextValueEventArgs FormatFrequency(double frequency)
        {
            string text;
            if (frequency < 1000)
            {
                // Below 1000 the number is printed as it is, for example 440 gives "440".
                text = frequency.ToString(CultureInfo.InvariantCulture);
            }
            else if (frequency % 1000 == 0)
            {
                // Whole thousands are scaled by 0.001 and get "k" appended.
                text = (frequency * (.001)).ToString() + "k";
            }
            else
            {
                var ic = (CultureInfo)CultureInfo.InvariantCulture.Clone();
                // Putting "k" in place of the decimal separator turns a value like 1.5 into "1k5".
                ic.NumberFormat.NumberDecimalSeparator = "k";

                // The comma just before the point divides by 1000: 1500 becomes 1.5, which prints
                // as "1k5". At least one digit follows "k" and at most three.
                text = frequency.ToString("0,.0##", ic);
            }

            return new TextValueEventArgs(text);
        }

        /// <summary>
        /// Handles an input event for the label.
        /// </summary>
        /// <param name="e"></param>
        protected override void Input(ValueEventArgs e)
        {
            // This is a text display.  It should never be triggered for operations.
        }

    }
}
