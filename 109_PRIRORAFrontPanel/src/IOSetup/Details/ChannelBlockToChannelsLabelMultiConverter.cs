/*
 * Formats a label such as "Chan 5-8" from a block number and a per-block channel count, taken from
 * the first two bound values; fewer than two values or an unparsable block number yield
 * UnsetValue, so the binding uses its fallback value.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Data;
// ReSharper disable ArrangeNamespaceBody
// ReSharper disable CheckNamespace
// ReSharper disable ConvertPropertyToExpressionBody

namespace PRIRORA.FrontPanel.IOSetup.Details
{
  public sealed class ChannelBlockToChannelsLabelMultiConverter : IMultiValueConverter
  {
    public ChannelBlockToChannelsLabelMultiConverter() { }

    public static ChannelBlockToChannelsLabelMultiConverter Instance => new ChannelBlockToChannelsLabelMultiConverter();

    public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      StringBuilder strBuilder = new StringBuilder("Chan ");

      if (values.Length < 2)
      {
        return DependencyProperty.UnsetValue;
      }
      
      if (!short.TryParse(values[0]?.ToString(), out short highChannelNum))
      {
        return DependencyProperty.UnsetValue;
      }

      // A missing or non-numeric count defaults to one channel per block, giving a single-channel
      // label such as "Chan 3-3".
      if (!short.TryParse(values[1]?.ToString(), out short channelQty))
      {
        channelQty = 1;
      }

      // Example: block 2 with 4 channels gives hi 8 and lo 5, so the label is "Chan 5-8".
      int hi = highChannelNum * channelQty;
      int lo = hi - channelQty + 1;

      strBuilder.Append(lo);
      strBuilder.Append("-");
      strBuilder.Append(hi);

      return strBuilder.ToString();
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }
}
