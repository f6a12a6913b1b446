/*
 * Sets up PathDesigner with a count of 16, ResourceQueue.nameLength, eight fixed ids and
 * "M-EQ16s", then resets through CheckProject.
 */
using Util;

namespace AudioEngine {
    public sealed class DomainOptions : PathDesigner {
        public DomainOptions(ComponentSerializer nextPropStore, int syncObjectCache)
            : base(nextPropStore, syncObjectCache, 16, ResourceQueue.nameLength,
                0x1900, 0x1903, 0x1905, 0x1904, 0x1907, 0x1906, 0x1909, 0x1908, "M-EQ16s"){
            CheckProject();
        }
    }
}
