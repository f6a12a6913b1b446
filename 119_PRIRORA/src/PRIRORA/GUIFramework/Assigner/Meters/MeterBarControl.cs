using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PRIRORA.GUIFramework.Assigner.Meters
{
    /// <summary>
    /// The base of the meter bar controls. BackgroundBrush, where set, is the brush of the bar's unlit
    /// part (the derived bars fall back to Background).
    /// </summary>
    public class MeterBarControl : UserControl
    {
        public static readonly DependencyProperty BackgroundBrushProperty =
            DependencyProperty.Register("BackgroundBrush", typeof(Brush), typeof(MeterBarControl), new PropertyMetadata(null));

        public Brush BackgroundBrush
        {
            get { return (Brush)GetValue(BackgroundBrushProperty); }
            set { SetValue(BackgroundBrushProperty, value); }
        }
    }
}
