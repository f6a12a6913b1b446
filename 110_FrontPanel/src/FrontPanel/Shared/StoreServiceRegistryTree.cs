/*
 * Group selector whose four checked handlers turn a button check into a SelectedGroup value from 1
 * to 4. SetGroup is overridden as empty, so a new selection only raises the base class's
 * SelectedGroupChanged event and does not throw.
 */
using System.Windows;
using PRIRORA.GUIFramework.Assigner;
using PRIRORA.WpfCustomControls;

namespace FrontPanel.Shared
{
    public class StoreServiceRegistryTree : MenuSetRegistryTree
    {
        public StoreServiceRegistryTree()
        {
        }

        protected override void SetGroup(int index)
        {
        }

        /// <summary>
        /// Reacts only to PriroraButton or ButtonView sources that are now checked. Unchecking a button
        /// leaves the selection unchanged.
        /// </summary>
        private void GroupChecked(int checkedGroup, RoutedEventArgs e)
        {
            var headerButton = e.OriginalSource as PriroraButton;
            var gui1Button = e.OriginalSource as ButtonView;
            if ((headerButton != null && headerButton.Checked) || (gui1Button != null && gui1Button.Checked))
            {
                // Assigning the group that is already selected changes nothing and raises no
                // event.
                SelectedGroup = checkedGroup;
            }
        }

        /// <summary>
        /// Each handler passes its fixed group number. The sender is ignored, and the event's
        /// OriginalSource decides whether to act.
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
    }
}
