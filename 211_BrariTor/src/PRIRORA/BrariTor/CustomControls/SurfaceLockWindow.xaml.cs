/*
 * A modal lock dialog, owned by the main window, that is unlocked by pressing its three key
 * buttons. A press on the background shows the keys and turns the background's drop shadow red for
 * five seconds. Each key press unchecks that key and turns the shadow white at full opacity. Once
 * all three keys are unchecked, ResponseCallback is raised with a Cancel response for the stored
 * DisplayData. A five-second dispatcher timer, started by the first key of a sequence, rechecks
 * all keys and returns the window to Idle.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes.DirectData;
using PRIRORA.Severity;
using PRIRORA.WpfCustomControls;
using DisplayData = PRIRORA.NetworkTypes.DirectData.DisplayData;

namespace PRIRORA.BrariTor.CustomControls
{
	public partial class SurfaceLockWindow : IDialogWindow
	{
		/// <summary>
		/// Duration in milliseconds of each shadow color or opacity transition.
		/// </summary>
		private const int AnimationTransitionInterval = 500;
		private const int PadlockTimeout = 3000;
		/// <summary>
		/// Star weights of the key cells, set against the 1-star gaps around and between them.
		/// </summary>
		private const double SmallWindowButtonSpan = 2.5;
		private const double MainWindowButtonSpan = 4.5;
		private const double DefaultEffectOpacity = 0.5;

		/// <summary>
		/// Idle is the only state in which a background press starts the red effect and its reset
		/// timer. KeyPressed lasts until ResetKeyButtons runs.
		/// </summary>
		private enum LockState
		{
			Idle,
			KeyPressed,
			BackgroundPressed,
		}

		private DisplayData currentDisplayData;
		private LockState lockState;
		/// <summary>
		/// These fields track the shadow's target values, so that AnimateEffect knows where each
		/// animation starts.
		/// </summary>
		private Color effectColor;
		private double effectOpacity;
		public event EventHandler<DialogResponseDataEventArgs> ResponseCallback;

		private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("SurfaceLockWindow", true);
		/// <summary>
		/// InitializeEffect must run before any click handler, because AnimateEffect uses the
		/// background button's Effect.
		/// </summary>
		public SurfaceLockWindow(DisplayData displayData, bool smallWindow)
		{
			InitializeComponent();

			Owner = Application.Current.MainWindow;

			Update(displayData);
			InitializeEffect();
			DefineGridLayout(smallWindow ? SmallWindowButtonSpan : MainWindowButtonSpan);
			ApplyKeyButtonStyles(smallWindow);
		}

		/// <summary>
		/// Key 1 gets the left style and keys 2 and 3 get the right style. Any exception is only
		/// logged, and the default styles stay in place.
		/// </summary>
		private void ApplyKeyButtonStyles(bool smallWindow)
		{
			try
			{
				if (smallWindow)
				{
					m_keyButton1.Style = Resources["LightLKeyButtonStyle"] as Style;
					m_keyButton3.Style = Resources["LightRKeyButtonStyle"] as Style;
					m_keyButton2.Style = Resources["LightRKeyButtonStyle"] as Style;
				}
				else
				{
					m_keyButton1.Style = Resources["LKeyButtonStyle"] as Style;
					m_keyButton3.Style = Resources["RKeyButtonStyle"] as Style;
					m_keyButton2.Style = Resources["RKeyButtonStyle"] as Style;
				}
			}
			catch (Exception)
			{
				s_trace.TraceEvent(TraceEventType.Error, 0, "ApplyKeyButtonStyles: could not apply styles to keys");
			}
		}

		/// <summary>
		/// Builds a 5x5 grid that alternates 1-star gaps with button cells. With span 2.5 the total
		/// is 8 stars, so each button cell gets 2.5/8 = 31.25% of the width or height. With span
		/// 4.5 it is 4.5/12 = 37.5%.
		/// </summary>
		private void DefineGridLayout(double buttonSpan)
		{
			// define the columns
			m_rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Star) });
			m_rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(buttonSpan, GridUnitType.Star) });
			m_rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Star) });
			m_rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(buttonSpan, GridUnitType.Star) });
			m_rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Star) });

			// define the rows
			m_rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1.0, GridUnitType.Star) });
			m_rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(buttonSpan, GridUnitType.Star) });
			m_rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1.0, GridUnitType.Star) });
			m_rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(buttonSpan, GridUnitType.Star) });
			m_rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1.0, GridUnitType.Star) });
		}

		/// <summary>
		/// Only stores the data. Its DataId is used in the Cancel response.
		/// </summary>
		public void Update(DisplayData data)
		{
			try
			{
				currentDisplayData = data;
			}
			catch (Exception e)
			{
				s_trace.TraceEvent(TraceEventType.Error, 0, "Update threw: {0}", e);
			}
		}

		/// <summary>
		/// Blocks until the dialog closes. It logs and returns null if ShowDialog throws.
		/// </summary>
		public bool? ShowWindow()
		{
			try
			{
				return ShowDialog();
			}
			catch (Exception e)
			{
				s_trace.TraceEvent(TraceEventType.Error, 0, "ShowWindow threw: {0}", e);
			}

			return null;
		}

		public void CloseWindow()
		{
			Close();
		}

		private void OnButtonResponse(ResponseData response)
		{
			try
			{
				// The local copy keeps a handler that unsubscribes after the null check from
				// causing a null invoke. Exceptions thrown by subscribers are logged, not
				// propagated.
				var tempCallback = ResponseCallback;
				if (tempCallback != null)
				{
					tempCallback.Invoke(this, new DialogResponseDataEventArgs(response));
				}
			}
			catch (Exception ex)
			{
				s_trace.TraceEvent(TraceEventType.Error, 0, "OnButtonResponse threw: {0}", ex);
			}
		}

		private void m_screenBackgroundButton_OnClickOrTouch(object sender, RoutedEventArgs e)
		{
			s_trace.TraceEvent(TraceEventType.Information, 0, "ScreenBgndButton: got click or touch {0}", e);

			// While a key sequence or an earlier background press is active, no new timer starts.
			// The keys are still made visible.
			if (lockState == LockState.Idle)
			{
				lockState = LockState.BackgroundPressed;
				AnimateEffect(sender, Colors.Red, 1.0);

				// The timer is enabled at creation and stops itself on its first tick.
				var timer = new DispatcherTimer(TimeSpan.FromSeconds(5), DispatcherPriority.Normal, ResetBackgroundButton, Dispatcher) {IsEnabled = true};
			}

			// show all buttons
			m_keyButton1.Visibility = Visibility.Visible;
			m_keyButton2.Visibility = Visibility.Visible;
			m_keyButton3.Visibility = Visibility.Visible;
		}

		private void m_keyButton_OnClickOrTouch(object sender, RoutedEventArgs e)
		{
			s_trace.TraceEvent(TraceEventType.Information, 0, "KeyButton: got click or touch {0}", e);
			HandleKeyButton(sender);
		}

		/// <summary>
		/// Each property is animated only when its target changes, and it runs from the last target
		/// to the new one. For example, white/0.5 to red/1.0 animates both properties, but red/1.0
		/// to white/1.0 animates only the color.
		/// </summary>
		private void AnimateEffect(object element, Color color, double opacity)
		{
			if (color != effectColor)
			{
				var colorAnimation = new ColorAnimation(effectColor, color, TimeSpan.FromMilliseconds(AnimationTransitionInterval));
				effectColor = color;
				(element as UIElement).Effect.BeginAnimation(DropShadowEffect.ColorProperty, colorAnimation);
			}

			if (opacity != effectOpacity)
			{
				var opacityAnimation = new DoubleAnimation(effectOpacity, opacity, TimeSpan.FromMilliseconds(AnimationTransitionInterval));
				effectOpacity = opacity;
				(element as UIElement).Effect.BeginAnimation(DropShadowEffect.OpacityProperty, opacityAnimation);
			}
		}

		private void HandleKeyButton(object button)
		{
			// start the timer to reset the keys when this is the first key pressed
			if (m_keyButton1.Checked && m_keyButton3.Checked && m_keyButton2.Checked)
			{
				var timer = new DispatcherTimer(TimeSpan.FromSeconds(5), DispatcherPriority.Normal, ResetKeyButtons, Dispatcher) {IsEnabled = true};
			}


			((PriroraButton)button).Checked = false;

			lockState = LockState.KeyPressed;
			AnimateEffect(m_screenBackgroundButton, Colors.White, 1.0);



			// close if all buttons off
			if (!m_keyButton1.Checked && !m_keyButton2.Checked && !m_keyButton3.Checked)
			{
				OnButtonResponse(new ResponseData(currentDisplayData.DataId, ResponseType.Cancel, ""));
			}
		}

		/// <summary>
		/// Reverts the effect only if no key was pressed meanwhile. Otherwise ResetKeyButtons
		/// handles the reset.
		/// </summary>
		private void ResetBackgroundButton(object sender, EventArgs eventArgs)
		{
			try
			{
				UtilsLib.ThreadManager.AddAndSetDebugName("SurfaceLockWindow.ResetBackgroundButton");
				((DispatcherTimer)sender).Tick -= ResetBackgroundButton;
				((DispatcherTimer)sender).Stop();

				if (lockState == LockState.BackgroundPressed)
				{
					lockState = LockState.Idle;
					AnimateEffect(m_screenBackgroundButton, Colors.White, DefaultEffectOpacity);
				}
			}
			finally
			{
				UtilsLib.ThreadManager.ClearDebugName();
			}
		}

		/// <summary>
		/// Rechecks all keys five seconds after the first key press, so a sequence left unfinished
		/// starts over.
		/// </summary>
		private void ResetKeyButtons(object sender, EventArgs eventArgs)
		{
			try
			{
				UtilsLib.ThreadManager.AddAndSetDebugName("SurfaceLockWindow.ResetKetButtons");
				((DispatcherTimer)sender).Tick -= ResetKeyButtons;
				((DispatcherTimer)sender).Stop();

				// reset the keys
				m_keyButton1.Checked = true;
				m_keyButton3.Checked = true;
				m_keyButton2.Checked = true;
				AnimateEffect(m_screenBackgroundButton, Colors.White, DefaultEffectOpacity);
				lockState = LockState.Idle;
			}
			finally
			{
				UtilsLib.ThreadManager.ClearDebugName();
			}
		}

		private void InitializeEffect()
		{
			effectColor = Colors.White;
			effectOpacity = DefaultEffectOpacity;
			var dropShadowEffect = new DropShadowEffect { Color = effectColor, Opacity = effectOpacity, BlurRadius = 32, ShadowDepth = 0 };
			m_screenBackgroundButton.Effect = dropShadowEffect;
		}
	}
}
