/*
 * Handles drag-and-drop and presses for a panel of layer bank selection controls. The constructor
 * builds two drop commands that share one execute handler, ExecuteDropLayerBank, but check
 * different conditions first. One needs the source and target to be in the same drag-drop group,
 * and the other needs their view models to have different Regular values. Both commands are
 * dependency properties so markup can bind to them. Mouse and touch presses on a bank control call
 * the bank view model's Selected.SendPress.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using PRIRORA.ViewModel.LayerManager;
using PRIRORA.WpfCustomControls;
using PRIRORA.WpfCustomControls.PriroraDragDrop;

namespace PRIRORA.FrontPanel.Controls.LayerManager
{
    /// <summary>
    /// Interaction logic for LayerBankCollectionPanel.xaml
    /// </summary>
    public partial class LayerBankCollectionPanel
    {
        public LayerBankCollectionPanel()
        {
            InitializeComponent();

            // Both commands end in the same SetBank call, and only the check made before a drop
            // differs.
            SourceToDestinationLayerBankDropCommand = new DropCommand(ExecuteDropLayerBank, CanExecuteDropLayerBank);
            LayerBankSideSwapCommand = new DropCommand(ExecuteDropLayerBank, CanExecuteSideSwapLayerBank);
        }

        /// <summary>
        /// The default is null and the constructor sets each instance's command after
        /// InitializeComponent, so a binding first sees null and then gets the change notification.
        /// </summary>
        public static readonly DependencyProperty SourceToDestinationLayerBankDropCommandProperty =
            DependencyProperty.Register("SourceToDestinationLayerBankDropCommand", typeof(DropCommand), typeof(LayerBankCollectionPanel), new PropertyMetadata(null));
        public static readonly DependencyProperty LayerBankSideSwapCommandProperty =
            DependencyProperty.Register("LayerBankSideSwapCommand", typeof(DropCommand), typeof(LayerBankCollectionPanel), new PropertyMetadata(null));

        public DropCommand SourceToDestinationLayerBankDropCommand
        {
            get => (DropCommand)GetValue(SourceToDestinationLayerBankDropCommandProperty);
            set => SetValue(SourceToDestinationLayerBankDropCommandProperty, value);
        }

        public DropCommand LayerBankSideSwapCommand
        {
            get => (DropCommand) GetValue(LayerBankSideSwapCommandProperty);
            set => SetValue(LayerBankSideSwapCommandProperty, value);
        }

        private void LayerBankSelectionControl_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            ProcessPreviewDown(sender);
        }

        private void LayerBankSelectionControl_OnPreviewTouchDown(object sender, TouchEventArgs e)
        {
            ProcessPreviewDown(sender);
        }

        /// <summary>
        /// Mouse and touch handlers share this method so both inputs press the same way. A sender
        /// that is not a SelectionContentControl, or whose DataContext is not a
        /// LayerBankBaseViewModel, is ignored without error.
        /// </summary>
        private static void ProcessPreviewDown(object sender)
        {
            var control = sender as SelectionContentControl;

            if (control == null)
            {
                return;
            }

            var vm = control.DataContext as LayerBankBaseViewModel;

            if (vm == null)
            {
                return;
            }

            vm.Selected.SendPress();
        }

        private static bool CanExecuteDropLayerBank(object sender, DropCommandArgs commandArgs)
        {
            var result = false;


            var sourceBankSelectionControl = commandArgs.DragSource as SelectionContentControl;
            var destBankSelectionControl = commandArgs.DropTarget as SelectionContentControl;
            if (sourceBankSelectionControl == null || destBankSelectionControl == null)
            {
                return result;
            }


            // A drop is allowed only within one drag-drop group, so controls from different groups
            // are refused.
            if (sourceBankSelectionControl.GetDragDropGroup() == destBankSelectionControl.GetDragDropGroup())
            {
                result = true;
            }

            return result;
        }

        private static bool CanExecuteSideSwapLayerBank(object sender, DropCommandArgs commandArgs)
        {
            var result = false;


            var sourceBankSelectionControl = commandArgs.DragSource as SelectionContentControl;
            var destBankSelectionControl = commandArgs.DropTarget as SelectionContentControl;
            if (sourceBankSelectionControl == null || destBankSelectionControl == null)
            {
                return result;
            }


            var sourceVm = sourceBankSelectionControl.DataContext as LayerBankBaseViewModel;
            var destVm = destBankSelectionControl.DataContext as LayerBankBaseViewModel;

            if (sourceVm == null || destVm == null)
            {
                return result;
            }

            // A swap is allowed only when the two banks differ in Regular, so dropping a bank onto
            // one with an equal Regular value returns false.
            if (sourceVm.Regular != destVm.Regular)
            {
                result = true;
            }

            return result;
        }

        private static void ExecuteDropLayerBank(object sender, DropCommandArgs commandArgs)
        {
            // These casts are only to FrameworkElement, so this method does not itself require
            // SelectionContentControl; that check is done only in the can-execute handlers.
            var sourceBankControl = commandArgs.DragSource as FrameworkElement;
            var destBankControl = commandArgs.DropTarget as FrameworkElement;
            if(sourceBankControl == null || destBankControl == null)
            {
                return;
            }

            var sourceVm = sourceBankControl.DataContext as LayerBankBaseViewModel;
            var destVm = destBankControl.DataContext as LayerBankBaseViewModel;

            if(sourceVm == null || destVm == null)
            {
                return;
            }

            // The collection view model comes in as the source's drop command parameter, and
            // without it the drop does nothing.
            var layerBankViewModel = commandArgs.SourceDropCommandParameter as LayerBankCollectionViewModel;

            if (layerBankViewModel == null)
            {
                return;
            }

            var destBank = destVm.Regular;
            // SetBank receives the dragged bank's Regular value first and the target bank's
            // Regular value second.
            layerBankViewModel.SetBank(sourceVm.Regular, destBank);
        }
    }
}
