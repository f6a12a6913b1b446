/*
 * Code-behind for a selectable configuration control. It requests selection when its background
 * button is clicked, and reruns selection when its data context changes. IsSelected, TrySelect and
 * TryDeselect come from the SelectionContentControl base.
 */
using System.Windows;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.FrontPanel.IOSetup
{
    /// <summary>
    /// Interaction logic for CellularConfigControl.xaml
    /// </summary>
    public partial class CellularConfigControl : SelectionContentControl
    {
        public CellularConfigControl()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            TryReselect();
        }

        private void TryReselect()
        {
            if (!IsSelected)
                return;

            // Deselects and then selects again, so an already selected control goes through
            // selection anew for its new data context; an unselected control is left unchanged.
            TryDeselect();
            TrySelect();
        }

        private void BackgroundButton_OnClick(object sender, RoutedEventArgs e)
        {
            TrySelect();
        }
    }
}
