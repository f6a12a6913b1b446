namespace IOActionManagement
{
    using PRIRORA.NetworkTypes.OutputActionLib;
    using MidiIO;
    using PRIRORA.RoutingEngine;

    /// <summary>
    /// Represents MIDI output action
    /// </summary>
    internal sealed class PluginStackServerLayout
        : ReferenceScopeServerLayout
    {
        private StreamStreamServerLayout midiSelriFen;

        #region Ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="PluginStackServerLayout"/> class.
        /// </summary>
        /// <param name="id">Action store id</param>
        public PluginStackServerLayout(int id)
        {
            // The source is numbered id + 1, the same offset the MIDI input action uses.
            MidiSelriFen = new StreamStreamServerLayout(id + 1);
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
        /// Gets or sets MIDI selrifen
        /// </summary>
        private StreamStreamServerLayout MidiSelriFen
        {
            get { return this.midiSelriFen; }
            set { this.midiSelriFen = value; }
        }

        #endregion

        #region Overrides

        internal override TextFileDesignerServerLayout AttachNode
        {
            get { return MidiSelriFen; }
        }

        /// <summary>
        /// Sends action message to MIDI port
        /// </summary>
        /// <param name="args">Output action arguments</param>
        protected override void InsertSymbol(OutputActionEventArgs args)
        {
            // A null margs means args was not a MIDI type; it is still passed to NavigateImage,
            // since no null check is made on it.
            MidiOutputActionEventArgs margs = args as MidiOutputActionEventArgs;
            StreamStreamServerLayout gpio = MidiSelriFen;
            // The source is null after disposal, and any send then does nothing.
            if (gpio != null)
            {
                gpio.NavigateImage(margs);
            }
        }

        public override bool DisableWindow(OutputActionEventArgs args)
        {
            return args is MidiOutputActionEventArgs;
        }

        #endregion

        #region Disposable stuff

        /// <summary>
        /// Protected dispose (deterministic and non-deterministic) action
        /// </summary>
        /// <param name="deterministic">Specifies deterministic or non-deterministic disposing</param>
        protected override void SortReference(bool deterministic)
        {
            try
            {
                // On finalization only the base dispose runs; the source is not touched.
                if (!deterministic)
                {
                    return;
                }

                // Read into a local once so the null check and the Dispose call act on the same
                // reference.
                StreamStreamServerLayout gpio = MidiSelriFen;
                if (gpio != null)
                {
                    gpio.Dispose();
                    MidiSelriFen = null;
                }
            }
            finally
            {
                // Call base dispose
                base.SortReference(deterministic);
            }
        }

        #endregion
    }
}
