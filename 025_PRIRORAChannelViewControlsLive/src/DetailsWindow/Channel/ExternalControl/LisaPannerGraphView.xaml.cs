/*
 * Code-behind for a panner graph control that switches which side's controls a LisaViewModel shows
 * when a left or right thumb is released. Each release handler sets ShowRightControls on the
 * DataContext: false for the left thumb and true for the right. The touch handlers first check
 * ProcessUtil.ShouldHandleTouchEvents and ignore the release when it is false. Every handler does
 * nothing if the DataContext is not a LisaViewModel.
 */
using System.Windows.Controls;
using System.Windows.Input;
using JetBrains.Annotations;
using PRIRORA.ChannelView.ViewModels.Live.DetailsWindow.ExternalControl;
using PRIRORA.UtilsLib;

namespace PRIRORA.ChannelView.Controls.Live.DetailsWindow.Channel.ExternalControl
{
	/// <summary>
	/// Interaction logic for LisaPannerGraphView.xaml
	/// </summary>
	public partial class LisaPannerGraphView : UserControl
    {
        public LisaPannerGraphView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// UsedImplicitly tells JetBrains analyzers that the method is reached without a visible
        /// call, so it is not reported as unused.
        /// </summary>
        [UsedImplicitly]
        private void LeftThumbMouseUpHandler(object sender, MouseButtonEventArgs e)
        {
            if (!(DataContext is LisaViewModel viewModel))
                return;

            viewModel.ShowRightControls = false;
        }

        [UsedImplicitly]
        private void LeftThumbTouchUpHandler(object sender, TouchEventArgs e)
        {
            if (!ProcessUtil.ShouldHandleTouchEvents)
                return;

            if (!(DataContext is LisaViewModel viewModel))
                return;

            viewModel.ShowRightControls = false;
        }

		[UsedImplicitly]
		private void RightThumbMouseUpHandler(object sender, MouseButtonEventArgs e)
		{
			if (!(DataContext is LisaViewModel viewModel))
				return;

			viewModel.ShowRightControls = true;
		}

		[UsedImplicitly]
		private void RightThumbTouchUpHandler(object sender, TouchEventArgs e)
		{
			if (!ProcessUtil.ShouldHandleTouchEvents)
				return;

			if (!(DataContext is LisaViewModel viewModel))
				return;

			viewModel.ShowRightControls = true;
		}
	}
}
