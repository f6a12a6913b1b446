/*
 * Builds a ToolboxList controller with two taps, ResourceQueue.captionCount, the snapshot id
 * 0x157C and twelve TextFileLoader pairs. In each pair the first value is the save key and the
 * second is the forwarding id.
 */
using Util;

namespace AudioEngine {
    /**
    マルチタップディレイコントローラ
    パニング、ゲイン、ディレイタイム、LPF、LFO揺れ幅
    */
    public class TeltanexCollection : ToolboxList {
        public TeltanexCollection(ComponentSerializer nextPropStore, int syncObjectCache) : base(nextPropStore, syncObjectCache,
            2, ResourceQueue.captionCount, 0x157C, new TextFileLoader(0x157F, 0x157E), new TextFileLoader(0x1581,
            0x1580), new TextFileLoader(0x1583, 0x1582), new TextFileLoader(0x1585, 0x1584), new TextFileLoader(0x1587, 0x1586), new TextFileLoader(0x1589, 0x1588), new TextFileLoader(0x158B, 0x158A), new TextFileLoader(0x158D, 0x158C),
            new TextFileLoader(0x158F, 0x158E), new TextFileLoader(0x1591, 0x1590), new TextFileLoader(0x1593,
                0x1592), new TextFileLoader(0x1595, 0x1594)) {
        }
    }
}
