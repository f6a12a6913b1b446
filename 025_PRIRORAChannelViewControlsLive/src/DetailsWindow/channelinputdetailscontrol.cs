/*
 * Code-behind with no logic of its own; the constructor only builds the XAML-defined content of
 * the channel input details control.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Media3D;
using System.Windows.Media.TextFormatting;
using System.Windows.Shell;

namespace PRIRORA.ChannelView.Controls.Live.DetailsWindow
{
	/// <summary>
	/// Interaktionslogik für ChannelInputDetailsControl.xaml
	/// </summary>
	public partial class ChannelInputDetailsControl
	{
		public ChannelInputDetailsControl()
		{
			this.InitializeComponent();
		}
	}
}
