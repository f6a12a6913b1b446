/*
 * Code-behind that only loads the input details control's XAML content through
 * InitializeComponent, so the control's behaviour comes from the markup.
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
using PRIRORA.GUIFramework.Assigner;

namespace PRIRORA.ChannelView.Controls.Live.DetailsWindow
{
	/// <summary>
	/// Interaktionslogik für InputDetailsControl.xaml
	/// </summary>
	public partial class InputDetailsControl
	{
		public InputDetailsControl()
		{
			this.InitializeComponent();
		}
	}
}
