/*
 * A WPF user control that adds one boolean ZoomMode dependency property, false by default, so
 * markup can bind or style it.
 */
using System.Windows;
using System.Windows.Controls;

namespace OverviewScreen
{
    public partial class FormInvokerSymbolSite : UserControl
    {
        public FormInvokerSymbolSite()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The registered name must match the ZoomMode wrapper so XAML resolves it.
        /// </summary>
        public static readonly DependencyProperty ZoomModeProperty = DependencyProperty.Register(
            "ZoomMode", typeof(bool), typeof(FormInvokerSymbolSite),
                new PropertyMetadata(false));

        public bool ZoomMode
        {
            get { return (bool) GetValue(ZoomModeProperty); }
            set { SetValue(ZoomModeProperty, value); }
        }
    }
}
