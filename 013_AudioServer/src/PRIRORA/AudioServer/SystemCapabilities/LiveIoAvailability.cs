using System.Collections.Generic;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioServer.SystemCapabilities
{
    /// <summary>
    /// The I/O a live console model has: for each I/O regularity, the regulars (ports, cards) that the
    /// model fits. Given by SystemCapabilitiesManager.GetLiveIoAvailability from its settings file.
    /// </summary>
    public class LiveIoAvailability
    {
        private readonly IReadOnlyDictionary<AssignerRegularity, HashSet<int>> availableRegulars;

        public LiveIoAvailability(IReadOnlyDictionary<AssignerRegularity, HashSet<int>> availableRegulars)
        {
            this.availableRegulars = availableRegulars;
        }

        /// <summary>
        /// True if the model fits this regular of the regularity; a regularity the model's table leaves
        /// out has none.
        /// </summary>
        public bool GetAvailability(AssignerRegularity regularity, int regular)
        {
            HashSet<int> regulars;
            return availableRegulars.TryGetValue(regularity, out regulars) && regulars.Contains(regular);
        }
    }
}
