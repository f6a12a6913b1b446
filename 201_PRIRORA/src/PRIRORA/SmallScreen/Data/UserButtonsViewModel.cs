/*
 * View model for a panel of soft-key buttons. The constructor creates the button array and
 * registers each button as a child, and LoadInScope loads each button under a "UserButton."
 * extension of the given scope with a 1-based index.
 */
using System.Linq;

using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.SmallScreen.Data
{    
    /// <summary>
    /// The data context for the user button view.
    /// </summary>
    public class UserButtonsViewModel : SelectablePanelViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// Sets only the initial array length; LoadInScope loops over UserButtons.Length, so an
        /// array assigned through the public setter sets the count instead.
        /// </summary>
        const int NumUserButtonSwitches = 10;

        public UserButtonsViewModel()
        {
            SelectableViewControls = new System.Collections.Generic.Dictionary<string, LedSwitchAssignerControlViewModel>
            {
                { "UserButtonsViewSelected", PanelSelect = new LedSwitchAssignerControlViewModel() }
            };

            UserButtons = new SoftKeyLedSwitchAndLabelAssignerControlViewModel[NumUserButtonSwitches];

            for (var i = 0; i < UserButtons.Length; ++i)
            {
                UserButtons[i] = new SoftKeyLedSwitchAndLabelAssignerControlViewModel();
            }

            AddChildren(UserButtons.AsEnumerable());
        }

        public LedSwitchAssignerControlViewModel PanelSelect { get; private set; }

        public SoftKeyLedSwitchAndLabelAssignerControlViewModel[] UserButtons { get; set; }         

        public void LoadInScope(AssignerScope assignerScope)
        {
            using (var userButtonScope = assignerScope.Extend("UserButton."))
            {
                for (var i = 1; i <= UserButtons.Length; ++i)
                {
                    // Index is 1-based: button 1 loads with Index 1 into array slot 0. The same
                    // scope object is reused and changed on each pass.
                    userButtonScope.Index = i;
                    UserButtons[i - 1].LoadInScope(userButtonScope);
                }
            }
        }
    }
}
