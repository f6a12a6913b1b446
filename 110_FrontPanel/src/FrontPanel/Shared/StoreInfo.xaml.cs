/*
 * Code-behind for a view that exposes two Style properties, one for label text and one for a meter
 * bar border, through which a host can supply styles. Apart from loading its markup it has no
 * logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace FrontPanel.Shared
{
    /// <summary>
    /// Interaction logic for StoreInfo.xaml
    /// </summary>
    public partial class StoreInfo
    {
        /// <summary>
        /// Both properties default to null, so until a host sets or binds a Style, the getters
        /// return null.
        /// </summary>
        public static readonly DependencyProperty LabelTextStyleProperty =
            DependencyProperty.Register("LabelTextStyle",
                typeof (Style),
                typeof (StoreInfo),
                new PropertyMetadata(null));

        public static readonly DependencyProperty MeterBarBorderStyleProperty =
            DependencyProperty.Register("MeterBarBorderStyle",
                typeof (Style),
                typeof (StoreInfo),
                new PropertyMetadata(null));

        #region Constructors

        public StoreInfo()
        {
            InitializeComponent();
        }

        #endregion

        public Style LabelTextStyle
        {
            get { return (Style) GetValue(LabelTextStyleProperty); }
            set { SetValue(LabelTextStyleProperty, value); }
        }

        public Style MeterBarBorderStyle
        {
            get { return (Style) GetValue(MeterBarBorderStyleProperty); }
            set { SetValue(MeterBarBorderStyleProperty, value); }
        }
    }
}
