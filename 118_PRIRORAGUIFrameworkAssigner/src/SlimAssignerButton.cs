/*
 * Mirrors a LedSwitchAssignerControlViewModel onto a SlimButton. When AcvmDataContext changes, the
 * button unsubscribes from the previous view model and subscribes to the new one. It then updates
 * its checked background brush on colour changes and its check state on LED state changes. Presses
 * are forwarded to the view model through the SendPress override.
 */
using System;
using System.Windows;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.GUIFramework.Assigner
{
	public class SlimAssignerButton : SlimButton
	{
		public SlimAssignerButton()
		{
		}

		public static readonly DependencyProperty AcvmDataContextProperty =
			DependencyProperty.Register(nameof(AcvmDataContext), typeof(LedSwitchAssignerControlViewModel), typeof(SlimAssignerButton), new UIPropertyMetadata(null, DataContextChanged));

		/// <summary>
		/// Holds the view model whose events are currently subscribed, so the handlers can still be
		/// removed from it after AcvmDataContext has been replaced.
		/// </summary>
		private LedSwitchAssignerControlViewModel _subscribedDataContext;

		public LedSwitchAssignerControlViewModel AcvmDataContext
		{
			get => (LedSwitchAssignerControlViewModel) GetValue(AcvmDataContextProperty);
			set => SetValue(AcvmDataContextProperty, value);
		}

		private static void DataContextChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
		{
			if (dependencyObject is SlimAssignerButton slimAssignerButton)
			{
				slimAssignerButton.OnDataContextChanged();
			}
		}

		protected virtual void OnDataContextChanged()
		{
			// Unsubscribing first stops a replaced view model from keeping this button alive and
			// driving it.
			if (_subscribedDataContext != null)
			{
				_subscribedDataContext.MainColourChanged -= OnMainColourChanged;
				_subscribedDataContext.BoolLedStateChanged -= OnBoolLedStateChanged;
			}
			_subscribedDataContext = AcvmDataContext;
			if (AcvmDataContext != null)
			{
				AcvmDataContext.MainColourChanged += OnMainColourChanged;
				AcvmDataContext.BoolLedStateChanged += OnBoolLedStateChanged;
			}
		}

		/// <summary>
		/// The brush and the check state change only when the view model raises an event, so
		/// assigning a view model does not apply its current colour or state.
		/// </summary>
		private void OnMainColourChanged(object sender, EventArgs args)
		{
			CheckedBackgroundBrush = GUIUtils.LedColourToFillBrushConverter
				.ConvertToGradientFillBrush(_subscribedDataContext.MainColour);
		}

		private void OnBoolLedStateChanged(object sender, EventArgs args)
		{
			SetCheckState(_subscribedDataContext.BoolLedState);
		}

		protected override void SendPress()
		{
			AcvmDataContext?.SendPress();
		}
	}
}
