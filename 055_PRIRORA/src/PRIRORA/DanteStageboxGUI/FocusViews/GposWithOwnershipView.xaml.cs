/*
 * Tracks the item the user selects in this view and exposes it through the bindable CurrentGpoVm
 * property. When a SelectionContentControl raises an IsSelectedChanged event and its data context
 * is an IGpoVm, that item becomes current. Its GpoNumber is remembered so that later events for
 * the same number do not reassign the property.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.DanteStageboxGUI.FocusViews
{
    /// <summary>
    /// Interaction logic for GposWithOwnershipView.xaml
    /// </summary>
    public partial class GposWithOwnershipView : UserControl
    {
        public static readonly DependencyProperty CurrentGpoVmProperty = DependencyProperty.Register(
            "CurrentGpoVm", typeof( IGpoVm ), typeof( GposWithOwnershipView ), new PropertyMetadata( null ) );

        /// <summary>
        /// Starts at 0, so an item whose GpoNumber is 0 is not taken up until an item with another
        /// number has been selected first.
        /// </summary>
        private int CurrentGpo { get; set; }

        public IGpoVm CurrentGpoVm
        {
            get => ( IGpoVm )GetValue( CurrentGpoVmProperty );
            set => SetValue( CurrentGpoVmProperty, value );
        }

        #region Constructor(s)

        public GposWithOwnershipView()
        {
            InitializeComponent();
        }

        #endregion Constructor(s)

        #region Event Handling

        private void SelectionContentControl_OnIsSelectedChanged( object sender, RoutedEventArgs e )
        {
            if (	(e.OriginalSource is SelectionContentControl selectionContentControl)
                 && (selectionContentControl.DataContext is IGpoVm gpoVm)
                 && (gpoVm.GpoNumber != CurrentGpo) )
            {
                CurrentGpoVm = gpoVm;
                CurrentGpo   = gpoVm.GpoNumber;
            }
        }

        #endregion Event Handling
    }
}
