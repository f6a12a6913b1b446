/*
 * A MIDI-only output action: SortForm accepts only MidiOutputActionEventArgs, CheckMenuItem
 * forwards such args to an owned ControlSetRegistryTree, and ResolveDockingPane exposes that same
 * object to the routing engine. The helper is created with id + 1 in the constructor and released
 * on explicit disposal, after which the forwarding becomes a no-op.
 */
#region

using MidiIO;
using PRIRORA.NetworkTypes.OutputActionLib;

#endregion

namespace IOActionManagement
{
    internal sealed class ClientAttributeRegistryTree : ServerLoaderRegistryTree
    {
        public ClientAttributeRegistryTree(int id)
        {
            MidiSelriFen = new ControlSetRegistryTree(id + 1);
        }

        public override bool SplitStore => true;

        internal override RoutingEngine.AspectSettingsRegistryTree ResolveDockingPane => MidiSelriFen;

        protected override void CheckMenuItem(OutputActionEventArgs args)
        {
            var eventArgs = args as MidiOutputActionEventArgs;
            // The null-conditional call skips forwarding once QuoteSymbol has cleared the helper.
            MidiSelriFen?.SaveServer(eventArgs);
        }

        public override bool SortForm(OutputActionEventArgs args)
        {
            return args is MidiOutputActionEventArgs;
        }

        /// <summary>
        /// Only explicit disposal (disposing true) releases the helper; the finally block makes the
        /// base cleanup run on every path, including both early returns.
        /// </summary>
        protected override void QuoteSymbol(bool disposing)
        {
            try
            {
                if (!disposing)
                {
                    return;
                }

                var monitor = MidiSelriFen;
                if (monitor == null)
                {
                    return;
                }

                monitor.Dispose();
                // Clearing the reference makes a repeated dispose return early instead of
                // disposing the helper twice.
                MidiSelriFen = null;
            }
            finally
            {
                base.QuoteSymbol(disposing);
            }
        }

        #region fields

        private MidiIO.ControlSetRegistryTree midiSelriFen;

        #endregion

        #region properties

        private MidiIO.ControlSetRegistryTree MidiSelriFen
        {
            get => midiSelriFen;
            set => midiSelriFen = value;
        }

        #endregion
    }
}
