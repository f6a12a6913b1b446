/*
 * A string-valued function that shows one bank's label text from a named layer, in compact or long
 * form. If the layer is found, it sends the text when built and resends it when the layer's
 * categoryEnabled event reports a range covering the whole bank. Input is ignored.
 */
using System.Diagnostics;
using PRIRORA.UtilsLib;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace GraphicsAssigner
{
    public class XmlFileLoaderRegistryTree : AssignerFunction
    {
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("BankNameFunction", true);

        private readonly DomainStreamRegistryTree layer;
        private readonly int bank;
        private readonly bool compact;

        public XmlFileLoaderRegistryTree(string layerName, int bank, bool compact)
                    : base(layerName + ".BankName", AssignerRegularity.LocalOnlyAbsolute, 0, bank, DisplayAs.StringValue, null,
                        InputValidity.NotEvaluated, OutputValidity.Good, DisplayUnits.NotApplicable, LedColourType.Off, true)
        {
            this.bank = bank;
            layer = Singleton<LineProviderRegistryTree>.Instance.DisconnectTeltanexAndTestStream(layerName);
            this.compact = compact;

            if (layer != null)
            {
                SendToDisplays(new TextValueEventArgs(this.compact ? layer.QuoteOptions(this.bank) : layer.UnregisterEditor(this.bank)));
                layer.categoryEnabled += CleanAssistantAndTestStream;
                return;
            }
            traceSource.TraceEvent(TraceEventType.Error, 0, "Could not find layer {0}.", layerName);
        }

        /// <summary>
        /// Builds one function per bank, numbering banks from 1.
        /// </summary>
        public static void DisableDialogAndTestStream(string layerName, int bankCount, bool compact = false)
        {
            for (int i = 1; i <= bankCount; i++) new XmlFileLoaderRegistryTree(layerName, i, compact);
        }

        /// <summary>
        /// Banks are 1-based here, so bank 2 covers entries 12 to 23. A resend happens only for a
        /// change that starts at or before the bank's first entry and reaches its last, or is
        /// open-ended with last below 0; (15, 20) for bank 2 does not resend.
        /// </summary>
        private void CleanAssistantAndTestStream(int first, int last)
        {
            int bankStart = (bank - 1) * 12;
            int bankEnd = bankStart + 11;
            if (first <= bankStart && (last < 0 || last >= bankEnd)) SendToDisplays(new TextValueEventArgs(compact ? layer.QuoteOptions(bank) : layer.UnregisterEditor(bank)));
        }

        protected override void Input(ValueEventArgs e) { }
    }
}
