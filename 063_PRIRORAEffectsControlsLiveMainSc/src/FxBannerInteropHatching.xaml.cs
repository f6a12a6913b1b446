/*
 * Code-behind for a user control that builds its content from XAML and adds one bindable flag,
 * AlignTextToTop.
 */
using System.Windows;
using System.Windows.Controls;
namespace PRIRORA.Effects.Controls.Live.MainScreen.FX
{
    /// <summary>
    /// Interaction logic for FxBannerInteropHatching.xaml
    /// </summary>
    public partial class FxBannerInteropHatching : UserControl
    {
        public FxBannerInteropHatching()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Registering it as a dependency property lets markup set, bind or style it; when it is
        /// unset, the getter returns false.
        /// </summary>
        public static readonly DependencyProperty AlignTextToTopProperty = DependencyProperty.Register("AlignTextToTop", typeof(bool), typeof(FxBannerInteropHatching),
          new PropertyMetadata(false));

        public bool AlignTextToTop
        {
            get { return (bool)GetValue(AlignTextToTopProperty); }
            set { SetValue(AlignTextToTopProperty, value); }
        }

    }
}
