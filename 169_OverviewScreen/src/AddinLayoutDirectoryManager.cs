/*
 * Hosts a group of selection strips as a user control and gives selection logic access to them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using PRIRORA.App.Overview.ViewModel;
using PRIRORA.ViewModel.Channel;

namespace OverviewScreen
{
	/// <summary>
	/// Interaction logic for OverviewChannelGroup.xaml
	/// </summary>
	public partial class AddinLayoutDirectoryManager : UserControl, ISelectionBank
	{
		public AddinLayoutDirectoryManager()
		{
			this.InitializeComponent();
		}

		IEnumerable<ISelectionStrip> ISelectionBank.Strips
		{
			get
			{
				// Filters Pane's children to those implementing ISelectionStrip; because OfType is
				// deferred, each enumeration reflects the current children.
				return this.Pane.Children.OfType<ISelectionStrip>();
			}
		}
	}
}
