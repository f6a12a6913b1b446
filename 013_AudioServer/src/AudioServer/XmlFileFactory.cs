/*
 * Keeps a per-leg routing map on top of NetworkHelper. inputSlots remembers the input slot set for
 * each leg, and outputSlots points a leg at another leg's input, defaulting to itself.
 * MakeInputRoute stores the input and routes it to every leg mapped to that leg. DisconnectMemory
 * remaps one leg and reroutes it, and CloneTeltanex drops entries for legs beyond the current
 * count. Both maps share one lock.
 */
namespace AudioServer
{
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.AudioEngineLib;

    internal class XmlFileFactory
        : NetworkHelper
    {
        readonly Dictionary<int, int> inputSlots = new Dictionary<int, int>();
        readonly Dictionary<int, int> outputSlots = new Dictionary<int, int>();
        readonly object syncInputSlots = new object();

        public XmlFileFactory(int dialogId, MenuDesigner.ResourceProvider subPath, TreeNodeScope dataListView)
            : base(dialogId, subPath, dataListView)
        {
        }

        int GetLegOutputSlot(int leg)
        {
            int result;

            lock (syncInputSlots)
            {
                if (!outputSlots.TryGetValue(leg, out result))
                {
                    // Unmapped legs map to themselves; leg 2 with no entry, for example, returns
                    // 2.
                    result = leg;
                }
            }
            return result;
        }

        int GetLegInputSlot(int leg)
        {
            int result;

            lock (syncInputSlots)
            {
                if (!inputSlots.TryGetValue(leg, out result))
                {
                    // Legs with no stored input read as SILENCE.
                    result = FixedRoutes.SILENCE;
                }
            }
            return result;
        }

        public override bool MakeInputRoute(int inputSlot, int leg = 0)
        {
            bool needed = true;

            lock (syncInputSlots)
            {
                inputSlots[leg] = inputSlot;
            }

            int numLegs = NumLegs();

            // With outputSlots holding {1→0}, for example, setting leg 0 routes both leg 0 and leg
            // 1. The result is true only if every base route succeeds.
            for (int i = 0; i < numLegs; ++i)
            {
                if (GetLegOutputSlot(i) != leg) continue;

                needed &= base.MakeInputRoute(inputSlot, i);
            }
            return needed;
        }

        public void DisconnectMemory(int sourceLeg, int newSourceOutputSlot)
        {
            int? inputSlot = null;

            lock (syncInputSlots)
            {
                // Remapping happens only for an in-range leg whose mapping actually changes. The
                // lock is re-entrant, so the nested lookups work, and the route call runs outside
                // it.
                if ((GetLegOutputSlot(sourceLeg) != newSourceOutputSlot)
                    && (sourceLeg < NumLegs()))
                {
                    outputSlots[sourceLeg] = newSourceOutputSlot;

                    inputSlot = GetLegInputSlot(newSourceOutputSlot);
                }
            }

            if (inputSlot != null)
            {
                base.MakeInputRoute(inputSlot.Value, sourceLeg);
            }
        }
        protected override void CloneTeltanex()
        {
            var files = new SelectionList();
            files.itemIndex = NumLegs();
            lock (syncInputSlots)
            {
                // Keys at or above the leg count are copied with ToArray before removal, so the
                // dictionaries are not modified while they are being enumerated.
                foreach (int key in inputSlots.Keys.Where(files.ReplacePage).ToArray( ))
                {
                    inputSlots.Remove(key);
                }
                foreach (int key in outputSlots.Keys.Where(files.ShowNetwork).ToArray( ))
                {
                    outputSlots.Remove(key);
                }
            }
        }
        sealed class SelectionList
        {
            public int itemIndex;
            internal bool ReplacePage(int key) => key >= this.itemIndex;
            internal bool ShowNetwork(int key) => key >= this.itemIndex;
        }
    }
}
