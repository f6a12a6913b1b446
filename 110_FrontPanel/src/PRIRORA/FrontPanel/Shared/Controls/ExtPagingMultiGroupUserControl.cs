/*
 * WPF multi-group control whose six handlers each map a fixed group number from 1 to 6 onto
 * SelectedGroup when the button that raised the event is checked.
 */
using System.Windows;
using PRIRORA.GUIFramework.Assigner;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.FrontPanel.Shared.Controls
{
    /// <summary>
    /// Extended form of MultiGroupUserControl that is aware of group numbering buttons
    /// (which are often the same buttons used to page through the tile layout)
    /// </summary>
    public class ExtPagingMultiGroupUserControl : MultiGroupUserControl
    {
        public ExtPagingMultiGroupUserControl()
        {
        }

        /// <summary>
        /// Replaces the base SetGroup with no action; groups are selected only through the checked
        /// handlers.
        /// </summary>
        protected override void SetGroup(int index)
        {
        }

        /// <summary>
        /// Only a checked PriroraButton or ButtonView changes the group; unchecks and other sources
        /// are ignored.
        /// </summary>
        private void GroupChecked(int checkedGroup, RoutedEventArgs e)
        {
            var btn = e.OriginalSource as PriroraButton;
            var btn2 = e.OriginalSource as ButtonView;
            if ((btn != null && btn.Checked) || (btn2 != null && btn2.Checked))
                SelectedGroup = checkedGroup;
        }

        /// <summary>
        /// Each handler passes its own fixed number, here 1.
        /// </summary>
        protected void Group1Checked(object sender, RoutedEventArgs e)
        {
            GroupChecked(1, e);
        }

        protected void Group2Checked(object sender, RoutedEventArgs e)
        {
            GroupChecked(2, e);
        }

        protected void Group3Checked(object sender, RoutedEventArgs e)
        {
            GroupChecked(3, e);
        }

        protected void Group4Checked(object sender, RoutedEventArgs e)
        {
            GroupChecked(4, e);
        }

        protected void Group5Checked(object sender, RoutedEventArgs e)
        {
            GroupChecked(5, e);
        }

        protected void Group6Checked(object sender, RoutedEventArgs e)
        {
            GroupChecked(6, e);
        }
    }
}
