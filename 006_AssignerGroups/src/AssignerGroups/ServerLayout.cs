/*
 * ControlGroup collects control ids and sub-groups, registers itself with the GroupManager
 * singleton when built, and is moved between FunctionGroups or into a "No Function" state.
 * Sub-groups are first queued as ids or direct handles, then resolved once into an array on first
 * need; after that, further sub-group additions are rejected. UpdateDisk assigns the group to a
 * FunctionGroup, EditDrive detaches it and pushes "No Function" to its controls and, recursively,
 * its sub-groups, and AttachContext pushes the hidden flag down the same tree. All mutable state
 * is guarded by GroupManager.GroupContentLock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerGroups
{
    public class ControlGroup
    {
        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("ControlGroup", true);

        /// <summary>
        /// One pending sub-group entry; the public AddControlGroup overloads fill either the id or
        /// the handle and leave the other null.
        /// </summary>
        private class OptionsSet
        {
            public ControlGroupId ControlGroupId;
            public ControlGroup ControlGroup;
        }
        private readonly ControlGroupId groupName;
        /// <summary>
        /// Null until the pending list is resolved; afterwards an entry is null where the id could
        /// not be found.
        /// </summary>
        private ControlGroup[] subsidiaryGroups;
        /// <summary>
        /// The FunctionGroup this group is assigned to; while non-null, AddControl rejects new
        /// controls.
        /// </summary>
        private FunctionGroup currentGroupEntity;
        /// <summary>
        /// True once EditDrive has applied "No Function"; UpdateDisk clears it so a later EditDrive
        /// runs again.
        /// </summary>
        private bool isActivator;
        private bool hideOnFunctions;

        private readonly List<ControlId> elements = new List<ControlId>();
        /// <summary>
        /// Set to null after resolution, which is how AddSubGroupNow knows further sub-groups are
        /// no longer accepted.
        /// </summary>
        private List<OptionsSet> groupAwaitedProcessing = new List<OptionsSet>();

        public ControlGroup(ControlGroupId instanceName)
        {
            groupName = instanceName;
            isActivator = false;
            // Registration happens before any controls or sub-groups are added, so the manager
            // receives the group while it is still empty.
            Singleton<GroupManager>.Instance.AddControlGroup(this);
        }

        public ControlGroup(string instanceName, AssignerRegularity regularity, int regular, int index)
            : this(new ControlGroupId(instanceName, regularity, regular, index))
        { }

        private static readonly FunctionId NoFunctionId = new FunctionId("No Function", AssignerRegularity.PerConsole, 0, 0);
        /// <summary>
        /// UpdateStub compares by reference, so only this exact instance counts as the dummy; a
        /// separately built ControlId with the same name is treated as a real control.
        /// </summary>
        private static readonly ControlId DummyId = new ControlId("ControlGroup.DummyControlId", AssignerRegularity.PerConsole, 0, 0);

        public ControlGroupId Id { get { return groupName; } }

        public int NumControls { get { return elements.Count; } }

        public int NumControlGroups
        {
            get
            {
                lock (GroupManager.GroupContentLock)
                {
                    // Before resolution this counts pending entries, afterwards the array length,
                    // which includes entries left null for groups that were not found.
                    return subsidiaryGroups == null ? groupAwaitedProcessing.Count : subsidiaryGroups.Length;
                }
            }
        }

        public bool DisconnectedFromControls { get { return hideOnFunctions; } }

        internal static bool UpdateStub(ControlId instanceName)
        {
            return ReferenceEquals(instanceName, DummyId);
        }

        public ControlGroup AddControl(string instanceName, AssignerRegularity? regularity = null, int? regular = null, int? index = null)
        {
            // Missing parts default to this group's own Id; for example AddControl("X") on a group
            // with Id (PerConsole, 2, 3) adds ControlId("X", PerConsole, 2, 3).
            AddControl(GetDefaultControlIdToAdd(instanceName, regularity ?? Id.Regularity, regular ?? Id.Regular, index ?? Id.Index));

            return this;
        }

        /// <summary>
        /// Virtual hook, so derived groups can decide which ControlId the string overload builds.
        /// </summary>
        protected virtual ControlId GetDefaultControlIdToAdd(string controlName, AssignerRegularity regularity, int regular, int index)
        {
            return new ControlId(controlName, regularity, regular, index);
        }

        public ControlGroup AddControl(ControlId instanceName)
        {
            lock (GroupManager.GroupContentLock)
            {
                // Rejection is only traced, not thrown, and the call still returns this for
                // chaining.
                if (currentGroupEntity != null)
                {
                    TraceSource.TraceEvent(TraceEventType.Error, 0, "Cannot add {0} to group {1} as group already assigned", instanceName, Id);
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
        public ControlGroup AddDummyControl()
        {
            AddControl(DummyId);

            return this;
        }

        public ControlGroup AddControlGroup(string instanceName, AssignerRegularity? regularity = null, int? regular = null, int? index = null)
        {
            AddControlGroup(new ControlGroupId(instanceName, regularity ?? Id.Regularity, regular ?? Id.Regular, index ?? Id.Index));

            return this;
        }

        public ControlGroup AddControlGroup(ControlGroupId instanceName)
        {
            AddSubGroupNow(instanceName, null);

            return this;
        }

        public ControlGroup AddControlGroup(ControlGroup handle)
        {
            AddSubGroupNow(null, handle);

            return this;
        }
        
        private void AddSubGroupNow(ControlGroupId instanceName, ControlGroup handle)
        {
            lock (GroupManager.GroupContentLock)
            {
                // Null here means ResolveGroupsNow has already run.
                if (groupAwaitedProcessing == null)
                {
                    TraceSource.TraceEvent(TraceEventType.Error, 0, "Cannot add group {0} to group {1} as it has already been processed.", instanceName, Id);
                }
                else
                {
                    groupAwaitedProcessing.Add(new OptionsSet { ControlGroupId = instanceName, ControlGroup = handle });
                }
            }
        }

        internal void UpdateDisk(FunctionGroup instanceName)
        {
            lock (GroupManager.GroupContentLock)
            {
                // Reassigning the same FunctionGroup does nothing; otherwise the previous one is
                // told through SaveStub before the new one receives BatchBuildGroup.
                if (!ReferenceEquals(currentGroupEntity, instanceName))
                {
                    isActivator = false;
                    PerformDepart();
                    currentGroupEntity = instanceName;
                    currentGroupEntity.BatchBuildGroup(this);
                }
            }
        }

        private void PerformDepart()
        {
            lock (GroupManager.GroupContentLock)
            {
                if (currentGroupEntity != null)
                {
                    currentGroupEntity.SaveStub(this);
                    currentGroupEntity = null;
                }
            }
        }

        internal void EditDrive()
        {
            lock (GroupManager.GroupContentLock)
            {
                // After the first run, repeated EditDrive calls do nothing until UpdateDisk clears
                // the flag.
                if (!isActivator)
                {
                    // Set before the sub-groups are walked, so a nested call back into this
                    // group returns early.
                    isActivator = true;

                    // Detaching first leaves currentGroupEntity null, so the status report shows
                    // the "No Function" state.
                    PerformDepart();

                    foreach (ControlId currentControlId in elements)
                    {
                        // The dummy control is kept in the list but never sent to the assigner.
                        if (!UpdateStub(currentControlId))
                        {
                            Singleton<GroupManager>.Instance.GroupContentAssigner.SortVector(currentControlId, NoFunctionId);
                        }
                    }

                    // Resolution guarantees subsidiaryGroups is non-null before the loop below.
                    ResolveGroups();

                    // A sub-group that could not be found is stored as null, and is skipped here.
                    foreach (ControlGroup group in subsidiaryGroups)
                    {
                        if (group != null)
                        {
                            group.EditDrive();
                        }
                    }
                }
            }
        }

        public void AttachContext(bool instanceName)
        {
            lock (GroupManager.GroupContentLock)
            {
                // Only process hidden controls if the state has changed.
                bool oldState = hideOnFunctions;
                hideOnFunctions = instanceName;

                // Beyond the state check, the hidden flag is still propagated to every sub-group
                // on every call, even when unchanged.
                if (oldState && !instanceName)
                {
                    if (currentGroupEntity != null)
                    {
                        currentGroupEntity.FindToolbox(this);
                    }
                }
                
                ResolveGroups();

                foreach (ControlGroup group in subsidiaryGroups)
                {
                    if (group != null)
                    {
                        group.AttachContext(instanceName);
                    }
                }
            }
        }

        private void ResolveGroupsNow()
        {
            lock (GroupManager.GroupContentLock)
            {
                if (groupAwaitedProcessing != null)
                {
                    int count = groupAwaitedProcessing.Count;
                    // The array keeps the order and length of the pending list, so unfound entries
                    // keep their slot.
                    ControlGroup[] resolved = new ControlGroup[count];

                    for (int i = 0; i < count; i++)
                    {
                        OptionsSet entry = groupAwaitedProcessing[i];

                        ControlGroup subGroup = entry.ControlGroup;
                        if (subGroup == null)
                        {
                            // The id lookup runs at resolution time, not when the id was added, so
                            // the referenced group only has to be registered by then.
                            subGroup = Singleton<GroupManager>.Instance.FindControlGroup(entry.ControlGroupId);
                            if (subGroup == null)
                            {
                                TraceSource.TraceEvent(TraceEventType.Error, 0, "Failed to find ControlGroup {0}", entry.ControlGroupId);
                            }
                        }

                        resolved[i] = subGroup;
                    }

                    // Published only once filled, as ResolveGroups reads it without the lock.
                    subsidiaryGroups = resolved;

                    // From here on AddSubGroupNow rejects additions and NumControlGroups reports
                    // the array length.
                    groupAwaitedProcessing = null;
                }
            }
        }

        private void ResolveGroups()
        {
            // Checked outside the lock; ResolveGroupsNow checks groupAwaitedProcessing again
            // inside the lock, so concurrent callers resolve only once.
            if (subsidiaryGroups == null)
            {
                ResolveGroupsNow();
            }
        }

        /// <summary>
        /// Prints the assignment status; an assigned FunctionGroup takes precedence over the "No
        /// Function" flag.
        /// </summary>
        internal void BatchBuildIcon()
        {
            lock (GroupManager.GroupContentLock)
            {
                if (currentGroupEntity != null)
                {
                    Console.WriteLine("Currently assigned to FunctionGroup:");
                    Console.WriteLine(" {0}", currentGroupEntity.Id);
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

        /// <summary>
        /// Prints the contents; it forces resolution, so after printing, no more sub-groups can be
        /// added.
        /// </summary>
        internal void ChangeGroup()
        {
            lock (GroupManager.GroupContentLock)
            {
                Console.WriteLine("Contains Controls:");
                if (!elements.Any())
                {
                    Console.WriteLine(" None");
                }
                else
                {
                    foreach (ControlId control in elements)
                    {
                        Console.WriteLine(" {0}", control);
                    }
                }
                Console.WriteLine();

                Console.WriteLine("Contains Control Groups:");
                ResolveGroups();
                if (!subsidiaryGroups.Any())
                {
                    Console.WriteLine(" None");
                }
                else
                {
                    foreach (ControlGroup group in subsidiaryGroups)
                    {
                        // Sub-groups that could not be resolved, or whose Id is null, are printed
                        // as MISSING.
                        Console.WriteLine(" {0}", group != null && group.Id != null ? group.Id.ToString() : "MISSING");
                    }
                }
            }
        }

        /// <summary>
        /// Returns the live list rather than a copy, and reads it without taking the lock.
        /// </summary>
        public IReadOnlyList<ControlId> GetControlIds()
        {
            return elements;
        }

        /// <summary>
        /// Returns the resolved array, which may contain null entries for groups that were not
        /// found.
        /// </summary>
        internal IReadOnlyList<ControlGroup> EditSymbol()
        {
            ResolveGroups();
            return subsidiaryGroups;
        }

        public IEnumerable<ControlGroupId> GetContainedControlGroupIds()
        {
            lock (GroupManager.GroupContentLock)
            {
                // Before resolution the ids come from the pending entries, taking a handle's Id
                // where one was given; after resolution, unfound entries yield null. ToArray takes
                // the snapshot while the lock is held.
                return subsidiaryGroups != null ? subsidiaryGroups.Select(group => group?.Id).ToArray()
                                                : groupAwaitedProcessing.Select(entry => entry.ControlGroup != null ? entry.ControlGroup.Id : entry.ControlGroupId).ToArray();
            }
        }

        public override string ToString()
        {
            // Object.ToString supplies the full type name, which is followed by the group id.
            StringBuilder sb = new StringBuilder(base.ToString(), 128);

            sb.Append(" ID: ").Append(Id);

            return sb.ToString();
        }
    }
}
