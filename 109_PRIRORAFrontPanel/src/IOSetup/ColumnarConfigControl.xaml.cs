/*
 * Code-behind for a selectable control made of a header and a body. It exposes three dependency
 * properties for the XAML to bind: an integer header height and two UIElement content slots.
 * Clicking the header button requests selection through the SelectionContentControl base. No other
 * logic lives here.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.FrontPanel.IOSetup
{
    /// <summary>
    /// Interaction logic for ColumnarConfigControl.xaml
    /// </summary>
    public partial class ColumnarConfigControl : SelectionContentControl
    {
        public ColumnarConfigControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// HeaderHeight defaults to 0 when nothing sets it, and its getter casts to int, so only
        /// int values fit this property.
        /// </summary>
        public static readonly DependencyProperty HeaderHeightProperty = DependencyProperty.Register("HeaderHeight", typeof(int), typeof(ColumnarConfigControl), new PropertyMetadata(0));
        /// <summary>
        /// Both content slots default to null until an element is assigned or bound.
        /// </summary>
        public static readonly DependencyProperty HeaderContentProperty = DependencyProperty.Register("HeaderContent", typeof (UIElement), typeof (ColumnarConfigControl), new PropertyMetadata(default(UIElement)));
        public static readonly DependencyProperty BodyContentProperty = DependencyProperty.Register("BodyContent", typeof (UIElement), typeof (ColumnarConfigControl), new PropertyMetadata(default(UIElement)));

        public int HeaderHeight
        {
            get { return (int) GetValue(HeaderHeightProperty); }
            set { SetValue(HeaderHeightProperty, value); }
        }

        public UIElement HeaderContent
        {
            get { return (UIElement) GetValue(HeaderContentProperty); }
            set { SetValue(HeaderContentProperty, value); }
        }

        public UIElement BodyContent
        {
            get { return (UIElement) GetValue(BodyContentProperty); }
            set { SetValue(BodyContentProperty, value); }
        }

        /// <summary>
        /// Only the header button requests selection; this code routes no click inside the body
        /// content to TrySelect.
        /// </summary>
        private void HeaderButton_OnClick(object sender, RoutedEventArgs e)
        {
            TrySelect();
        }
    }
}
