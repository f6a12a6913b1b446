/*
 * Mirrors four LED indicators in a legend by highlighting the matching top, left or right button
 * background or knob fill. Each LED has one handler for its on/off state and one for its validity,
 * and both apply the same test. Whichever property changes last, the highlight therefore matches
 * the LED's current combined state rather than just the last event. The highlight brush is read
 * once from application resources when the control is created.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.Controls
{
	/// <summary>
	/// Interaction logic for FunctionPanelLegend.xaml
	/// </summary>
	public partial class FunctionPanelLegend : UserControl
	{
		private Thickness NORMAL_THICKNESS    = new Thickness( 1 );
		private Thickness HIGHLIGHT_THICKNESS = new Thickness( 2 );

		/// <summary>
		/// Field initializers run before the constructor, so Application.Current must already hold
		/// these resources: FindResource throws on a missing key. The `as` casts give null if a
		/// resource exists but has a different brush type.
		/// </summary>
		private LinearGradientBrush NORMAL_BRUSH    = Application.Current.FindResource( "SmallBorderBrush" ) as LinearGradientBrush;
		/// <summary>
		/// Cast to SolidColorBrush, so a resource of any other brush type leaves this null, and
		/// highlighted elements then draw with no brush.
		/// </summary>
		private Brush               HIGHLIGHT_BRUSH = Application.Current.FindResource( "LegendHighlightBrush" ) as SolidColorBrush;

		//**************************************************************************
		//* Constructors
		//**************************************************************************
		#region Constructors

		public FunctionPanelLegend( )
		{
			InitializeComponent( );
		}

		#endregion
		//**************************************************************************
		//* Event Handlers
		//**************************************************************************
		#region Event Handlers

		private void m_topLed_LedStateChanged( object sender, RoutedEventArgs e )
		{
			// The button lights only when the LED is on and its output is valid. An on LED with
			// invalid output still clears the background to transparent.
			if ( m_topLed.LedState && m_topLed.OutputValid == OutputValidity.OutputValid )
			{
				m_topButton.Background = HIGHLIGHT_BRUSH;
			}
			else
			{
				m_topButton.Background = Brushes.Transparent;
			}
		}

		private void m_knobLed_LedStateChanged( object sender, RoutedEventArgs e )
		{
			// The knob adds a third condition, valid input, to the two the buttons use. For
			// example, an LED that is on with valid output but invalid input leaves the fill
			// transparent.
			if ( m_knobLed.LedState && m_knobLed.OutputValid == OutputValidity.OutputValid && 
				m_knobLed.InputValid == InputValidity.InputValid)
		{
				m_knob.Fill = HIGHLIGHT_BRUSH;
			}
			else
			{
				m_knob.Fill = Brushes.Transparent;
			}
		}

		private void m_leftLed_LedStateChanged( object sender, RoutedEventArgs e )
		{
			if ( m_leftLed.LedState && m_leftLed.OutputValid == OutputValidity.OutputValid )
			{
				m_leftButton.Background = HIGHLIGHT_BRUSH;
			}
			else
			{
				m_leftButton.Background = Brushes.Transparent;
			}
		}

		private void m_rightLed_LedStateChanged( object sender, RoutedEventArgs e )
		{
			if ( m_rightLed.LedState && m_rightLed.OutputValid == OutputValidity.OutputValid )
			{
				m_rightButton.Background = HIGHLIGHT_BRUSH;
			}
			else
			{
				m_rightButton.Background = Brushes.Transparent;
			}
		}

		/// <summary>
		/// Repeats the knob test so a change in input validity alone updates the fill. Only the
		/// knob has this handler because only the knob's test reads InputValid.
		/// </summary>
		private void m_knobLed_InputValidStateChanged( object sender, RoutedEventArgs e )
		{
			if ( m_knobLed.LedState && m_knobLed.OutputValid == OutputValidity.OutputValid &&
				m_knobLed.InputValid == InputValidity.InputValid )
			{
				m_knob.Fill = HIGHLIGHT_BRUSH;
			}
			else
			{
				m_knob.Fill = Brushes.Transparent;
			}
		}

		/// <summary>
		/// Recomputes the left button from the current LED state, so a change in output validity
		/// alone can light it or clear it.
		/// </summary>
		private void m_leftLed_OutputValidStateChanged( object sender, RoutedEventArgs e )
		{
			if ( m_leftLed.LedState && m_leftLed.OutputValid == OutputValidity.OutputValid )
			{
				m_leftButton.Background = HIGHLIGHT_BRUSH;
			}
			else
			{
				m_leftButton.Background = Brushes.Transparent;
			}
		}

		/// <summary>
		/// Same test as the state handler for the top button, run when output validity changes.
		/// </summary>
		private void m_topLed_OutputValidStateChanged( object sender, RoutedEventArgs e )
		{
			if ( m_topLed.LedState && m_topLed.OutputValid == OutputValidity.OutputValid )
			{
				m_topButton.Background = HIGHLIGHT_BRUSH;
			}
			else
			{
				m_topButton.Background = Brushes.Transparent;
			}
		}

		/// <summary>
		/// Output validity is one of the three knob conditions, so a change here can turn the fill
		/// on or off.
		/// </summary>
		private void m_knobLed_OutputValidStateChanged( object sender, RoutedEventArgs e )
		{
			if ( m_knobLed.LedState && m_knobLed.OutputValid == OutputValidity.OutputValid &&
				m_knobLed.InputValid == InputValidity.InputValid )
			{
				m_knob.Fill = HIGHLIGHT_BRUSH;
			}
			else
			{
				m_knob.Fill = Brushes.Transparent;
			}
		}

		/// <summary>
		/// Same test as the right button's state handler, run when output validity changes.
		/// </summary>
		private void m_rightLed_OutputValidStateChanged( object sender, RoutedEventArgs e )
		{
			if ( m_rightLed.LedState && m_rightLed.OutputValid == OutputValidity.OutputValid )
			{
				m_rightButton.Background = HIGHLIGHT_BRUSH;
			}
			else
			{
				m_rightButton.Background = Brushes.Transparent;
			}
		}

		#endregion
	}
}
