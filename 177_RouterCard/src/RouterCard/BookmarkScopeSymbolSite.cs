/*
 * Gives access to a host router card through IHostsRouterCard and leaves the card itself to
 * subclasses. Reading the reader-writer, operating-level or trace member throws
 * NotSupportedException.
 */
namespace RouterCard
{
    using System.Diagnostics;
    using PRIRORA.IODevice;
    using PRIRORA.IODevice.Memory;
    using PRIRORA.IOCard;
    using PRIRORA.NetworkTypes.MidiLib;
    using PRIRORA.RouterCard;
    using PRIRORA.Severity;

    /// <summary>
    /// Pathway to access the host router card.
    /// </summary>
    internal abstract class BookmarkScopeSymbolSite : IHostsRouterCard
    {
        public ReaderWriter ReaderWriter
        {
            get { throw new System.NotSupportedException(); }
        }
        /// <summary>
        /// RouterCard is the only member here that returns a value, and each subclass must supply
        /// it.
        /// </summary>
        public abstract Card041 RouterCard { get; }

        public IProvidesOperatingLevel OperatingLevel
        {
            get { throw new System.NotSupportedException(); }
        }

        public SeverityTraceSource Trace
        {
            get {throw new System.NotSupportedException();}
        }
    }
}
