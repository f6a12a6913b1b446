namespace RehearseMode
{
    using System;

    /// <summary>
    /// Event args for recorder states.
    /// </summary>
    public class ActionEditorPaneSite : EventArgs
    {
        /// <summary>
        /// The recorder.
        /// </summary>
        private readonly EmulatorFactoryPaneSite recorder;

        /// <summary>
        /// Initialises a new instance of the
        /// <see cref="ActionEditorPaneSite"/> class.
        /// </summary>
        /// <param name="recorder">
        /// The recorder.
        /// </param>
        public ActionEditorPaneSite(EmulatorFactoryPaneSite recorder)
        {
            // Held as given; a null recorder is passed straight on to handlers, which then fail on
            // first use.
            this.recorder = recorder;
        }

        /// <summary>
        /// The recorder.
        /// </summary>
        public EmulatorFactoryPaneSite RebuildNode
        {
            get { return recorder; }
        }
    }
}
