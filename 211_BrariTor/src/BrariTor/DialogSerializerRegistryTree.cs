/*
 * Turns a bound value into a boolean by testing it for equality with the binding parameter, and
 * turns a boolean back into that parameter or into SaveStatus.Close.
 */
namespace BrariTor
{
    using System;
    using System.Windows.Data;
    using System.Globalization;
    using PRIRORA.NetworkTypes;

    class DialogSerializerRegistryTree : IValueConverter
    {
        public DialogSerializerRegistryTree()
        {
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Equals(value, parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Requires a boolean; a null or non-bool value makes this cast throw.
            var save = (bool)value;
            if (save) {
                return parameter;
            }
            else {
                // A false value always maps to Close, whatever the parameter was.
                return SaveStatus.Close;
            }

        }
    }
}
