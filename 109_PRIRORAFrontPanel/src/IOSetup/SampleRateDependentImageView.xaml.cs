/*
 * Code-behind for an image view that adds one bindable flag, Banner, and otherwise only loads its
 * XAML.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.IOSetup
{
    /// <summary>
    /// Interaction logic for SampleRateDependentImageView.xaml
    /// </summary>
    public partial class SampleRateDependentImageView : UserControl
    {
        public bool Banner
        {
            get { return (bool)GetValue(BannerProperty); }
            set { SetValue(BannerProperty, value); }
        }

        /// <summary>
        /// Banner is false unless an instance sets it, for example from markup or through a
        /// binding.
        /// </summary>
        public static readonly DependencyProperty BannerProperty =
            DependencyProperty.Register("Banner", typeof(bool), typeof(SampleRateDependentImageView), new PropertyMetadata(false));

        public SampleRateDependentImageView()
        {
            InitializeComponent();
        }
    }
}
