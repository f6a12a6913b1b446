/*
 * Defines a column control that shows or hides itself to follow an LED's state. It also exposes a
 * Boolean SetIn dependency property that can be set or bound.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Markup;

using PRIRORA.GUIUtils;
using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.Controls
{
	/// <summary>
	/// Interaction logic for MasterDetailsColumn.xaml
	/// </summary>
	public partial class MasterDetailsColumn : UserControl
	{
		/// <summary>
		/// Registered with a default of false; the wrapper below only reads and writes this value
		/// store, so bindings, styles and code see the same value.
		/// </summary>
		public static readonly DependencyProperty SetInProperty = DependencyProperty.Register( "SetIn",
			typeof( Boolean ), typeof( MasterDetailsColumn ),
			new UIPropertyMetadata( false ) );

		public Boolean SetIn
		{
			get { return (Boolean) GetValue( SetInProperty ); }
			set { SetValue( SetInProperty, value ); }
		}

		//**************************************************************************
		//* Constructors
		//**************************************************************************
		#region Constructors

		public MasterDetailsColumn( )
		{
			InitializeComponent( );
		}

		#endregion
		//**************************************************************************
		//* Event Handlers
		//**************************************************************************
		#region Event Handlers

		private void InvisibleLed_LedStateChanged( object sender, RoutedEventArgs e )
		{
			// An on LED makes the column visible. Hidden, unlike Collapsed, keeps the column's
			// layout space while it is invisible, so neighbouring elements do not shift.
			Visibility = ( m_visibilityLed.LedState == true ) ? Visibility.Visible : Visibility.Hidden;
		}

		#endregion
	}
}
