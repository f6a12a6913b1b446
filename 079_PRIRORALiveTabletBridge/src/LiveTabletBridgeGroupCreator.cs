/*
 * Creates the tablet's assigner groups: each creator instance takes a unique prefix from a
 * process-wide counter, and BuildGroups constructs the shared-functions, screen-query, strip,
 * effects and effects-paging objects before calling BuildGroups on each, shared functions first.
 * The prefix and strip count are passed to the group objects that take them.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.AssignerGroups;
using PRIRORA.LiveTabletBridge.AssignerConfig;
using PRIRORA.LiveTabletBridge.AssignerConfig.GroupBuilders;
using PRIRORA.SmallScreen.AssignerConfig;

namespace PRIRORA.LiveTabletBridge
{
    public class LiveTabletBridgeGroupCreator
    {
        public string InstancePrefix { get; private set; }
        private static int s_instance = 1;
        private static readonly object s_instanceLock = new object();

        private readonly int m_numStrips;
        public LiveTabletBridgeGroupCreator(int numStrips)
        {
            lock (s_instanceLock)
            {
                // The lock keeps concurrent constructors from sharing a number: the first creator
                // gets "LiveTab1_", the second "LiveTab2_", and the counter is never reset.
                InstancePrefix = "LiveTab" + s_instance + "_";
                s_instance += 1;
            }

            m_numStrips = numStrips;
        }

        /// <summary>
        /// The group objects are created here, then each builds its groups in the order created.
        /// </summary>
        public void BuildGroups(TabletSelectedPathBlock selectedPathBlock)
        {
            GroupSharedFunctions globalAssignerGroupsSharedFunctions = new GroupSharedFunctions();

            ScreenQueryGroups screenQueryGroups = new ScreenQueryGroups(InstancePrefix);
            StripGroups stripGroups = new StripGroups(InstancePrefix, m_numStrips, selectedPathBlock);
            TabletFxGroups tabletFxGroups = new TabletFxGroups(InstancePrefix);
            
            var tabletEffectsGroupPagingFunctions = new TabletEffectsGroupPagingFunctions();

            globalAssignerGroupsSharedFunctions.BuildGroups();
            screenQueryGroups.BuildGroups();
            stripGroups.BuildGroups();
            tabletFxGroups.BuildGroups();
            tabletEffectsGroupPagingFunctions.BuildGroups();
        }
    }
}
