/*
 * Code-behind for the solo channel direct input parameters view; the constructor only loads the
 * XAML layout, and all content and bindings are defined there.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;
using System.Windows.Media.Media3D;
using System.Windows.Media.TextFormatting;

namespace PRIRORA.ChannelView.Controls.Live.DetailsWindow
{
	/// <summary>
	/// Interaktionslogik für SoloChannelDirectInputParametersView.xaml
	/// </summary>
	[SuppressMessage("ReSharper", "UnusedMember.Global")]
	public partial class SoloChannelDirectInputParametersView
	{
		public SoloChannelDirectInputParametersView()
		{
			this.InitializeComponent();
		}
	}
}
