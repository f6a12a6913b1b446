namespace BlacklightIIBridge.Driver
{
    using PRIRORA.BlacklightIIBridge.Driver;
    using PRIRORA.WelveZo;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.TempestDante.IODevice.Construction;

    /// <summary>
    /// The device factory event publication template.
    /// </summary>
    internal sealed class PageStack : DiagnosticEventsBuilder<DiagnosticEvent>
    {
        #region Public Methods and Operators

        /// <summary>The build one.</summary>
        /// <param name="eventId">The event id.</param>
        /// <param name="slot">The slot.</param>
        /// <returns>The <see cref="DiagnosticEvent" />.</returns>
        protected override DiagnosticEvent BuildOne(EventId eventId, Slot slot)
        {
            // Each call returns a new event bound to the given id and slot. Nothing is cached, so
            // two calls with the same arguments give two separate objects.
            return new DiagnosticEvent(eventId, slot);
        }

        #endregion
    }
}
