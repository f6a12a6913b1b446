using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.RouterCard;
using PRIRORA.Severity;
using System;
using System.Diagnostics;

namespace RouterCard
{
    /// <summary>
    /// Base class for stub Router card based tests classes.
    /// </summary>
    internal abstract class SolutionEditorActivityService : IHostsRouterCard
    {
        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="SolutionEditorActivityService"/> class.
        /// </summary>
        protected SolutionEditorActivityService()
        {
        }

        #endregion

        #region IHostsRouterCard Members

        /// <summary>
        /// Only the Router card is supplied by subclasses; the other members throw
        /// NotSupportedException, so tests built on this base must never touch them.
        /// </summary>
        public abstract Card041 RouterCard { get; }


        public ReaderWriter ReaderWriter
        {
            get { throw new NotSupportedException(); }
        }

        public IProvidesOperatingLevel OperatingLevel
        {
            get { throw new NotSupportedException(); }
        }

        public SeverityTraceSource Trace
        {
            get { throw new NotSupportedException(); }
        }

        #endregion
    }
}
