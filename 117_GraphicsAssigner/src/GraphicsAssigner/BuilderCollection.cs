/*
 * Publishes a text name for one 12-entry bank of a named layer and keeps it current. The static
 * entry point builds one instance per bank. Each instance looks up the layer through the
 * CommandManager singleton and sends the bank's text at once. It then resends that text from the
 * layer's change event whenever a changed range touches the bank. The compact flag picks between
 * the short-label and the long-label text from FormResolver.
 */
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace GraphicsAssigner
{
    public class BuilderCollection : AssignerFunction
    {
        private const int BankSize = 12;
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("BankNameFunction", true);

        public static void DisconnectMethod(string layerName, int bankCount, bool compact = false)
        {
            // Banks count from 1. The new instances are not stored here; the layer's event
            // subscription is what references them.
            for (int i = 1; i <= bankCount; i++)
                new BuilderCollection(layerName, i, compact);
        }

        private readonly CommandSettings layer;
        private readonly int bank;
        private readonly bool compact;

        public BuilderCollection(string layerName, int bank, bool compact)
            : base(layerName + ".BankName", AssignerRegularity.Void, 0, bank, DisplayAs.Text)
        {
            this.bank = bank;
            layer = PRIRORA.UtilsLib.Singleton<CommandManager>.Instance.FindConnection(layerName);
            this.compact = compact;

            if (layer != null)
            {
                SendToDisplays(new TextValueEventArgs(this.compact ? FormResolver.ExitXmlFile(layer, this.bank) : FormResolver.BatchBuildTemplate(layer, this.bank)));
                layer.propStoreSet += DisconnectConnection;
            }
            else Log.TraceEvent(TraceEventType.Error, 0, "Could not find layer {0}.", layerName);
        }

        private void DisconnectConnection(int from, int to)
        {
            // Bank 2 covers indices 12 to 23. A change from 5 to 15 therefore rebuilds the name,
            // while a change from 0 to 3 does not.
            int start = (bank - 1) * BankSize;
            int end = start + BankSize;

            // A change whose first index is at or after this bank's end is ignored.
            if (from >= end) return;
            // The name is rebuilt when the changed range reaches this bank's start or beyond,
            // or when to is negative.
            if (to < 0 || to >= start)
                SendToDisplays(new TextValueEventArgs(compact ? FormResolver.ExitXmlFile(layer, bank) : FormResolver.BatchBuildTemplate(layer, bank)));
        }

        protected override void Input(ValueEventArgs newValue)
        {
        }
    }
}
