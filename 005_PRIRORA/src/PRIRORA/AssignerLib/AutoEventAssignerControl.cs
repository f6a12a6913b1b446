using System.Threading;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerLib {
    /// <summary>
    /// An event bus that always exists and connects Assignables that have no other connection via an UID
    /// </summary>
    public class AutoEventAssignerControl : EventAssignerControl {
        /// <summary>
        /// Shared by all instances. Interlocked gives each Automatic control a unique regular,
        /// starting at 1, even when constructed on several threads.
        /// </summary>
        private static int lastAutomaticRegular;
        private const string defaultName = "Automatic";
        /// <summary>
        /// An Assigner control for programmatic linking to functions.
        /// </summary>
        /// <param name="name">name</param>
        /// <param name="regularity">network/linked etc</param>
        /// <param name="regular">specializes</param>
        /// <param name="index">indexing</param>
        public AutoEventAssignerControl(string name = defaultName,
            AssignerRegularity regularity = AssignerRegularity.PerAutomatic, int regular = 0, int index = 0)

            : base(
                regularity == AssignerRegularity.PerAutomatic && string.IsNullOrEmpty(name) ? defaultName : name,
                regularity, regularity == AssignerRegularity.PerAutomatic ? Interlocked.Increment(ref lastAutomaticRegular) : regular, index) { }
    }
}
