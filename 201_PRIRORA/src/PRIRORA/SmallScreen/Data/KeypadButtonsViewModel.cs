/*
 * Holds ten soft-key switch-and-label controls plus a panel-select switch for the keypad-buttons
 * view. The constructor fills the array and adds its elements as children; LoadInScope binds each
 * button under a "KeypadButton." extension of the caller's scope, numbered from 1.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SmallScreen.Shared.Data.PathDetails;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel;

namespace PRIRORA.SmallScreen.Data
{
    public class KeypadButtonsViewModel : SelectablePanelViewModel, ILoadsInAssignerScope
    {
        private const int NumKeypadButtonSwitches = 10;
        private LedSwitchAssignerControlViewModel m_panelSelectLed;
        private SoftKeyLedSwitchAndLabelAssignerControlViewModel[] m_KeypadButtons;

        public KeypadButtonsViewModel()
        {
            SelectableViewControls = new Dictionary<string, LedSwitchAssignerControlViewModel>() { { "KeypadButtonsViewSelected", PanelSelect = new LedSwitchAssignerControlViewModel() } };

            // LoadInScope iterates KeypadButtons.Length, so changing NumKeypadButtonSwitches
            // changes how many buttons are bound.
            KeypadButtons = new SoftKeyLedSwitchAndLabelAssignerControlViewModel[NumKeypadButtonSwitches];

            for (int i = 0; i < KeypadButtons.Length; i++) { KeypadButtons[i] = new SoftKeyLedSwitchAndLabelAssignerControlViewModel(); }

            AddChildren(KeypadButtons.AsEnumerable());
        }

        public LedSwitchAssignerControlViewModel PanelSelect
        {
            get => m_panelSelectLed;
            private set => m_panelSelectLed = value;
        }

        public SoftKeyLedSwitchAndLabelAssignerControlViewModel[] KeypadButtons
        {
            get => m_KeypadButtons;
            set => m_KeypadButtons = value;
        }
        #region IAssignable

        public void LoadInScope(AssignerScope assignerScope)
        {
            using (AssignerScope keypadButtonAssignerScope = assignerScope.Extend("KeypadButton."))
            {
                for (int i = 1; i <= KeypadButtons.Length; i++)
                {
                    // One scope object is reused, so Index must be set before each call; slot 0
                    // binds at index 1 and slot 9 at index 10.
                    keypadButtonAssignerScope.Index = i;
                    KeypadButtons[i - 1].LoadInScope(keypadButtonAssignerScope);
                }
            }
        }
        #endregion
    }
}
