/*
 * Builds a simple delay controller on ViewOptions from ResourceQueue.sessionEnabled, the snapshot
 * id 0x708 and eleven id pairs. In each pair the first value is the save key and the second is the
 * id used for forwarding. The second value of the third pair, 0x70E, also goes to the base.
 */
using Util;

namespace AudioEngine {
    /**
    シンプルディレイコントローラ
    */
    public class DatabaseTable : ViewOptions {
        public const float keywordsCache = 1.0f;
        public const float cancelPosition = 2500.0f;

        public DatabaseTable(ComponentSerializer nextPropStore, int syncObjectCache) : base(nextPropStore, syncObjectCache, ResourceQueue.sessionEnabled, 0x708,
            new ReferenceSerializer(0x70B, 0x70A),
            new ReferenceSerializer(0x70D, 0x70C),
            new ReferenceSerializer(0x70F, 0x70E),
            new ReferenceSerializer(0x711, 0x710),
            new ReferenceSerializer(0x713, 0x712),
            new ReferenceSerializer(0x715, 0x714),
            new ReferenceSerializer(0x717, 0x716),
            new ReferenceSerializer(0x719, 0x718),
            new ReferenceSerializer(0x71B, 0x71A),
            new ReferenceSerializer(0x71D, 0x71C),
            new ReferenceSerializer(0x71F, 0x71E)) {
        }
    }
}
