using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.WpfCustomControls
{
    /// <summary>
    /// The scale of labels under or beside a fader; its style lays the labels out along the
    /// slider it is given.
    /// </summary>
    public class FaderLabels : Control
    {
        public static readonly DependencyProperty FaderProperty =
            DependencyProperty.Register(nameof(Fader), typeof(Slider), typeof(FaderLabels),
                                        new PropertyMetadata(null));

        /// <summary>
        /// The slider the labels belong to (a Fader or the faders' SelectableSlider).
        /// </summary>
        public Slider Fader
        {
            get { return (Slider)GetValue(FaderProperty); }
            set { SetValue(FaderProperty, value); }
        }
    }
}
