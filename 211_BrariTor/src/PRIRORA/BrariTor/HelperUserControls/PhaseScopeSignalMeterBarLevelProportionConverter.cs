/*
 * Multi-value converter that turns a level proportion and a maximum length into a fill height or a
 * peak-marker bottom margin, chosen by the string converter parameter. Proportions below 0 or
 * above 1 are clamped to the ends of the range, and the single static Instance can be shared
 * because the converter holds no state.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace PRIRORA.BrariTor.HelperUserControls
{
    public class PhaseScopeSignalMeterBarLevelProportionConverter : IMultiValueConverter
    {
        private static readonly PhaseScopeSignalMeterBarLevelProportionConverter s_instance = new PhaseScopeSignalMeterBarLevelProportionConverter();

        public static PhaseScopeSignalMeterBarLevelProportionConverter Instance
        {
            get { return s_instance; }
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // A null array throws, whereas wrong counts or types fall through to the fallback
            // results.
            if (ReferenceEquals(values, null))
            {
                throw new ArgumentNullException("values");
            }

            string param = parameter as string;

            // values[0] - current double level
            // values[1] - max double level
            // Note: all levels are clamped between 0.0
            if (param == "FillHeight" && values.Length == 2 && values[0] is double && values[1] is double)
            {
                var levelproportion = (double)values[0];
                var maxLevel = (double)values[1];

                if (levelproportion < 0.0)
                {
                    return 0.0;
                }

                if (levelproportion > 1.0)
                {
                    return maxLevel;
                }

                // Example: proportion 0.25 with a maximum of 200 gives a height of 50.
                return maxLevel * levelproportion;
            }

            // values[0] - current double level
            // Note: Margins are clamped at 0
            if (param == "PeakMargin")
            {
                if (values.Length == 2 && values[0] is double && values[1] is double)
                {
                    var levelproportion = (double)values[0];
                    var maxLevel = (double)values[1];

                    if (levelproportion < 0.0)
                    {
                        return new Thickness(0);
                    }

                    if (levelproportion > 1.0)
                    {
                        return new Thickness(0, 0, 0, maxLevel - 1.0);
                    }

                    // Example: proportion 0.5 with a maximum of 200 gives a bottom margin of 99.
                    return new Thickness(0, 0, 0, maxLevel * levelproportion - 1.0);
                }

                // Bad inputs with PeakMargin return a zero margin, while bad FillHeight inputs
                // reach UnsetValue below.
                return new Thickness(0);
            }

            // Unknown parameters or bad inputs give an unset value rather than throwing.
            return DependencyProperty.UnsetValue;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Sizes cannot be turned back into levels, so bindings using this converter must stay
            // one-way.
            throw new NotSupportedException();
        }
    }
}
