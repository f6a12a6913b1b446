/*
 * Constructs a user control whose layout and behaviour are defined entirely in XAML; the
 * code-behind adds nothing else.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace PRIRORA.FrontPanel.Controls
{
	/// <summary>
	/// Interaction logic for MultiBandCompPanel.xaml
	/// </summary>
	public partial class MultiBandCompPanel : UserControl
	{
		//**************************************************************************
		//* Constructors
		//**************************************************************************
		#region Constructors

		public MultiBandCompPanel( )
		{
			// Loads and connects the XAML-declared elements for this panel.
			InitializeComponent( );
		}

		#endregion
	}
}
