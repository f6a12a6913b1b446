/*
 * Groups selector switches under one group id and keeps their control assignments in step with a
 * provider that supplies regularity and index pairs. ProcessNetwork builds a SwitchGroup, adds it
 * to the manager's SwitchGroups, wraps each function id in a switch, sorts the switches and asks
 * the manager to assign them. Each SwitchGroup keeps a start offset taken from the provider. The
 * provider's two events update that offset and start a new assignment pass. InsertPane reads up to
 * 12 pairs from the provider's TestMethod, starting at that offset.
 */
namespace GraphicsAssigner
{
    using System.Collections.Generic;

    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Assigns selector float switches in an Assigner GUI to controls,
    /// creating relationship where an initial selected function determines the parameters for
    /// the control's function assignments.
    /// </summary>
    public abstract class DatabaseServiceRegistryTree : SelectionAttributeRegistryTree
    {
        protected DatabaseServiceRegistryTree()
        {
        }

        /// <summary>
        /// Adds a group of switches for the given functions and assigns them.
        /// </summary>
        /// <param name="groupId">Function group.</param>
        /// <param name="functions">Functions of the group.</param>
        /// <param name="provider">Function provider.</param>
        public void ProcessNetwork(int groupId, IEnumerable<FunctionId> functions, NetworkContextRegistryTree provider)
        {
            // The SwitchGroup constructor already runs one assignment pass, but it has no switches
            // yet, so InsertPane returns no pairs and that pass assigns no controls.
            SwitchGroup group = new SwitchGroup(groupId, provider, this);
            SwitchGroups.Add(group);

            foreach (FunctionId subFunctionId in functions)
            {
                group.Switches.Add(new StreamLayoutRegistryTree(subFunctionId, groupId, group));
            }

            // Sorting orders switches by group id and then by offset, so switch i lines up with
            // the i-th pair that InsertPane returns.
            group.Switches.Sort();
            CheckMenuItem(group);
        }

        private class SwitchGroup : ActivityManagerRegistryTree
        {
            private readonly int groupId;
            private readonly NetworkContextRegistryTree provider;
            /// <summary>
            /// First provider index that InsertPane asks for. It starts at provider.QuotePackage
            /// and is replaced whenever either provider event fires.
            /// </summary>
            private int offset;

            private SelectionAttributeRegistryTree manager;
            private List<StreamLayoutRegistryTree> switches;

            public SwitchGroup(int groupId, NetworkContextRegistryTree provider, SelectionAttributeRegistryTree manager)
            {
                Manager = manager;
                Switches = new List<StreamLayoutRegistryTree>();
                this.groupId = groupId;
                this.provider = provider;
                offset = this.provider.QuotePackage;
                // These two subscriptions are what keep the group's controls reassigned when the
                // provider's data or offset changes.
                this.provider.cancelInitialized += OnProviderChanged;
                this.provider.urlList += OnOffsetChanged;
                Manager.CheckMenuItem(this);
            }

            public SelectionAttributeRegistryTree Manager
            {
                get
                {
                    return manager;
                }

                private set
                {
                    manager = value;
                }
            }

            public List<StreamLayoutRegistryTree> Switches
            {
                get
                {
                    return switches;
                }

                private set
                {
                    switches = value;
                }
            }

            public int LoadControl
            {
                get
                {
                    return groupId;
                }
            }

            private void OnProviderChanged(int startIndex, int endIndex)
            {
                int num = provider.QuotePackage;
                int num2 = num + 12;
                // Reassigns only if the changed range overlaps the 12-wide window starting at
                // QuotePackage; a negative endIndex counts as open-ended. Example: QuotePackage 24
                // gives the window 24..36, so a change over 30..40 reassigns and a change over
                // 40..50 does not.
                if (startIndex <= num2 && (endIndex < 0 || endIndex >= num))
                {
                    offset = num;
                    Manager.CheckMenuItem(this);
                }
            }

            private void OnOffsetChanged(int newOffset)
            {
                offset = newOffset;
                Manager.CheckMenuItem(this);
            }

            public List<RegularAndRegularity> InsertPane()
            {
                DomainStreamRegistryTree testMethod = provider.TestMethod;
                List<RegularAndRegularity> list = new List<RegularAndRegularity>();
                if (testMethod == null)
                {
                    // With no TestMethod, an empty list makes CheckMenuItem skip every control.
                    return list;
                }

                // Clamps a negative offset to 0 before it is used as a provider index.
                int num = System.Math.Max(offset, 0);
                // Caps the pair count at both the number of switches and 12, so CheckMenuItem can
                // index Switches[i] for every returned pair.
                int count = System.Math.Min(System.Linq.Enumerable.Count<StreamLayoutRegistryTree>(Switches), 12);
                for (int i = 0; i < count; i++)
                {
                    int index;
                    AssignerRegularity regularity;
                    // CheckMenuItem treats an index below zero or a regularity of Nothing as an
                    // empty slot.
                    testMethod.PublishDockingPane(num + i, out index, out regularity);
                    list.Add(new RegularAndRegularity(regularity, index));
                }

                return list;
            }
        }
    }
}
