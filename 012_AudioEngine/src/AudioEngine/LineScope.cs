/*
 * Sets up PathDesigner with a count of 24, ResourceQueue.outputEnabled, eight fixed ids and
 * "M-EQ24s", then resets through CheckProject.
 */
using Util;

namespace AudioEngine {
    public sealed class LineScope : PathDesigner {
        public LineScope(ComponentSerializer nextPropStore, int syncObjectCache)
            : base(nextPropStore, syncObjectCache, 24, ResourceQueue.outputEnabled,
                0x1964, 0x1967, 0x1969, 0x1968, 0x196B, 0x196A, 0x196D, 0x196C, "M-EQ24s"){
            CheckProject();
        }
    }
}
