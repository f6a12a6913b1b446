/*
 * A WPF user control that loads its XAML layout on construction and exposes one bindable boolean,
 * ZoomMode, which defaults to false.
 */
using System.Windows;
using System.Windows.Controls;

namespace OverviewScreen
{
    public partial class DatabaseDesignerDriveConverter : UserControl
    {
        public DatabaseDesignerDriveConverter()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty ZoomModeProperty =
            DependencyProperty.Register("ZoomMode", typeof(bool), typeof(DatabaseDesignerDriveConverter), new PropertyMetadata(false));

        /// <summary>
        /// The wrapper only forwards to GetValue and SetValue, so bindings and styles that set the
        /// registered property bypass these accessors.
        /// </summary>
        public bool ZoomMode
        {
            get { return (bool)GetValue(ZoomModeProperty); }
            set { SetValue(ZoomModeProperty, value); }
        }
    }
}
