/*
 * Constructs a user control whose layout is defined in XAML; the code-behind keeps no state of its
 * own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace PRIRORA.FrontPanel.Controls
{
	/// <summary>
	/// Interaction logic for ReverbDegenPanel.xaml
	/// </summary>
	public partial class ReverbDegenPanel : UserControl
	{
		//**************************************************************************
		//* Constructors
		//**************************************************************************
		#region Constructors

		public ReverbDegenPanel( )
		{
			// Loads and connects the XAML content for this panel.
			InitializeComponent( );
		}

		#endregion
	}
}
