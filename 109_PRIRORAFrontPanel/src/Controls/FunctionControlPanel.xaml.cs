/*
 * Code-behind for a user control whose constructor only loads its XAML-defined layout; it keeps no
 * state and handles no events of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

using PRIRORA.GUIUtils;

namespace PRIRORA.FrontPanel.Controls
{
	/// <summary>
	/// Interaction logic for FunctionControlPanel.xaml
	/// </summary>
	public partial class FunctionControlPanel : UserControl
	{
		//**************************************************************************
		//* Constructors
		//**************************************************************************
		#region Constructors

		public FunctionControlPanel( )
		{
			// Loads and connects the XAML content, which must happen before any named element is
			// used.
			InitializeComponent( );
		}

		#endregion
	}
}
