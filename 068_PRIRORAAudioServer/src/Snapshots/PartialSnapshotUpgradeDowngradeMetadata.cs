/*
 * Upgrade and downgrade metadata that carries a sequence of auto sections and adds them to the
 * base description in ToString.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;
using System.Text;

namespace PRIRORA.AudioServer.Snapshots
{
    public class PartialSnapshotUpgradeDowngradeMetadata : UpgradeDowngradeMetadata
    {
        public IEnumerable<AutoSection> AutoSections { get; private set; }

        public PartialSnapshotUpgradeDowngradeMetadata(IEnumerable<AutoSection> autoSections)
        {
            AutoSections = autoSections;
        }

        /// <summary>
        /// The sections are appended inside brackets with no separator after the base text, and the
        /// sequence is enumerated again on each call.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder(base.ToString());
            sb.Append("[");
            foreach (var autoSection in AutoSections)
            {
                sb.Append(autoSection);
            }
            sb.Append("]");
            return sb.ToString();
        }
    }
}
