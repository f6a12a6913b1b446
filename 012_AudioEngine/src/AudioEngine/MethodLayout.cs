/*
 * Builds a ToolboxList controller with four taps, ResourceQueue.nodeLength, the snapshot id 0x1518
 * and twelve TextFileLoader pairs. In each pair the first value is the save key and the second is
 * the forwarding id.
 */
using Util;

namespace AudioEngine {
    /**
    * マルチタップディレイコントローラ
    * パニング、ゲイン、ディレイタイム、LPF、LFO揺れ幅
    */
    public class MethodLayout : ToolboxList {
        public MethodLayout(ComponentSerializer nextPropStore, int syncObjectCache) : base(nextPropStore, syncObjectCache,
            4, ResourceQueue.nodeLength, 0x1518, new TextFileLoader(0x151B, 0x151A), new TextFileLoader(0x151D,
            0x151C), new TextFileLoader(0x151F, 0x151E), new TextFileLoader(0x1521, 0x1520), new TextFileLoader(0x1523, 0x1522), new TextFileLoader(0x1525, 0x1524), new TextFileLoader(0x1527, 0x1526), new TextFileLoader(0x1529, 0x1528),
            new TextFileLoader(0x152B, 0x152A), new TextFileLoader(0x152D, 0x152C), new TextFileLoader(0x152F,
                0x152E), new TextFileLoader(0x1531, 0x1530)) {
        }
    }
}
