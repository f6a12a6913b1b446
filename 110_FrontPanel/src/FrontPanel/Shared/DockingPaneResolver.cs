namespace FrontPanel.Shared
{
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Strip highlight function - tells a channel strip which highlight it should show.
    /// </summary>
    public class DockingPaneResolver : AssignerFunction
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DockingPaneResolver"/> class.
        /// </summary>
        /// <param name="regular">The regular.</param>
        /// <param name="firstChannel">The first channel.</param>
        public DockingPaneResolver(int regular, int firstChannel)
            : base("StripHighlight", AssignerRegularity.Master, regular, firstChannel, DisplayAs.SwitchMomentary, new IntValueEventArgs(0), InputValidity.Valid, OutputValidity.Valid, DisplayUnits.None, default(LedColourType), true)
        {
        }

        /// <summary>
        /// Signature for input handler method.
        /// </summary>
        /// <param name="func">Function that generate input signal.</param>
        public delegate void SymbolProvider(DockingPaneResolver func);

        /// <summary>
        /// Raised whenever the function is pressed by the user.
        /// </summary>
        public event SymbolProvider Pressed;

        /// <summary>
        /// Handles input from the panel.
        /// </summary>
        /// <param name="e">The event args corresponding to the activity on the panel.</param>
        protected override void Input(ValueEventArgs e)
        {
            // Only a press triggers the event; releases and non-switch values are ignored.
            if (!(e is SwitchValueEventArgs switchEvent) || switchEvent.SwitchValue != SwitchEventType.Pressed)
            {
                return;
            }

            // The null-conditional call lets a press arrive safely when no handler has subscribed.
            this.Pressed?.Invoke(this);
        }
    }
}
