using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using PRIRORA.ViewModel.Channel;

namespace OverviewScreen
{
    /// <summary>
    /// Interaction logic for OverviewChannelGroup.xaml
    /// </summary>
    public partial class OverviewChannelGroup : ISelectionBank
    {
        #region ISelectionBank Members

        /// <summary>
        /// Enumerates over all strips that are contained in this bank.
        /// </summary>
        /// <value>The strips enumeration.</value>
        IEnumerable<ISelectionStrip> ISelectionBank.Strips => StripsGrid.Children.OfType<ISelectionStrip>();

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="OverviewChannelGroup" /> class.
        /// </summary>
        public OverviewChannelGroup()
        {
            // The strips are whatever selection strips get added to this grid; other children are
            // skipped.
            InitializeComponent();
        }
    }
}
