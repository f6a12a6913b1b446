/*
 * Acts as one layer or bank tile of the bank selector, with its own selected button, assigned LED,
 * colour, name label and empty flag, which the parent binds through LoadInScope. Select, reached
 * through SelectCommand, asks the parent to clear the related highlights, presses this panel's
 * button and highlights it. A bank panel also sets the parent's m_bankChangeSelectedHere and then
 * presses the parent's send-to-screen control.
 */
using System.Collections.Generic;
using System.Windows.Input;
using AttachedCommandBehavior;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.SetupMenu.ViewModels.Live
{
    /// <summary>
    /// Whether the panel is a layer or a bank is fixed at construction and decides what Select
    /// clears and sends.
    /// </summary>
    public class LayerBankPanelViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        private readonly LayerBankPanelViewModel.LayerOrBank m_LayerOrBank;
        private readonly BankSelectorViewModel m_parentVm;
        private bool m_showAsSelected;
        private readonly LedSwitchAssignerControlViewModel m_selectedButton;
        private readonly LedAssignerControlViewModel m_assigned;
        private readonly GenericEnumValueNameAssignerControlViewModel m_color;
        private readonly LabelDisplayViewModel m_name;
        private readonly BoolAssignerControlViewModel m_empty;

        public LayerBankPanelViewModel(BankSelectorViewModel parentVm, LayerOrBank layerOrBank)
        {
            m_parentVm = parentVm;
            m_LayerOrBank = layerOrBank;
            AddChildren(new PRIRORA.UIFramework.ViewModel[]
            {
                m_selectedButton = new LedSwitchAssignerControlViewModel(), 
                m_assigned = new LedAssignerControlViewModel(),
                m_color = new GenericEnumValueNameAssignerControlViewModel(),
                m_name = new LabelDisplayViewModel(),
                m_empty = new BoolAssignerControlViewModel(),
            });
            SelectCommand = new SimpleCommand
            {
                ExecuteDelegate = obj => Select(),
            };
        }

        /// <summary>
        /// Local highlight only; setting it sends nothing and raises PropertyChanged only on a real
        /// change.
        /// </summary>
        public bool ShowAsSelected
        {
            get { return m_showAsSelected; }
            set
            {
                if (m_showAsSelected == value)
                {
                    return;
                }
                m_showAsSelected = value;
                OnPropertyChanged("ShowAsSelected");
            }
        }

        public LedSwitchAssignerControlViewModel SelectedButton
        {
            get { return m_selectedButton; }
        }

        public LedAssignerControlViewModel Assigned
        {
            get { return m_assigned; }
        }

        public GenericEnumValueNameAssignerControlViewModel Color
        {
            get { return m_color; }
        }

        public LabelDisplayViewModel Name
        {
            get { return m_name; }
        }

        public BoolAssignerControlViewModel Empty
        {
            get { return m_empty; }
        }

        public ICommand SelectCommand { get; private set; }

        /// <summary>
        /// Nothing happens when there is no parent or the panel is marked empty. A layer whose LED
        /// is already lit is also skipped, but a bank is not, so selecting the current bank again
        /// resends it to the screen.
        /// </summary>
        public void Select()
        {
            if (m_parentVm == null || Empty.BoolValue || (m_LayerOrBank == LayerOrBank.Layer && SelectedButton.BoolLedState))
            {
                return;
            }

            if (m_LayerOrBank == LayerOrBank.Layer)
            {
                // Clears banks as well as layers, since a new layer invalidates the bank choice.
                m_parentVm.ClearLayersAndBanks();

                SelectedButton.SendPress();
                ShowAsSelected = true;
            }
            else if (m_LayerOrBank == LayerOrBank.Bank)
            {
                m_parentVm.ClearBanks();
                // Set before either press so that the screen-bank event they cause is recognised
                // by the parent as local and does not clear the highlight set on the next lines.
                m_parentVm.m_bankChangeSelectedHere = true;
                SelectedButton.SendPress();
                ShowAsSelected = true;
                m_parentVm.BankSelectorSendBankToScreen.SendPress();
            }
        }

        /// <summary>
        /// Binds the five child controls by name in the scope the parent prepared, so which layer
        /// or bank they address comes from that scope's Regular value.
        /// </summary>
        public void LoadInScope(AssignerScope assignerScope)
        {
            using (assignerScope)
            {
                assignerScope.BuildAssignerControls(
                    new Dictionary<IBuildsAssignerControl, string>
                    {
                        {SelectedButton, "SelectedButton"},
                        {Assigned, "Assigned"},
                        {Color, "Color"},
                        {Name, "Name"},
                        {Empty, "Empty"},
                    });
            }
        }

        public enum LayerOrBank
        {
            Layer,
            Bank,
        }
    }
}
