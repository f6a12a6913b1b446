namespace Blacklight.GenericControl
{
    using PRIRORA.Blacklight;

    /// <summary>
    /// Creates and hooks controls for a instance <see cref="NodeResolver"/> related to
    /// a <see cref="SecondaryBlacklightPortDriver"/>.
    /// </summary>
    internal class FunctionStream : NodeResolver
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FunctionStream"/> class.
        /// </summary>
        public FunctionStream(SecondaryBlacklightPortDriver blacklightPortDriver)
            : base(blacklightPortDriver)
        {
        }

        /// <summary>
        /// Initializes all common functions that are attached to this node.
        /// </summary>
        public override void InitControl()
        {
            // Base class init must be called first, as it initializes things like the Enabled functions.
            base.InitControl();
            // Secondary ports get only the common functions from the base, then signal completion.
            this.BlacklightPortDriver.HandleInitControlComplete();
        }
    }
}
