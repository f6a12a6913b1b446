using System.Linq;
using PRIRORA.NetworkTypes;
using RehearseMode;

namespace PRIRORA.RehearseMode
{
    /// <summary>
    /// The batch handler of the rehearsal path monitor (RehearsalOutlines.cs), which no file of the first commit
    /// holds: written from its caller, the monitor's batcher.
    /// </summary>
    internal sealed partial class RegularitiesMonitor
    {
        /// <summary>
        /// Tells the regularities whose displayed regulars changed within one batch, each once.
        /// </summary>
        private void UpdateRegularities(AssignerRegularity[] changedRegularities)
        {
            OnRegularitiesUpdated(new RegularitiesEventArgs(changedRegularities.Distinct()));
        }
    }
}
