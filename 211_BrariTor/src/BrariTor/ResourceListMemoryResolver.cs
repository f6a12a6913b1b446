using System;
using System.Globalization;
using System.Windows.Data;
using PRIRORA.NetworkTypes;

namespace BrariTor
{
    /// <summary>
    /// Converter comparing a save status with the converter parameter
    /// </summary>
    internal class ResourceListMemoryResolver : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Light the save border when the status equals the parameter
            return object.Equals(value, parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The cast throws if value is not a Boolean.
            if ((Boolean)value == false)
            {
                // Add this so the save border doesnt change 
                return SaveStatus.Keep;
            }
            else
            {
                // Checked returns the parameter itself, so the source takes the status this
                // control stands for.
                return parameter;
            }
        }
    }
}
