/*
 * Exposes a single static trace source, built once at type initialization without an explicit
 * level, through the read-only Trace property.
 */
using System.Diagnostics;
using PRIRORA.Severity;

namespace PRIRORA.AssignerLib
{
    internal static class ProcessProvider
    {
        #region Private Fields

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("EnumToReal");

        #endregion

        #region Public Properties

        public static SeverityTraceSource Trace
        {
            get
            {
                return traceSource;
            }
        }

        #endregion
    }
}
