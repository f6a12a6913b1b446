/*
 * Builds, once at construction, a lookup of EmulatorTree nodes keyed by regularity and regular
 * number, with the EditingGroup regular 0 node as the parent of every StudioComponents and
 * MonoSummingMeterBlock node, each group added only when its option is set. SaveStream then finds
 * a node by that same pair.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class AssistantContext
    {
        /// <summary>
        /// Each regularity and regular pair maps to one node, and Add throws on a repeated pair, so
        /// each pair can be registered only once.
        /// </summary>
        private readonly Dictionary<RegularAndRegularity, EmulatorTree> activeSession = new Dictionary<RegularAndRegularity, EmulatorTree>();

        public AssistantContext()
        {
            var tmpRegularTree = ChangeMemory(AssignerRegularity.EditingGroup, 0);
            if (Options.Options.HasStudioMonitors)
            {
                foreach (var tmpRegular in AssignerRegularityHelper.AllRegulars(AssignerRegularity.StudioComponents))
                {
                    ChangeMemory(AssignerRegularity.StudioComponents, tmpRegular, tmpRegularTree);
                }
            }

            if (Options.Options.HasMonitorSection)
            {
                foreach (var tmpRegular in AssignerRegularityHelper.AllRegulars(AssignerRegularity.MonoSummingMeterBlock))
                {
                    ChangeMemory(AssignerRegularity.MonoSummingMeterBlock, tmpRegular, tmpRegularTree);
                }
            }
        }

        public EmulatorTree SaveStream(AssignerRegularity parentLock, int activeSession)
        {
            EmulatorTree tmpRet;
            // TryGetValue leaves tmpRet null when the pair was never registered, so callers get
            // null for an unknown pair or a disabled option group.
            this.activeSession.TryGetValue(new RegularAndRegularity(parentLock, activeSession), out tmpRet);
            return tmpRet;
        }

        private EmulatorTree ChangeMemory(AssignerRegularity assigner, int regular, EmulatorTree tree = null)
        {
            // A null tree makes the new node a root, as for the EditingGroup node.
            var result = new EmulatorTree(assigner, regular, tree);
            activeSession.Add(new RegularAndRegularity(assigner, regular), result);
            return result;
        }
    }
}
