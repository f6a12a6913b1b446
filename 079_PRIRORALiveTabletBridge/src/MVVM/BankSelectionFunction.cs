/*
 * An assigner function behind one bank button that lights a green LED while its bank is the
 * selected one. UpdateSelection recomputes the selected state from the last recorded layer and
 * bank and from whether the displayed layer is the active one. The Selected setter sends LED on or
 * off to the displays only when that state changes. A switch input selects this bank directly and
 * reports its layer and bank to the registered delegate.
 */
namespace PRIRORA.LiveTabletBridge.MVVM
{
    using PRIRORA.NetworkTypes;
    using AssignerLib;

    public class BankSelectionFunction : AssignerFunction
    {
        private BankSelectedDelegate m_onBankSelected;
        private bool m_selected;
        private int m_selectedLayer;
        private int m_selectedBank;
        private bool m_isOnActiveLayer;

        internal bool Selected
        {
            get { return m_selected; }
            set
            {
                if (m_selected == value)
                    return;
                m_selected = value;

                if (value)
                    SendToDisplays(s_ledOnArgs);
                else
                    SendToDisplays(s_ledOffArgs);
            }
        }

        private readonly int m_bankIndex;
        private readonly int m_layerIndex;
        public delegate void BankSelectedDelegate(int layerIndex, int bankIndex);

        private static readonly LedValueEventArgs s_ledOnArgs = LedValueEventArgs.Create(LedStatus.On, LedColourType.Green, LedColourType.NotSet);
        private static readonly LedValueEventArgs s_ledOffArgs = LedValueEventArgs.Off;

        public void SelectedLayerChanged(int layerIndex)
        {
            m_selectedLayer = layerIndex;
            UpdateSelection();
        }

        /// <summary>
        /// The layer argument is not used; this only re-evaluates the selection.
        /// </summary>
        public void LayerInFocusChanged(int layerIndex)
        {
            UpdateSelection();
        }

        public void SelectionChanged(int layerIndex, int bankIndex)
        {
            m_selectedLayer = layerIndex;
            m_selectedBank = bankIndex;
            UpdateSelection();
        }

        public void SetIsCurrentDisplayLayerActiveLayer(bool isLayerActive)
        {
            m_isOnActiveLayer = isLayerActive;
            UpdateSelection();
        }

        public void UpdateSelection()
        {
            // All three conditions must hold; because m_isOnActiveLayer starts false, nothing
            // lights until SetIsCurrentDisplayLayerActiveLayer(true) is called.
            Selected = m_selectedBank == m_bankIndex && m_selectedLayer == m_layerIndex && m_isOnActiveLayer;
        }

        public BankSelectionFunction(string name, AssignerRegularity regularity, int regular, int index, int layerIndex, int bankIndex, BankSelectedDelegate bankSelDelegate)
            : base(name, regularity, regular, index, DisplayAs.DisplayAsSwitch, LedValueEventArgs.Off, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
        {
            m_onBankSelected = bankSelDelegate;
            m_selected = false;
            m_bankIndex = bankIndex;
            m_layerIndex = layerIndex;
            // Starts with layer 1, bank 1 recorded as the selection, which is not lit until the
            // active-layer flag is set.
            m_selectedBank = 1;
            m_selectedLayer = 1;
        }

        protected override void Input(ValueEventArgs e)
        {
            // Only switch events select; other value types are ignored. Selected is set directly
            // here, without the active-layer test.
            if (e is SwitchValueEventArgs)
            {
                // Stores m_bankIndex, so later UpdateSelection calls compare it with this bank's
                // own index.
                m_selectedBank = m_bankIndex;
                Selected = true;
                m_onBankSelected?.Invoke(m_layerIndex, m_bankIndex);
            }
        }

        /// <summary>
        /// Enablement is expressed as input validity, valid or invalid.
        /// </summary>
        public void SetEnabled(bool bEnable)
        {
            if (bEnable)
            {
                SetInputValidity(InputValidity.InputValid, true);
            }
            else
            {
                SetInputValidity(InputValidity.InputInvalid, true);
            }
        }

        public void SetCallbackDelegate(BankSelectedDelegate bankSelDelegate)
        {
            m_onBankSelected = bankSelDelegate;
        }
    }
}
