/*
 * Operating level setting: a real value handed to the base with lastCategory (12) as minimum and
 * filterInstance (24) as maximum, displayed as gain and settable by command when a command level
 * is given.
 */
using System.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioServer
{
    /// <summary>Changes the operating level</summary>
    internal sealed class IconStream : NetworkContext
    {
        private static readonly SeverityTraceSource Log =
            new SeverityTraceSource("OperatingLevelFunction", SourceLevels.Information);

        /// <summary>
        /// Minimum selectable value
        /// </summary>
        public const double lastCategory = 12;

        /// <summary>
        /// Maximum selectable value
        /// </summary>
        public const double filterInstance = 24;

        /// <summary>
        /// Default value.
        /// </summary>
        public const double categoryAvailable = 24;
        

        /// <summary>
        /// The initial value comes from the caller and is not compared with categoryAvailable here.
        /// </summary>
        public IconStream(string name, string[] legends, double initialValue, CmdLevel cmdLevel)
            : base(name, legends, new RealValueEventArgs(initialValue),
                lastCategory, filterInstance, DisplayAs.DisplayAsGain, cmdLevel)
        {
        }

        protected override void UpdateHardware()
        {
            // Logging is the only effect of a change to this setting.
            Log.TraceEvent(TraceEventType.Information, 0, "Operating level set to {0}",
                CurrentRealValue.RealValue);
        }
    }
}
