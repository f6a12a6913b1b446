/*
 * Extends RealRotaryEncoderView so that a left mouse press or a touch on the view forwards a press
 * to the view model held in SelectViewModel. Both handlers are attached in the constructor to
 * preview events, so they run while the event tunnels, before child elements see it. When no view
 * model is set, the press is ignored.
 */
using System.Windows;
using System.Windows.Input;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.GUIFramework.Assigner
{
	public class SelectableRealRotaryEncoderView : RealRotaryEncoderView
	{
		public SelectableRealRotaryEncoderView()
		{
            PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
            PreviewTouchDown += OnPreviewTouchDown;
		}

		public static readonly DependencyProperty SelectViewModelProperty =
			DependencyProperty.Register(nameof(SelectViewModel), typeof (LedSwitchAssignerControlViewModel), typeof (SelectableRealRotaryEncoderView));
		public LedSwitchAssignerControlViewModel SelectViewModel
		{
			get => (LedSwitchAssignerControlViewModel) GetValue(SelectViewModelProperty);
			set => SetValue(SelectViewModelProperty, value);
		}

        private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
			// The event is not marked handled, so the encoder's normal mouse handling still
			// follows.
			SelectViewModel?.SendPress();
        }

        private void OnPreviewTouchDown(object sender, TouchEventArgs e)
        {
            SelectViewModel?.SendPress();
        }
    }
}
