using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AssignerGroups
{
    public class ServerLayout
    {
        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("ControlGroup", true);

        private class OptionsSet
        {
            public ControlGroupId ControlGroupId;
            public ServerLayout ControlGroup;
        }
        private readonly ControlGroupId groupName;
        private ServerLayout[] subsidiaryGroups;
        private PartitionEventArgs currentGroupEntity;
        private bool isActivator;
        private bool hideOnFunctions;

        private readonly List<NetworkControlId> elements = new List<NetworkControlId>();
        private List<OptionsSet> groupAwaitedProcessing = new List<OptionsSet>();

        public ServerLayout(ControlGroupId instanceName)
        {
            groupName = instanceName;
            isActivator = false;
            Singleton<GroupSite>.Instance.RegisterActivator(this);
        }

        public ServerLayout(string instanceName, AssignerRegularity regularity, int regular, int index)
            : this(new ControlGroupId(instanceName, regularity, regular, index))
        { }

        private static readonly NetworkFunctionId NoFunctionId = new NetworkFunctionId("No Function", AssignerRegularity.Undefined, 0, 0, AssignerFunctionLocation.NoWhere);
        private static readonly NetworkControlId DummyId = new NetworkControlId("ControlGroup.DummyControlId", AssignerRegularity.Undefined, 0, 0, AssignerControlLocation.NoWhere);

        public ControlGroupId GenerateDockingPane { get { return groupName; } }

        public int DisableWindow { get { return elements.Count; } }

        public int ExitActivator
        {
            get
            {
                lock (GroupSite.handlerDisposed)
                {
                    // Before resolution the count comes from the pending list, and afterwards from
                    // the resolved array.
                    return subsidiaryGroups == null ? groupAwaitedProcessing.Count : subsidiaryGroups.Length;
                }
            }
        }

        public bool SortReference { get { return hideOnFunctions; } }

        internal static bool CleanAddin(NetworkControlId instanceName)
        {
            // Matching is by reference, so only the shared placeholder instance counts, not an
            // identifier that is merely equal to it.
            return ReferenceEquals(instanceName, DummyId);
        }

        public ServerLayout InsertSymbol(string instanceName, AssignerRegularity? regularity = null, int? regular = null, int? index = null, AssignerControlLocation optional = AssignerControlLocation.NoWhere)
        {
            // Any part left unspecified is taken from this group's own identifier.
            InsertSymbol(new NetworkControlId(instanceName, regularity ?? GenerateDockingPane.Regularity, regular ?? GenerateDockingPane.Regular, index ?? GenerateDockingPane.Index, optional));

            return this;
        }

        public ServerLayout InsertSymbol(ControlId instanceName, AssignerControlLocation optional = AssignerControlLocation.NoWhere)
        {
            InsertSymbol(new NetworkControlId(instanceName, optional));

            return this;
        }

        public ServerLayout InsertSymbol(NetworkControlId instanceName)
        {
            lock (GroupSite.handlerDisposed)
            {
                // Once the group is attached to a function group its control list is fixed, and
                // the attempt is only traced as an error.
                if (currentGroupEntity != null)
                {
                    TraceSource.TraceEvent(TraceEventType.Error, 0, "Cannot add {0} to group {1} as group already assigned", instanceName, GenerateDockingPane);
                }
                else
                {
                    elements.Add(instanceName);
                }
            }

            return this;
        }

        /// <summary>
        /// Add the dummy control to the list of controls
        /// </summary>
        /// <returns></returns>
        public ServerLayout CheckMenuItem()
        {
            InsertSymbol(DummyId);

            return this;
        }

        public ServerLayout NavigateDialog(string instanceName, AssignerRegularity? regularity = null, int? regular = null, int? index = null)
        {
            NavigateDialog(new ControlGroupId(instanceName, regularity ?? GenerateDockingPane.Regularity, regular ?? GenerateDockingPane.Regular, index ?? GenerateDockingPane.Index));

            return this;
        }

        public ServerLayout NavigateDialog(ControlGroupId instanceName)
        {
            AddSubGroupNow(instanceName, null);

            return this;
        }

        public ServerLayout NavigateDialog(ServerLayout handle)
        {
            AddSubGroupNow(null, handle);

            return this;
        }
        
        private void AddSubGroupNow(ControlGroupId instanceName, ServerLayout handle)
        {
            lock (GroupSite.handlerDisposed)
            {
                if (groupAwaitedProcessing == null)
                {
                    TraceSource.TraceEvent(TraceEventType.Error, 0, "Cannot add group {0} to group {1} as it has already been processed.", instanceName, GenerateDockingPane);
                }
                else
                {
                    groupAwaitedProcessing.Add(new OptionsSet { ControlGroupId = instanceName, ControlGroup = handle });
                }
            }
        }

        internal void UpdateDisk(PartitionEventArgs instanceName)
        {
            lock (GroupSite.handlerDisposed)
            {
                // Reassigning the group that is already attached does nothing, so the function
                // group is never notified twice for the same attachment.
                if (!ReferenceEquals(currentGroupEntity, instanceName))
                {
                    // Clearing the flag lets a later EditDrive apply "No Function" again once this
                    // assignment ends.
                    isActivator = false;
                    // Detach from the previous function group before attaching to the new one, so
                    // the group is never held by two function groups at once.
                    PerformDepart();
                    currentGroupEntity = instanceName;
                    currentGroupEntity.ConnectBitmap(this);
                }
            }
        }

        private void PerformDepart()
        {
            lock (GroupSite.handlerDisposed)
            {
                if (currentGroupEntity != null)
                {
                    currentGroupEntity.OpenQueue(this);
                    currentGroupEntity = null;
                }
            }
        }

        internal void EditDrive()
        {
            lock (GroupSite.handlerDisposed)
            {
                // The flag makes this a one-time operation per assignment; repeated calls do
                // nothing until UpdateDisk resets it.
                if (!isActivator)
                {
                    PerformDepart();

                    foreach (NetworkControlId currentControlId in elements)
                    {
                        // The placeholder control only keeps a group non-empty and is never given
                        // a function.
                        if (!CleanAddin(currentControlId))
                        {
                            Singleton<GroupSite>.Instance.GroupContentAssigner.PrintStub(currentControlId, NoFunctionId);
                        }
                    }

                    // Sub-groups are resolved lazily, so this must run before the loop below reads
                    // subsidiaryGroups.
                    ResolveGroups();

                    // A sub-group that could not be found is stored as null, and reaching one here
                    // throws.
                    foreach (ServerLayout group in subsidiaryGroups)
                    {
                        group.EditDrive();
                    }

                    isActivator = true;
                }
            }
        }

        public void AttachContext(bool instanceName)
        {
            lock (GroupSite.handlerDisposed)
            {
                // Only process hidden controls if the state has changed.
                bool oldState = hideOnFunctions;
                hideOnFunctions = instanceName;

                // Only a change from hidden to shown releases the node held by the function group;
                // other transitions just record the new state.
                if (oldState && !instanceName)
                {
                    if (currentGroupEntity != null)
                    {
                        currentGroupEntity.FreeNode(this);
                    }
                }
                
                ResolveGroups();

                // The new state is passed to every nested group whether or not this group's own
                // state changed.
                foreach (ServerLayout group in subsidiaryGroups)
                {
                    group.AttachContext(instanceName);
                }
            }
        }

        private void ResolveGroupsNow()
        {
            lock (GroupSite.handlerDisposed)
            {
                // After the first resolution the pending list is null, so later calls keep the
                // array they already have.
                if (groupAwaitedProcessing != null)
                {
                    int count = groupAwaitedProcessing.Count;
                    subsidiaryGroups = new ServerLayout[count];

                    for (int i = 0; i < count; i++)
                    {
                        OptionsSet entry = groupAwaitedProcessing[i];

                        ServerLayout subGroup = entry.ControlGroup;
                        if (subGroup == null)
                        {
                            // A sub-group added by identifier is looked up only at resolution
                            // time, so it may be created after this group names it.
                            subGroup = Singleton<GroupSite>.Instance.ExtractProject(entry.ControlGroupId);
                            if (subGroup == null)
                            {
                                TraceSource.TraceEvent(TraceEventType.Error, 0, "Failed to find ControlGroup {0}", entry.ControlGroupId);
                            }
                        }

                        // A lookup that fails leaves a null slot, keeping each position in step
                        // with the order of the pending list.
                        subsidiaryGroups[i] = subGroup;
                    }

                    // Setting the list to null marks the group as processed; AddSubGroupNow then
                    // refuses any further sub-groups.
                    groupAwaitedProcessing = null;
                }
            }
        }

        private void ResolveGroups()
        {
            // This check is made without the lock; ResolveGroupsNow takes the lock and checks the
            // pending list again.
            if (subsidiaryGroups == null)
            {
                ResolveGroupsNow();
            }
        }

        internal void BatchBuildIcon()
        {
            lock (GroupSite.handlerDisposed)
            {
                if (currentGroupEntity != null)
                {
                    Console.WriteLine("Currently assigned to FunctionGroup:");
                    Console.WriteLine(" {0}", currentGroupEntity.FreeLine);
                }
                else if (isActivator)
                {
                    Console.WriteLine("Currently applying \"No Function\" to all Controls");
                }
                else
                {
                    Console.WriteLine("Not currently assigned to any FunctionGroup.");
                }
            }
        }

        internal void ChangeGroup()
        {
            lock (GroupSite.handlerDisposed)
            {
                Console.WriteLine("Contains Controls:");
                if (!elements.Any())
                {
                    Console.WriteLine(" None");
                }
                else
                {
                    foreach (NetworkControlId control in elements)
                    {
                        Console.WriteLine(" {0}", control);
                    }
                }
                Console.WriteLine();

                Console.WriteLine("Contains Control Groups:");
                ResolveGroups();
                // The empty message prints only when no sub-groups were added at all; a null entry
                // is listed as MISSING.
                if (!subsidiaryGroups.Any())
                {
                    Console.WriteLine(" None");
                }
                else
                {
                    foreach (ServerLayout group in subsidiaryGroups)
                    {
                        Console.WriteLine(" {0}", group != null && group.GenerateDockingPane != null ? group.GenerateDockingPane.ToString() : "MISSING");
                    }
                }
            }
        }

        internal IEnumerable<NetworkControlId> QuoteAddin()
        {
            // The live list is returned, so a caller that enumerates it while controls are added
            // on another thread is not protected by the lock.
            return elements;
        }

        internal IEnumerable<ServerLayout> ProcessTextFile()
        {
            ResolveGroups();
            return subsidiaryGroups;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(base.ToString(), 128);

            sb.Append(" ID: ").Append(GenerateDockingPane);

            return sb.ToString();
        }
    }
}
