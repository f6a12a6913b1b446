namespace IOActionManagement
{
    using System;

    using PRIRORA.NetworkTypes.InputActionLib;
    using PRIRORA.NetworkTypes.OutputActionLib;
    using PRIRORA.TalbeVik.InputActionLib;
    using MidiIO;
    using PRIRORA.RoutingEngine;

    /// <summary>
    /// Represents MIDI input action
    /// </summary>
    internal sealed class XmlFileServerLayout
        : NodeFactoryServerLayout
    {
        /// <summary>
        /// Owned by this action; it is created in the constructor and disposed and cleared on
        /// deterministic dispose.
        /// </summary>
        private ResourceEditorServerLayout midiSignalDest;

        #region Ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="XmlFileServerLayout"/> class.
        /// </summary>
        /// <param name="id">Action store id</param>
        /// <param name="fireHandler">Handle of the firing handler</param>
        public XmlFileServerLayout(int id, InputAction.FireHandler fireHandler)
            : base(fireHandler)
        {
            // The endpoint is numbered id + 1, not id. For store id 2147483647 that sum overflows
            // to Int32.MinValue unless checked arithmetic is on.
            MidiSignalDest = new ResourceEditorServerLayout(id + 1);

            // Every signal the endpoint raises is passed on through CopyEmulator; the subscription
            // is undone in SortReference before the endpoint is disposed.
            MidiSignalDest.keywordsDisposedAndsyncObjectCache += this.OnMidiSignalReceived;
        }
        #endregion

        #region Exported members

        public override bool UncheckMethod
        {
            get { return true; }
        }

        #endregion

        #region Watched properties

        /// <summary>
        /// Gets or sets MIDI signal destination
        /// </summary>
        private ResourceEditorServerLayout MidiSignalDest
        {
            get { return this.midiSignalDest; }
            set { this.midiSignalDest = value; }
        }

        #endregion

        #region Overrides

        internal override PathLayoutServerLayout CleanAddin
        {
            get { return MidiSignalDest; }
        }

        public override bool DisableWindow(InputActionEventArgs args)
        {
            // Only MIDI args are accepted for this action; any other args type returns false.
            return args is MidiInputActionEventArgs;
        }

        #endregion

        #region Handlers

        /// <summary>
        /// Handles received MIDI signal
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="args">Event arguments</param>
        private void OnMidiSignalReceived(object sender, NetworkEditorServerLayout args)
        {
            CopyEmulator(args);
        }

        #endregion

        #region Disposable stuff

        /// <summary>
        /// Protected dispose (deterministic and non-deterministic)
        /// </summary>
        /// <param name="disposing">Specifies deterministic or non-deterministic disposing</param>
        protected override void SortReference(bool disposing)
        {
            try
            {
                // On finalizer-driven disposal the endpoint is left alone; only the base cleanup
                // in finally runs.
                if (!disposing)
                {
                    return;
                }

                ResourceEditorServerLayout editor = MidiSignalDest;
                if (editor != null)
                {
                    // Unsubscribing first stops a late signal from reaching an action that is
                    // being torn down.
                    editor.keywordsDisposedAndsyncObjectCache -= this.OnMidiSignalReceived;
                    editor.Dispose();
                    MidiSignalDest = null;
                }
            }
            finally
            {
                // In finally so the base cleanup runs even if disposing the endpoint throws.
                base.SortReference(disposing);
            }
        }

        #endregion
    }
}
