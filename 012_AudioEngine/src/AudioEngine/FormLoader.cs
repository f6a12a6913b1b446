/*
 * Builds a multi-tap delay controller on ToolboxList with six taps, ResourceQueue.cancelToken, the
 * snapshot id 0xBB8 and twelve TextFileLoader pairs. In each pair the save key comes first and the
 * forwarding id second.
 */
using Util;

namespace AudioEngine {
    public class FormLoader : ToolboxList {
        public FormLoader(ComponentSerializer nextPropStore, int syncObjectCache) : base(nextPropStore, syncObjectCache,
            6, ResourceQueue.cancelToken, 0xBB8, new TextFileLoader(0xBBB, 0xBBA), new TextFileLoader(0xBBD,
            0xBBC), new TextFileLoader(0xBBF, 0xBBE), new TextFileLoader(0xBC1, 0xBC0), new TextFileLoader(0xBC3, 0xBC2), new TextFileLoader(0xBC5, 0xBC4), new TextFileLoader(0xBC7, 0xBC6), new TextFileLoader(0xBC9, 0xBC8),
            new TextFileLoader(0xBCB, 0xBCA), new TextFileLoader(0xBCD, 0xBCC), new TextFileLoader(0xBCF,
                0xBCE), new TextFileLoader(0xBD1, 0xBD0)) {
        }
    }
}
