/*
 * WPF user control code-behind that adds no logic beyond loading its XAML-defined content.
 */
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.Controls.Automation.CueDetails
{
	/// <summary>
	/// Interaction logic for CueOptionsControl.xaml
	/// </summary>
	public partial class CueOptionsControl : UserControl
	{
		#region Constructor

		public CueOptionsControl()
		{
			// Without this call the markup's child elements are never created and the control
			// stays empty.
			this.InitializeComponent();
		}

		#endregion
	}
}
