/*
 * Code-behind for a view that only loads its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using PRIRORA.NetworkAuthentication;

namespace FrontPanel.Shared
{
	public partial class StreamFactoryRegistryTree
	{
		public StreamFactoryRegistryTree()
		{
			this.InitializeComponent();
		}
	}
}
