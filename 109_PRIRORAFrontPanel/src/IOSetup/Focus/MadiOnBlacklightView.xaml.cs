/*
 * A HeaderedContentControl that loads its markup on construction. Its private accessor returns the
 * DataContext as a MadiOnBlacklightViewModel, or null for any other type.
 */
using System.Windows.Controls;
using PRIRORA.SetupMenu.ViewModels.Live;

namespace PRIRORA.FrontPanel.IOSetup.Focus
{
    public partial class MadiOnBlacklightView : HeaderedContentControl
    {
        public MadiOnBlacklightView()
        {
            InitializeComponent();
        }

        private MadiOnBlacklightViewModel MadiOnBlacklightViewModel => DataContext as MadiOnBlacklightViewModel;
    }
}
