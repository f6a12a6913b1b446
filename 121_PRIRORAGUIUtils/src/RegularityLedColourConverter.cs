using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using static GUIUtils.ConverterTrace;

namespace PRIRORA.GUIUtils
{
   /// <summary>
   /// Converts a regularity reason to a led colour type
   /// </summary>
   public sealed class RegularityLedColourConverter : IValueConverter
   {
      #region static members

      /// <summary>
      /// One shared instance serves every binding because the converter holds no state.
      /// </summary>
      private static readonly RegularityLedColourConverter s_instance = new();

      public static RegularityLedColourConverter Instance => s_instance;

      #endregion


      /// <summary>
      /// Converts a regularity reason to a led colour type
      /// </summary>
      /// <param name="value">Must be an AssignerRegularity reason</param>
      /// <param name="targetType"></param>
      /// <param name="parameter"></param>
      /// <param name="culture"></param>
      /// <returns>A LedColourType related to the reason</returns>
      public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
      {
         if(value is AssignerRegularity reason)
         {
            //reason 12 and 20 (control device waiting for and failed to respond)(block/matrix waiting for and failed to respond)
            //should be a strong red - consistent with strong red in legends
            if(reason == AssignerRegularity.FailedControlDeviceResponse ||
                  reason == AssignerRegularity.FailedMemberResponse)
            {
               return LedColourType.Red;
            }
            //Other reasons can be obtained from the centralised resource
            return ColourConstants.GetRegularityColour((AssignerRegularity)value);
         }
         _trace.TraceEvent(System.Diagnostics.TraceEventType.Error, (int)PRIRORA.Severity.SubTrace.None, "RegularityLedColourConverter: Cannot convert a non-AssignerRegularity value");
         return DependencyProperty.UnsetValue;
      }

      /// <summary>
      /// Not currently supported, simply returns DependencyProperty.UnsetValue and records the error in the trace
      /// </summary>
      /// <param name="value"></param>
      /// <param name="targetType"></param>
      /// <param name="parameter"></param>
      /// <param name="culture"></param>
      /// <returns></returns>
      public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
      {
         _trace.TraceEvent(System.Diagnostics.TraceEventType.Error, (int)PRIRORA.Severity.SubTrace.None, "RegularityLedColourConverter: ConvertBack not supported");
         return DependencyProperty.UnsetValue;
      }
   }

}
