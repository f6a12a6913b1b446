/*
 * Builds a channel-range label from one bound value by packing it with the converter parameter
 * into a two-element array and passing that to the multi-value converter, so both converters
 * format labels the same way; converting back throws.
 */
using System;
using System.Windows.Data;
// ReSharper disable CheckNamespace
// ReSharper disable ConvertPropertyToExpressionBody

namespace PRIRORA.FrontPanel.IOSetup.Details
{
  public sealed class ChannelBlockToChannelsLabelConverter : IValueConverter
  {
    public ChannelBlockToChannelsLabelConverter() { }

    /// <summary>
    /// Each access creates a new converter rather than returning a shared one.
    /// </summary>
    public static ChannelBlockToChannelsLabelConverter Instance => new ChannelBlockToChannelsLabelConverter();

    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      return ChannelBlockToChannelsLabelMultiConverter.Instance.Convert(new[] { value, parameter }, targetType, null, culture);
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }
}
