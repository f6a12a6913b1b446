/*
 * Exposes a single static trace source, created at type initialization with no explicit level,
 * through the read-only Trace property.
 */
using System.Diagnostics;
using PRIRORA.Severity;

namespace PRIRORA.AssignerLib
{
    internal static class FormType
    {
        #region Private Fields

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("EnumToSwitch");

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
