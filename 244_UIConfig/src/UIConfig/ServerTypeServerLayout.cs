/*
 * Holds fixed integer settings for a server layout; only the first one changes, rising with two
 * option flags.
 */
using Options;
using static Options.Options;
using System.Runtime.Remoting;

namespace PRIRORA.UIConfig {
    public class ServerTypeServerLayout {
        /// <summary>
        /// Starts at 10 and adds one for each flag that is true, so it ends up as 10, 11 or 12.
        /// </summary>
        public static readonly int firstName = 10
            + (HasFunctionPanelGroupEncoderPressLabels ? 1 : 0)
            + (HasBackstopPfl ? 1 : 0);
        public const int nextPropStore = 12;
        public const int syncObjectCache = 8;
        public const int activeManager = 8;
        public const int wrapperDisposed = 10;
    }
}
