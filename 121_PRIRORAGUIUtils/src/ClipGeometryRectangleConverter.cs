using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;


namespace PRIRORA.GUIUtils
{
    /// <summary>
    /// MultiValue Converter for a clip geometry rectangle for use in Size GUI binding situations.
    ///
    /// Takes 4 input values:
    /// 1: The full width of the element.
    /// 2: The full height of the element.
    /// 3: The clip value of the element (e.g. value in a slider).
    /// 4: The clip maximum value of the element (e.g. maximum value in a slider).
    /// 
    /// (The output is bound to the Element.Clip property)
    /// </summary>
    /// <returns>A clip geometry rectangle.</returns>
    /// <seealso cref="IMultiValueConverter" />
    public sealed class ClipGeometryRectangleConverter : IMultiValueConverter
    {
        /// <summary>
        /// static instance for rebinding meter values to rectangles
        /// </summary>
        private static readonly ClipGeometryRectangleConverter s_instance = new ClipGeometryRectangleConverter();

        /// <summary>
        /// a static instance to convert a meter value into a rectangle that clips like a VU meter
        /// </summary>
        public static ClipGeometryRectangleConverter Instance => s_instance;

        public ClipGeometryRectangleConverter() { }

        /// <summary>
        /// Converts the element size and its value relative to the maximum value into a clip rectangle from the left.
        /// </summary> 
        /// <param name="values">Converter binding values: 
        /// 1: The full width of the element.
        /// 2: The full height of the element.
        /// 3: The value of the element (e.g. value of a slider).
        /// 4 The maximum value of the element (e.g. maximum value of the slider)
        /// </param> 
        /// <param name="targetType">unused</param> 
        /// <param name="parameter">Converter parameter: unused</param> 
        /// <param name="culture">Converter parameter: unused</param> 
        /// <returns>The rectangle bound to the clip property for VU meter-like fill animation.</returns> 
        public object Convert(object[]   values,
                              Type       targetType,
                              object     parameter,
                              CultureInfo culture)
        {
            // Exactly four bindings are required, in the order width, height, value, maximum.
            if(values == null || values.Length != 4 )
            {
                global::GUIUtils.ConverterTrace.Source.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                                "ClipGeometryRectangleConverter: Wrong number of input values");
                return DependencyProperty.UnsetValue;
            }
            
            // Any non-double, including an int, blocks conversion; the inputs are not converted
            // between numeric types.
            if (!(values[0] is double) ||  !(values[1] is double) ||
                !(values[2] is double) || !(values[3] is double))
            {
                // UnsetValue is expected while bindings are still resolving, so it is returned
                // quietly; only real wrong types are traced.
                if (values.Any(v => v != DependencyProperty.UnsetValue && !(v is double)))
                {
                    global::GUIUtils.ConverterTrace.Source.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                                    "ClipGeometryRectangleConverter: Bad input values: {0} {1} {2} {3}",
                                    values[0], values[1], values[2], values[3]);
                }
                return DependencyProperty.UnsetValue;
            }
            
            try
            {
                double fullWidth         = (double) values[0];
                double fullHeight        = (double) values[1];
                double valueClipWidth    = (double) values[2];
                double valueClipMaxWidth = (double) values[3];
                // A maximum of zero or less counts as full, avoiding a division by zero.
                double offsetRatio = (valueClipMaxWidth > 0)
                    ? valueClipWidth / valueClipMaxWidth
                    : 1;
                // Values above the maximum are capped at the full width. A negative value is not
                // floored and gives a negative width, which the Rect constructor rejects.
                offsetRatio = System.Math.Min(offsetRatio, 1);
                // Clips from the left: width 200, value 30 and maximum 120 give ratio 0.25 and a
                // rectangle 50 wide.
                Rect clipGeometry = new Rect(0, 0, fullWidth * offsetRatio, fullHeight);
                return clipGeometry;
            }
            catch (Exception exc)
            {
                // Catches what the Rect constructor throws, such as for a negative width, so the
                // binding gets UnsetValue instead of an exception.
                global::GUIUtils.ConverterTrace.Source.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                                "ClipGeometryRectangleConverter: Exception during conversion: {0}", exc);
                return DependencyProperty.UnsetValue;
            }
        }


        /// <summary> 
        /// Not supported, clip geometry is bound in one direction to GUI layer.
        /// </summary>
        /// <param name="value">unused</param>
        /// <param name="targetTypes">unused</param>
        /// <param name="parameter">Converter parameter: unused</param> 
        /// <param name="culture">Converter parameter: unused</param> 
        /// <returns>null (unused method)</returns>
        public object[] ConvertBack(object     value,
                                    Type[]      targetTypes,
                                    object     parameter,
                                    CultureInfo culture)
        {
            global::GUIUtils.ConverterTrace.Source.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                            "ClipGeometryRectangleConverter: ConvertBack not supported");
            // Returns null, not UnsetValue, unlike the single-value converters here.
            return null;
        }
    }


    /// <summary>
    /// MultiValue Converter for a clip geometry rectangle for use in Size GUI binding situations.
    ///
    /// Takes 4 input values:
    /// 1: The full width of the element.
    /// 2: The full height of the element.
    /// 3: The clip value of the element (e.g. value in a slider).
    /// 4: The clip maximum value of the element (e.g. maximum value in a slider).
    /// 
    /// (The output is bound to the Element.Clip property)
    /// </summary>
    /// <returns>A clip geometry rectangle.</returns>
    /// <seealso cref="IMultiValueConverter" />
    public sealed class ClipGeometryRectangleInverseConverter : IMultiValueConverter
    {
        /// <summary>
        /// static instance for rebinding meter values to rectangles
        /// </summary>
        private static readonly ClipGeometryRectangleInverseConverter s_instance = new ClipGeometryRectangleInverseConverter();

        /// <summary>
        /// a static instance to convert a meter value into a rectangle that clips from right to left
        /// </summary>
        public static ClipGeometryRectangleInverseConverter Instance => s_instance;

        /// <summary>
        /// Mirror of the converter above: it keeps the part to the right of the value.
        /// </summary>
        public ClipGeometryRectangleInverseConverter() { }

        /// <summary>
        /// Converts the element size and its value relative to the maximum value into a clip rectangle for the remaining right part.
        /// </summary> 
        /// <param name="values">Converter binding values: 
        /// 1: The full width of the element.
        /// 2: The full height of the element.
        /// 3: The value of the element (e.g. value of a slider).
        /// 4 The maximum value of the element (e.g. maximum value of the slider)
        /// </param> 
        /// <param name="targetType">unused</param> 
        /// <param name="parameter">Converter parameter: unused</param> 
        /// <param name="culture">Converter parameter: unused</param> 
        /// <returns>The rectangle bound to the clip property for VU meter-like fill animation.</returns> 
        public object Convert(object[]    values,
                              Type        targetType,
                              object      parameter,
                              CultureInfo culture)
        {
            if(values == null || values.Length != 4 )
            {
                global::GUIUtils.ConverterTrace.Source.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                                "ClipGeometryRectangleInverseConverter: Wrong number of input values");
                return DependencyProperty.UnsetValue;
            }
            
            if (!(values[0] is double) ||  !(values[1] is double) ||
                !(values[2] is double) || !(values[3] is double))
            {
                // As above, an input still unset is not traced.
                if (values.Any(v => v != DependencyProperty.UnsetValue && !(v is double)))
                {
                    global::GUIUtils.ConverterTrace.Source.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                                    "ClipGeometryRectangleInverseConverter: Bad input values: {0} {1} {2} {3}",
                                    values[0], values[1], values[2], values[3]);
                }
                return DependencyProperty.UnsetValue;
            }
            
            try
            {
                double fullWidth         = (double) values[0];
                double fullHeight        = (double) values[1];
                double valueClipWidth    = (double) values[2];
                double valueClipMaxWidth = (double) values[3];
                // A maximum of zero or less gives a ratio of 1, leaving an empty rectangle at the
                // right edge.
                double offsetRatio = (valueClipMaxWidth > 0)
                    ? valueClipWidth / valueClipMaxWidth
                    : 1;
                // Capping at 1 keeps the remaining width from going negative when the value passes
                // the maximum.
                offsetRatio = System.Math.Min(offsetRatio, 1);
                // Width 200, value 30 and maximum 120 give ratio 0.25, so the rectangle starts at
                // x 50 and is 150 wide.
                Rect clipGeometry = new Rect(fullWidth * offsetRatio, 0, fullWidth * (1 - offsetRatio), fullHeight);
                return clipGeometry;
            }
            catch (Exception exc)
            {
                global::GUIUtils.ConverterTrace.Source.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                                "ClipGeometryRectangleInverseConverter: Exception during conversion: {0}", exc);
                return DependencyProperty.UnsetValue;
            }
        }


        /// <summary> 
        /// Not supported, clip geometry is bound in one direction to GUI layer.
        /// </summary>
        /// <param name="value">unused</param>
        /// <param name="targetTypes">unused</param>
        /// <param name="parameter">Converter parameter: unused</param> 
        /// <param name="culture">Converter parameter: unused</param> 
        /// <returns>null (unused method)</returns>
        public object[] ConvertBack(object      value,
                                    Type[]      targetTypes,
                                    object      parameter,
                                    CultureInfo culture)
        {
            global::GUIUtils.ConverterTrace.Source.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                            "ClipGeometryRectangleInverseConverter: ConvertBack not supported");
            return null;
        }
    }
}
