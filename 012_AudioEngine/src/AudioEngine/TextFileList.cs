/*
 * Sets up PathDesigner with a count of 8, ResourceQueue.parentFilter, eight fixed ids and
 * "M-EQ8s", then resets through CheckProject.
 */
using Util;

namespace AudioEngine {
    public sealed class TextFileList : PathDesigner {
        public TextFileList(ComponentSerializer nextPropStore, int syncObjectCache)
            : base(nextPropStore, syncObjectCache, 8, ResourceQueue.parentFilter,
                0x189C, 0x189F, 0x18A1, 0x18A0, 0x18A3, 0x18A2, 0x18A5, 0x18A4, "M-EQ8s"){
            CheckProject();
        }
    }
}
