#region

using MidiIO;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.TalbeVik.InputActionLib;

#endregion

namespace IOActionManagement
{
    /// <summary>
    ///     Action which fires when a midi message is received.
    /// </summary>
    internal sealed class
        FileTreeRegistryTree : PartitionProviderRegistryTree
    {
        /// <summary>
        ///     Create a new MIDI input action.
        /// </summary>
        /// <param name="id">
        ///     The ID of the action.
        /// </param>
        /// <param name="fireHandler">
        ///     Delegate to call when action is fired.
        /// </param>
        public FileTreeRegistryTree(int id, InputAction.FireHandler fireHandler) : base(
            fireHandler)
        {
            // The MIDI destination is given id + 1, not id, so its ID differs from this action's
            // own.
            MidiSignalDest = new ClientListRegistryTree(id + 1);
            // Each received message is passed on to DisposeDirectory; QuoteSymbol detaches this
            // handler again before disposal.
            MidiSignalDest.managerListAndcancelInitialized += OnMessageReceived;
        }

        public override bool SplitStore => true;

        internal override RoutingEngine.ProcessDesignerRegistryTree RebuildImage => MidiSignalDest;

        public override bool SortForm(InputActionEventArgs args)
        {
            return args is MidiInputActionEventArgs;
        }

        private void OnMessageReceived(object sender, ServerProviderRegistryTree message)
        {
            DisposeDirectory(message);
        }

        /// <summary>
        ///     Disposes the action.
        /// </summary>
        /// <param name="disposing">
        ///     Indicates whether the action is being disposed explicitly (eg
        ///     by calling Dispose explicitly or via a using-clause), or by the garbage
        ///     collector.
        /// </param>
        protected override void QuoteSymbol(bool disposing)
        {
            // The finally block makes sure the base cleanup always runs, even on an early return
            // or an exception.
            try
            {
                // Managed members are only released on explicit disposal, never from the finaliser
                // path.
                if (!disposing)
                {
                    return;
                }

                var monitor = MidiSignalDest;
                if (monitor == null)
                {
                    return;
                }
                monitor.managerListAndcancelInitialized -= OnMessageReceived;
                monitor.Dispose();
                // Clearing the field makes a second dispose call return early.
                MidiSignalDest = null;
            }
            finally
            {
                base.QuoteSymbol(disposing);
            }
        }

        #region fields

        private MidiIO.ClientListRegistryTree midiSignalDest;

        #endregion

        #region properties

        private MidiIO.ClientListRegistryTree MidiSignalDest
        {
            get => midiSignalDest;
            set => midiSignalDest = value;
        }
        #endregion
    }
}
