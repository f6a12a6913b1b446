/*
 * Code-behind for the solo channel input details control that only calls InitializeComponent to
 * build its XAML content.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Media.Media3D;
using System.Windows.Media.TextFormatting;

namespace PRIRORA.ChannelView.Controls.Live.DetailsWindow
{
	/// <summary>
	/// Interaktionslogik für SoloChannelInputDetailsControl.xaml
	/// </summary>
	public partial class SoloChannelInputDetailsControl
	{
		public SoloChannelInputDetailsControl()
		{
			this.InitializeComponent();
		}
	}
}
