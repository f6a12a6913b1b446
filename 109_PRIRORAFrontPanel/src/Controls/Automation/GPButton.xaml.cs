/*
 * A WPF user control that shows one of four indicator elements chosen by an integer Mode, carries
 * a boolean GPStatus, and re-raises a click from inside itself as its own bubbling Click routed
 * event. Setting Mode runs a static change callback, which makes only the matching indicator
 * visible and hides the other three. Values outside the GP.Mode constants hide all four. The
 * GP.Mode constants supply the numbers the switch compares against.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.Controls.Automation
{
	/// <summary>
	/// Interaction logic for GPButton.xaml
	/// </summary>
	public partial class GPButton : UserControl
	{
		public GPButton()
		{
			InitializeComponent();
		}
		
		#region Dependency Properties

		/// <summary>
		/// GPStatus defaults to false and registers no change callback, so nothing in this class
		/// reacts when it changes.
		/// </summary>
		public static readonly DependencyProperty GPStatusProperty = DependencyProperty.Register(
            "GPStatus", 
            typeof(bool), 
            typeof(GPButton), 
            new UIPropertyMetadata(false));
		
        public bool GPStatus
		{
			get { return (bool)GetValue(GPStatusProperty); }
			set { SetValue(GPStatusProperty, value); }
		}

		/// <summary>
		/// The callback runs only when the value changes. At the default of 0 it has not run, so
		/// the indicators keep whatever visibility they start with.
		/// </summary>
		public static readonly DependencyProperty ModeProperty = DependencyProperty.Register(
            "Mode",
            typeof(int), 
            typeof(GPButton),
            new UIPropertyMetadata(0, OnModePropertyChanged));

		
		/// <summary>
		/// Reads the new value back through the Mode property rather than from e.NewValue, which
		/// gives the same number here. For example, setting Mode to 3 leaves only m_high visible.
		/// </summary>
		static void OnModePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
		{
			GPButton gpbutton = (GPButton)source;

			switch (gpbutton.Mode)
			{
				case GP.Mode.RISE:
					gpbutton.m_rise.Visibility = Visibility.Visible;
					gpbutton.m_fall.Visibility = Visibility.Hidden;
					gpbutton.m_high.Visibility = Visibility.Hidden;
					gpbutton.m_low.Visibility = Visibility.Hidden;
					break;
				case GP.Mode.FALL:
					gpbutton.m_rise.Visibility = Visibility.Hidden;
					gpbutton.m_fall.Visibility = Visibility.Visible;
					gpbutton.m_high.Visibility = Visibility.Hidden;
					gpbutton.m_low.Visibility = Visibility.Hidden;
					break;
                case GP.Mode.HIGH:
                    gpbutton.m_rise.Visibility = Visibility.Hidden;
                    gpbutton.m_fall.Visibility = Visibility.Hidden;
                    gpbutton.m_high.Visibility = Visibility.Visible;
                    gpbutton.m_low.Visibility = Visibility.Hidden;
                    break;
                case GP.Mode.LOW:
                    gpbutton.m_rise.Visibility = Visibility.Hidden;
                    gpbutton.m_fall.Visibility = Visibility.Hidden;
                    gpbutton.m_high.Visibility = Visibility.Hidden;
                    gpbutton.m_low.Visibility = Visibility.Visible;
                    break;
                // Any other number, such as 0 or 5, hides all four indicators.
                default:
					gpbutton.m_rise.Visibility = Visibility.Hidden;
					gpbutton.m_fall.Visibility = Visibility.Hidden;
					gpbutton.m_high.Visibility = Visibility.Hidden;
					gpbutton.m_low.Visibility = Visibility.Hidden;
					break;
			}
		}

		public int Mode 
		{
			get { return (int)GetValue(ModeProperty); }
			set { SetValue(ModeProperty, value); }
		}

		/// <summary>
		/// Forwards the inner click as this control's own Click event.
		/// </summary>
		private void m_mode_Click(object sender, RoutedEventArgs e)
		{
			RaiseClickEvent();
		}

		#endregion

		#region Routed Events

		/// <summary>
		/// Bubble routing lets ancestor elements handle the event as GPButton.Click, not just
		/// handlers attached to the control itself.
		/// </summary>
		public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent(
			"Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(GPButton));

		public event RoutedEventHandler Click
		{
			add { AddHandler(ClickEvent, value); }
			remove { RemoveHandler(ClickEvent, value); }
		}

		void RaiseClickEvent()
		{
			RoutedEventArgs args = new RoutedEventArgs(ClickEvent);
			RaiseEvent(args);
		}

		#endregion
	}

	/// <summary>
	/// GP.Mode is a struct used only to hold int constants. Mode is a plain int property, so any
	/// int is accepted.
	/// </summary>
	public class GP
	{
		public struct Mode
		{
			public const int RISE = 1;
			public const int FALL = 2;
            public const int HIGH = 3;
            public const int LOW = 4;
        }
	}
}
