using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;

namespace PRIRORA.AudioServer.PathLib {
    /// <summary>
    /// Slave Path data about what it was Upgraded/Downgraded-from
    /// </summary>
    public class PathFormatterUpgradeDowngradeMetadata : UpgradeDowngradeMetadata {
        /// <summary>
        /// What regular was used to allocate this Slave Path
        ///</summary>
        public int Regular { get; private set; }
        /// <summary>
        /// What regularity was used to allocate this Slave Path, e.g. "Main"
        ///</summary>
        public AssignerRegularity Regularity { get; private set; }

        /// <summary>
        /// Creates UpgradeDowngradeMetadata specific to Slave Paths
        /// </summary>
        public PathFormatterUpgradeDowngradeMetadata(int regular, AssignerRegularity regularity) {
            Regular = regular;
            Regularity = regularity;
        }

        /// <summary>
        /// Prints regular of Path
        /// </summary>
        /// <returns>Regular of Path</returns>
        public override string ToString() {
            // The text looks like the base text followed by [regularity regular], for example base
            // + "[Main3]".
            return base.ToString() + "[" + Regularity.ToString() + Regular.ToString() + "]";
        }
    }
}
