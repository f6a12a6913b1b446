/*
 * Shows the name of one bank of a layer as text, either the long name or the default name. Each
 * instance reads the name at construction, then sends it again when the layer reports a change
 * that reaches its bank. Create builds one function per bank, numbered from 1.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;

namespace PRIRORA.GraphicsAssignerLib
{
    public class BankNameFunction : AssignerFunction
    {
        private static readonly SeverityTraceSource Severity = new SeverityTraceSource("BankNameFunction");

        private readonly IAssignerLayer m_layer;
        private readonly int m_bank;
        private readonly bool m_longName;

        public BankNameFunction(string layerName, int bank, bool longName)
            : base(layerName + ".BankName",
                AssignerRegularity.PerConsole,
                0,
                bank,
                DisplayAs.DisplayAsString,
                null,
                InputValidity.InputValid,
                OutputValidity.OutputValid,
                DisplayUnits.DisplayUnitsUnknown,
                LedColourType.NotSet,
                true)
        {
            m_bank = bank;
            // If the layer is missing, an error is traced, and the function never shows a name or
            // updates.
            m_layer = LayerManager.Instance.GetLayer(layerName);
            m_longName = longName;
            if (m_layer != null)
            {
                SendToDisplays(new TextValueEventArgs(m_longName ? m_layer.LongBankName(m_bank) : m_layer.DefaultBankName(m_bank)));
                
                m_layer.OnLayerChanged += m_layer_OnLayerChanged;
            }
            else
            {
                Severity.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Could not find layer {0}.", layerName);
            }
        }

        public static void Create(string layerName, int noBanks, bool longName = false)
        {
            // Banks are 1-based, and a noBanks of 0 or less creates nothing; the created instances
            // are not kept here.
            for (int i = 1; i <= noBanks; ++i )
            {
                var f = new BankNameFunction(layerName, i, longName);
            }
        }

        private void m_layer_OnLayerChanged(int change, int subChange)
        {
            // Each bank covers 12 entries. Example: bank 2 spans 12 to 23, so change 30 is
            // skipped, change 10 with subChange 5 is skipped, and change 10 with subChange -1 or
            // 15 refreshes the name.
            const int eightBankNames = 12;
            int startIndex = (m_bank - 1) * eightBankNames;
            int endIndex = startIndex + eightBankNames;
            // The display updates when the changed range reaches into this bank: change is below
            // endIndex and subChange is negative or at least startIndex.
            if (change >= endIndex)
                return;
            if (subChange >= 0 &&
                subChange < startIndex)
                return;
            SendToDisplays(new TextValueEventArgs(m_longName ? m_layer.LongBankName(m_bank) : m_layer.DefaultBankName(m_bank)));
        }

        protected override void Input(ValueEventArgs e)
        {
        }
    }
}
