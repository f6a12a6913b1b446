/*
 * Constructs a user control whose content and behaviour come from its XAML; the code-behind only
 * runs the generated initialisation and declares no fields or handlers.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

using PRIRORA.GUIFramework.Assigner;
using PRIRORA.GUIFramework.Assigner.Meters;
using PRIRORA.GUIUtils;
using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.Controls
{
	/// <summary>
	/// Interaction logic for ReverbDegenControl.xaml
	/// </summary>
	public partial class ReverbDegenControl : UserControl
	{
		//**************************************************************************
		//* Constructors
		//**************************************************************************
		#region Constructors

		public ReverbDegenControl( )
		{
			// Builds the XAML element tree and connects its named elements, which are unusable
			// before this call.
			InitializeComponent( );
		}
		#endregion
	}
}
