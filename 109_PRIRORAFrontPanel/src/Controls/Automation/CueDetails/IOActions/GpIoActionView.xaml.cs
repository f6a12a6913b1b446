/*
 * Code-behind for the GPIO action view, whose button clicks edit per-line settings on the actions
 * list view model. Each handler takes the list view model from the DataContext's
 * GpIoActionViewModel and the item from the clicked element's DataContext. It returns silently
 * unless both are of the expected input or output types, then turns the item's 1-based Number into
 * a 0-based array index. The handler updates the view-model array first and then copies the value
 * into the item's RouteIn or State, which keeps the two in step.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.FrontPanel.Data.Automation.CueDetails.IOActions;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.ViewModel.CueAutomation;

namespace PRIRORA.FrontPanel.Controls.Automation.CueDetails.IOActions
{
    public partial class GpIoActionView
    {
        public GpIoActionView()
        {
            InitializeComponent();
        }

        private void Input_InButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Both casts use as, so a list or item of the wrong type gives null and the click is
            // ignored.
            AutomationInputActionsListViewModel viewModel = (DataContext as GpIoActionViewModel)?.ActionsViewModel as AutomationInputActionsListViewModel;
            GpInputActionItemViewModel itemViewModel = (sender as FrameworkElement)?.DataContext as GpInputActionItemViewModel;
            if (viewModel != null && itemViewModel != null)
            {
                // Number is 1-based, so item 1 toggles element 0, and Number must be at least 1
                // for the index to be in range.
                viewModel.SelectedActionGpiInOut[itemViewModel.Number - 1] = !viewModel.SelectedActionGpiInOut[itemViewModel.Number - 1];
                // The item mirrors the array value after the toggle, so the button shows the
                // stored routing.
                itemViewModel.RouteIn = viewModel.SelectedActionGpiInOut[itemViewModel.Number - 1];
            }
        }

        private void Input_ModeButton_OnClick(object sender, RoutedEventArgs e)
        {
            AutomationInputActionsListViewModel viewModel = (DataContext as GpIoActionViewModel)?.ActionsViewModel as AutomationInputActionsListViewModel;
            GpInputActionItemViewModel itemViewModel = (sender as FrameworkElement)?.DataContext as GpInputActionItemViewModel;
            if (viewModel != null && itemViewModel != null)
            {
                int index = itemViewModel.Number - 1;

                // Input mode alternates between SetLow and SetHigh; any other state starts at
                // SetLow.
                switch (viewModel.SelectedActionGpiMode[index])
                {
                    case Gpi.State.SetLow:
                        viewModel.SelectedActionGpiMode[index] = Gpi.State.SetHigh;
                        break;
                    case Gpi.State.SetHigh:
                        viewModel.SelectedActionGpiMode[index] = Gpi.State.SetLow;
                        break;
                    default:
                        viewModel.SelectedActionGpiMode[index] = Gpi.State.SetLow;
                        break;
                }
                // Copies the new mode back to the item so its displayed State matches the array.
                itemViewModel.State = viewModel.SelectedActionGpiMode[index];
            }
        }

        private void Output_InButton_OnClick(object sender, RoutedEventArgs e)
        {
            AutomationOutputActionsListViewModel viewModel = (DataContext as GpIoActionViewModel)?.ActionsViewModel as AutomationOutputActionsListViewModel;
            GpOutputActionItemViewModel itemViewModel = (sender as FrameworkElement)?.DataContext as GpOutputActionItemViewModel;
            if (viewModel != null && itemViewModel != null)
            {
                // Same toggle as the input handler, but against the output list view model's
                // array.
                viewModel.SelectedActionGpiInOut[itemViewModel.Number - 1] = !viewModel.SelectedActionGpiInOut[itemViewModel.Number - 1];
                itemViewModel.RouteIn = viewModel.SelectedActionGpiInOut[itemViewModel.Number - 1];
            }
        }

        private void Output_ModeButton_OnClick(object sender, RoutedEventArgs e)
        {
            AutomationOutputActionsListViewModel viewModel = (DataContext as GpIoActionViewModel)?.ActionsViewModel as AutomationOutputActionsListViewModel;
            GpOutputActionItemViewModel itemViewModel = (sender as FrameworkElement)?.DataContext as GpOutputActionItemViewModel;
            if (viewModel != null && itemViewModel != null)
            {
                int index = itemViewModel.Number - 1;

                // Output mode cycles Raised, FlashingLowFirst, FlashingHighFirst, Lowered and back
                // to Raised, and any other state restarts at Raised; three clicks from Lowered
                // give Raised, then FlashingLowFirst, then FlashingHighFirst.
                switch (viewModel.SelectedActionGpoMode[index])
                {
                    case Gpo.State.Raised:
                        viewModel.SelectedActionGpoMode[index] = Gpo.State.FlashingLowFirst;
                        break;
                    case Gpo.State.Lowered:
                        viewModel.SelectedActionGpoMode[index] = Gpo.State.Raised;
                        break;
                    case Gpo.State.FlashingHighFirst:
                        viewModel.SelectedActionGpoMode[index] = Gpo.State.Lowered;
                        break;
                    case Gpo.State.FlashingLowFirst:
                        viewModel.SelectedActionGpoMode[index] = Gpo.State.FlashingHighFirst;
                        break;
                    default:
                        viewModel.SelectedActionGpoMode[index] = Gpo.State.Raised;
                        break;
                }
                itemViewModel.State = viewModel.SelectedActionGpoMode[index];
            }
        }
        private void Output_TestButton_OnClick(object sender, RoutedEventArgs e)
        {
            AutomationOutputActionsListViewModel viewModel = (DataContext as GpIoActionViewModel)?.ActionsViewModel as AutomationOutputActionsListViewModel;
            GpOutputActionItemViewModel itemViewModel = (sender as FrameworkElement)?.DataContext as GpOutputActionItemViewModel;
            if (viewModel != null && itemViewModel != null)
            {
                // Tests with the item's State instead of the array entry; the two agree after a
                // mode click because the mode handler copies one into the other.
                viewModel.TestGpiOutput(itemViewModel.Number - 1, itemViewModel.State);
            }
        }
    }
}
