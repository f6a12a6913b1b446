/*
 * Code-behind for the input source selection view that adds no behaviour; its constructor only
 * builds the XAML-declared elements.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media.Effects;
using System.Windows.Media.Media3D;
using System.Windows.Media.TextFormatting;
using PRIRORA.GUIFramework.Assigner;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.ChannelView.Controls.Live.DetailsWindow
{
	[SuppressMessage("ReSharper", "UnusedMember.Global")]
	public partial class InputSourceSelectionView
	{
		public InputSourceSelectionView()
		{
			InitializeComponent();
		}
	}
}
