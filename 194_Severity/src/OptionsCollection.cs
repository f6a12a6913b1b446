/*
 * Exposes three process-wide SeverityTraceSource instances, each built once by a static
 * initializer when the class is first used and then shared by every caller. All three start at
 * SourceLevels.Information, and the private setters mean only code inside this class can replace
 * them.
 */
using PRIRORA.Severity;
using System.Diagnostics.CodeAnalysis;

namespace PRIRORA.Severity
{
    public static class OptionsCollection
    {
        /// <summary>
        /// Source named UserAction, created with both boolean constructor arguments set to true.
        /// </summary>
        [SuppressMessage( "Microsoft.Design", "CA1065", Justification = "Do not want to have a default PRIRORA.Severity.SeverityTraceSource. If somebody tries this, he should discover, that " +
                                                                        "he has deleted something that is really necessary" )]
        public static SeverityTraceSource UserActionTrace { get; private set; } =
            new PRIRORA.Severity.SeverityTraceSource( "UserAction", System.Diagnostics.SourceLevels.Information, true, true );

        /// <summary>
        /// Source named SystemEvent, built with the same arguments as UserActionTrace apart from
        /// its name.
        /// </summary>
        [SuppressMessage( "Microsoft.Design", "CA1065", Justification = "Do not want to have a default PRIRORA.Severity.SeverityTraceSource. If somebody tries this, he should discover, that " +
                                                                        "he has deleted something that is really necessary" )]
        public static SeverityTraceSource SystemEventTrace { get; private set; } =
            new PRIRORA.Severity.SeverityTraceSource( "SystemEvent", System.Diagnostics.SourceLevels.Information, true, true );

        /// <summary>
        /// Source named SystemEventAlways; its last constructor argument is false, the only setting
        /// besides the name that differs from the other two.
        /// </summary>
        [SuppressMessage( "Microsoft.Design", "CA1065", Justification = "Do not want to have a default PRIRORA.Severity.SeverityTraceSource. If somebody tries this, he should discover, that " +
                                                                        "he has deleted something that is really necessary" )]
        public static SeverityTraceSource SystemEventAlwaysTrace { get; private set; } =
            new PRIRORA.Severity.SeverityTraceSource( "SystemEventAlways", System.Diagnostics.SourceLevels.Information, true, false );

        public static void CopyAddin()
        {
        }
    }
}
