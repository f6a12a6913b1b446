/*
 * Adds a bindable double, Offset, to a RealValueView-derived view whose content comes from its
 * XAML.
 */
using PRIRORA.GuiFramework;
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.BrariTor.Views
{
    /// <summary>
    /// Interaction logic for DualColorProgressBar.xaml
    /// </summary>
    public partial class DualColorProgressBar : RealValueView
    {
        /// <summary>
        /// Defaults to 0.5, so Offset reads 0.5 until a binding, style or setter gives it another
        /// value.
        /// </summary>
        public static readonly DependencyProperty OffsetProperty =
            DependencyProperty.Register("Offset", typeof(double), typeof(DualColorProgressBar), new PropertyMetadata(0.5));
        public double Offset
        {
            get { return (double)GetValue(OffsetProperty); }
            set { SetValue(OffsetProperty, value); }
        }

        public DualColorProgressBar()
        {
            InitializeComponent();
        }
    }
}
