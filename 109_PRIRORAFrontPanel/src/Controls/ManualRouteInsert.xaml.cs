/*
 * Constructs a user control whose visual content and behaviour come entirely from its XAML; the
 * code-behind holds no state and defines no handlers.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Threading;


using PRIRORA.GUIFramework.Assigner;
using PRIRORA.GUIFramework.Assigner.Meters;
using PRIRORA.GUIUtils;
using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.Controls
{
	/// <summary>
	/// Interaction logic for ManualRouteInsert.xaml
	/// </summary>
	public partial class ManualRouteInsert : UserControl
	{
		//**************************************************************************
		//* Constructors
		//**************************************************************************
		#region Constructors

		public ManualRouteInsert( )
		{
			// Builds the XAML-declared elements and connects them; these elements are not
			// available before this call.
			InitializeComponent( );
		}

		#endregion
	}
}
