using System.ComponentModel.Design.Serialization;
using PRIRORA.Severity;
using System.Diagnostics;
using System.Resources;

namespace PRIRORA.AssignerLib
{
    /// <summary>
    /// Source of trace for this project.
    /// </summary>
    internal static class TemplateTree
    {
        /// <summary>
        /// The trace source for this project.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("EnumToSwitch");

        /// <summary>
        /// Gets a trace source for this project.
        /// </summary>
        /// <value>The trace source.</value>
        public static SeverityTraceSource Trace
        {
            // Every caller shares the one source created at type load, so switch and listener
            // settings apply project wide.
            get
            {
                return traceSource;
            }
        }
    }
}
