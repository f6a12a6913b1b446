/*
 * Presents the strip group as a selection bank: its strips are every child of OverviewChannelGroup
 * that implements ISelectionStrip, filtered anew on each enumeration.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls.Primitives;
using PRIRORA.ViewModel.Channel;

namespace OverviewScreen
{
    public partial class WindowDesignerConditionSet : ISelectionBank
    {
        public WindowDesignerConditionSet()
        {
            InitializeComponent();
        }

        IEnumerable<ISelectionStrip> ISelectionBank.Strips => OverviewChannelGroup.Children.OfType<ISelectionStrip>();
    }
}
