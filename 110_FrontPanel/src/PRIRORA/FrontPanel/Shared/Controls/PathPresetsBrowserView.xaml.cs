/*
 * Code-behind for a user control that adds one bindable boolean, DisplayColumnHeaders, which
 * defaults to false and is there for bindings, styles or triggers to use.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.GUIFramework.Assigner;

namespace PRIRORA.FrontPanel.Shared.Controls
{
    /// <summary>
    /// Interaction logic for PathPresetsBrowserView.xaml
    /// </summary>
    public partial class PathPresetsBrowserView : UserControl
    {
        public static readonly DependencyProperty DisplayColumnHeadersProperty =
            DependencyProperty.Register("DisplayColumnHeaders", typeof(bool), typeof(PathPresetsBrowserView),
                new PropertyMetadata(false));

        public bool DisplayColumnHeaders
        {
            // The wrapper only forwards to GetValue and SetValue; bindings and styles set the
            // dependency property directly and skip it, so logic added here would not always run.
            get
            {
                return (bool)GetValue(DisplayColumnHeadersProperty);
            }
            set
            {
                SetValue(DisplayColumnHeadersProperty, value);
            }
        }

        public PathPresetsBrowserView()
        {
            InitializeComponent();
        }
    }
}
