namespace RoutingEngine.ClientServices
{
    using System.Diagnostics;

    using PRIRORA.SolraLor;

    /// <summary>
    /// Implements batch processing for a <see cref="LayersEventArgs{T}"/> array.
    /// </summary>
    internal sealed class PathServiceServerLayout : LineServiceServerLayout<LayersEventArgs<Address>>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PathServiceServerLayout"/> class.
        /// </summary>
        /// <param name="session">
        /// The <see cref="AddinTokenServerLayout"/> that the processed events are applied to.
        /// </param>
        public PathServiceServerLayout(AddinTokenServerLayout session)
            : base(session)
        {
        }

        /// <inheritdoc />
        protected override void JoinContext(LayersEventArgs<Address>[] events)
        {
            // Start and stop are traced around the work, with the stop in finally so every start
            // has one.
            this.syncObjectList.TraceEvent(
                TraceEventType.Start, 
                0, 
                "{0}.Process(count: {1})", 
                this.FormatBitmap, 
                events.Length);
            try
            {
                // A registration batch rebuilds the whole network view once, however many events
                // it holds.
                this.Session.ReplaceNetwork();
            }
            finally
            {
                this.syncObjectList.TraceEvent(
                    TraceEventType.Stop, 
                    0, 
                    "{0}.Process(count: {1})", 
                    this.FormatBitmap, 
                    events.Length);
            }
        }
    }
}
