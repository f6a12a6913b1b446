using PRIRORA.NetworkTypes;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
namespace PRIRORA.AssignerGroups
{
    #region Using Directives


    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    #endregion

    /// <summary>
    /// Represents a container which consists of other <see cref="NetworkControlId"/>s and references to other <see cref="PaneSite"/>s.
    /// </summary>
    /// <remarks>
    ///     All other <see cref="PaneSite"/>s defined in this group are considered to be sub-groups of this group.
    /// </remarks>
    public class PaneSite
    {
        #region Fields

        /// <summary>
        /// Stores the ID which defines this <see cref="PaneSite"/> and all it's Controls.
        /// </summary>
        private readonly ControlGroupId id;

        /// <summary>
        /// Stores the other <see cref="PaneSite"/>s which are defined in this group as Sub-groups of this group.
        /// </summary>
        /// <remarks>
        ///     To avoid a call to <see cref="ToolbarStack.ProcessQueue(ControlGroupId)"/> on a <see cref="PaneSite"/> which is already being defined, This set is only set once the recipe has completed processing.
        /// </remarks>
        private PaneSite[] subGroups;

        /// <summary>
        /// Stores the function group which is currently assigned to this <see cref="PaneSite"/>.
        /// </summary>
        private ComponentSet functionGroup;

        /// <summary>
        /// Stores whether or not this <see cref="PaneSite"/> processed the Controls it contains.
        /// </summary>
        /// <remarks>
        ///     This is to avoid a call to <see cref="PaneSite.OrderTreeNode"/> break the execution of an existing recipe.
        /// </remarks>
        private bool processed;

        /// <summary>
        /// Stores whether or not this <see cref="PaneSite"/>s sub Controls will be Disabled.
        /// </summary>
        private bool disabled;

        /// <summary>
        /// Stores the Controls which are defined in this <see cref="PaneSite"/>.
        /// </summary>
        private readonly List<NetworkControlId> controls = new List<NetworkControlId>();

        /// <summary>
        /// Stores the sub-groups added to this <see cref="PaneSite"/> until they are resolved into <see cref="subGroups"/>.
        /// </summary>
        private List<SubGroupReference> pendingSubGroups = new List<SubGroupReference>();

        #endregion

        #region Constructors and Destructors


        /// <summary>
        /// Registration with the toolbar stack happens last, so the group it receives already
        /// carries its id and starts out unprocessed.
        /// </summary>
        public PaneSite(ControlGroupId childHandler)
        {
            this.id = childHandler;
            this.processed = false;
            Singleton<ToolbarStack>.Instance.CheckToolbox(this);
        }


        public PaneSite(
            string childHandler, AssignerRegularity sessionPosition, int idInstance, int userDataAvailable)
            : this(new ControlGroupId(childHandler, sessionPosition, idInstance, userDataAvailable))
        {
        }


        #endregion

        #region Constants

        /// <summary>
        /// Represents a dummy <see cref="NetworkControlId"/> which is used as a place-holder in <see cref="PaneSite"/> when no <see cref="NetworkControlId"/> is specified in the recipe.
        /// </summary>
        private static readonly NetworkControlId DefaultControl = new NetworkControlId(
            "ControlGroup.DummyControlId", AssignerRegularity.Untracked, 0, 0, AssignerControlLocation.Local);

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("ControlGroup", true);

        /// <summary>
        /// Represents a dummy <see cref="NetworkFunctionId"/> which is used as a place-holder in <see cref="PaneSite"/> when no <see cref="NetworkFunctionId"/> is specified in the recipe.
        /// </summary>
        private static readonly NetworkFunctionId DefaultFunction = new NetworkFunctionId(
            "No Function", AssignerRegularity.Untracked, 0, 0, AssignerFunctionLocation.Local);

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets an ID of this <see cref="PaneSite"/>.
        /// </summary>
        public ControlGroupId CloseConfig
        {
            get
            {
                return this.id;
            }
        }

        /// <summary>
        /// Gets an count of how many immediate Control IDs are assigned to this <see cref="PaneSite"/>.
        /// </summary>
        public int DisableNode
        {
            get
            {
                return this.controls.Count;
            }
        }

        /// <summary>
        /// Gets an count of how many immediate <see cref="PaneSite"/> IDs are assigned to this <see cref="PaneSite"/>.
        /// </summary>
        public int ChangeMethod
        {
            get
            {
                lock (ToolbarStack.nameHandle)
                {
#pragma warning disable 612
                    // Before resolution the count comes from the pending references, and
                    // afterwards from the resolved array. Both are read under the shared lock, so
                    // a concurrent resolve cannot swap them mid-read.
                    return this.subGroups == null ? this.pendingSubGroups.Count : this.subGroups.Length;
#pragma warning restore 612
                }
            }
        }

        /// <summary>
        /// Gets a Value indicating whether or not this group is disabled.
        /// </summary>
        public bool FindDockingPane
        {
            get
            {
                return this.disabled;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Checks if a <see cref="NetworkControlId"/> equals the <see cref="PaneSite.DefaultControl"/> form.
        /// </summary>
        /// <param name="childHandler">The <see cref="NetworkControlId"/> to check.</param>
        /// <returns>True if the <paramref name="childHandler"/> is the DefaultControl; False otherwise.</returns>
        internal static bool CleanTextFile(NetworkControlId childHandler)
        {
            // This is a reference comparison, not a value comparison. Only the shared
            // DefaultControl instance matches, so a control built with the same name and values
            // still counts as a real control.
            return ReferenceEquals(childHandler, DefaultControl);
        }

        /// <summary>
        /// Adds a <see cref="NetworkControlId"/> to the Controls to be defined by this <see cref="PaneSite"/>.
        /// </summary>
        /// <param name="childHandler">The name of the <see cref="NetworkControlId"/> to add.</param>
        /// <param name="sessionPosition">The <see cref="AssignerRegularity"/> of the <see cref="NetworkControlId"/> to add.</param>
        /// <param name="idInstance">The ID of the <see cref="NetworkControlId"/> to add.</param>
        /// <param name="userDataAvailable">The Iteration ID of the <see cref="NetworkControlId"/> to add.</param>
        /// <param name="containerInstance">The functional location of the <see cref="NetworkControlId"/> to add.</param>
        public void Exit(
            string childHandler, AssignerRegularity? sessionPosition = null, int? idInstance = null,
            int? userDataAvailable = null, AssignerControlLocation containerInstance = AssignerControlLocation.Local)
        {
            // Any value left null falls back to this group's own regularity, ID and iteration. For
            // example, a group with ID 5 and iteration 2 yields a control with ID 5 and iteration
            // 2 unless other values are given.
            Exit(
                new NetworkControlId(
                    childHandler,
                    sessionPosition ?? this.CloseConfig.Regularity,
                    idInstance ?? this.CloseConfig.Regular,
                    userDataAvailable ?? this.CloseConfig.Index,
                    containerInstance));
        }

        /// <summary>
        /// Adds a <see cref="NetworkControlId"/> to the Controls to be defined by this <see cref="PaneSite"/>.
        /// </summary>
        /// <param name="childHandler">The <see cref="ControlId"/> of the <see cref="NetworkControlId"/> to add.</param>
        /// <param name="sessionPosition">The functional location of the <see cref="NetworkControlId"/>.</param>
        public void Exit(ControlId childHandler, AssignerControlLocation sessionPosition = AssignerControlLocation.Local)
        {
            Exit(new NetworkControlId(childHandler, sessionPosition));
        }

        /// <summary>
        /// Adds a new <see cref="NetworkControlId"/> to the Controls to be defined by this <see cref="PaneSite"/>.
        /// </summary>
        /// <param name="childHandler">The <see cref="NetworkControlId"/> to add.</param>
        public void Exit(NetworkControlId childHandler)
        {
            lock (ToolbarStack.nameHandle)
            {
                // Once a function group is assigned, the control list is frozen. Later additions
                // are traced as errors and dropped rather than thrown.
                if (this.functionGroup != null)
                {
                    traceSource.TraceEvent(
                        TraceEventType.Error,
                        0,
                        "Cannot add {0} to group {1} as group already assigned",
                        childHandler,
                        this.CloseConfig);
                }
                else
                {
                    this.controls.Add(childHandler);
                }
            }
        }

        /// <summary>
        /// Adds the <see cref="PaneSite.DefaultControl"/> place-holder to the Controls of this <see cref="PaneSite"/>.
        /// </summary>
        public void ToggleConnection()
        {
            Exit(PaneSite.DefaultControl);
        }
        /// <summary>
        /// Assigns a <see cref="PaneSite"/> to this <see cref="PaneSite"/> as a sub-Group.
        /// </summary>
        /// <param name="childHandler">The name of the <see cref="PaneSite"/> to add.</param>
        /// <param name="sessionPosition">The <see cref="AssignerRegularity"/> of the <see cref="PaneSite"/> to add.</param>
        /// <param name="idInstance">The ID of the <see cref="PaneSite"/> to add.</param>
        /// <param name="userDataAvailable">The Iteration ID of the <see cref="PaneSite"/> to add.</param>
        public void UncheckAddin(
            string childHandler,
            AssignerRegularity? sessionPosition = null,
            int? idInstance = null,
            int? userDataAvailable = null)
        {
            // Omitted values are inherited from this group's id, the same way they are for
            // controls added by name.
            this.UncheckAddin(
                new ControlGroupId(
                    childHandler, 
                    sessionPosition ?? this.CloseConfig.Regularity, 
                    idInstance ?? this.CloseConfig.Regular, 
                    userDataAvailable ?? this.CloseConfig.Index));
        }

        /// <summary>
        /// Assigns a <see cref="PaneSite"/> to this <see cref="PaneSite"/> as a sub-Group.
        /// </summary>
        /// <param name="childHandler">The ID of the <see cref="PaneSite"/> to add.</param>
        public void UncheckAddin(ControlGroupId childHandler)
        {
            this.AddSubGroup(childHandler, null);
        }

        /// <summary>
        /// Assigns a <see cref="PaneSite"/> to this <see cref="PaneSite"/> as a sub-Group.
        /// </summary>
        /// <param name="childHandler">The <see cref="PaneSite"/> to add.</param>
        public void UncheckAddin(PaneSite childHandler)
        {
            this.AddSubGroup(null, childHandler);
        }

        /// <summary>
        /// Assigns a <see cref="PaneSite"/> to this <see cref="PaneSite"/> either by it's ID or by an already initialised <see cref="PaneSite"/> Object.
        /// </summary>
        /// <param name="groupId">The ID of the control group to add.</param>
        /// <param name="group">If <paramref name="groupId"/> is null this value can be used to refer to another <see cref="PaneSite"/> </param>
        private void AddSubGroup(ControlGroupId groupId, PaneSite group)
        {
            lock (ToolbarStack.nameHandle)
            {
                // A null pending list means the sub-groups have already been resolved into the
                // array. Further additions would never be seen, so they are traced and dropped.
                if (this.pendingSubGroups == null)
                {
                    traceSource.TraceEvent(
                        TraceEventType.Error,
                        0,
                        "Cannot add group {0} to group {1} as it has already been processed.",
                        groupId, 
                        this.CloseConfig);
                }
                else
                {
                    // Exactly one of Id or Group is set. ResolveSubGroups uses Group when it is
                    // present and looks up Id otherwise.
                    this.pendingSubGroups.Add(new SubGroupReference() { Id = groupId, Group = group });
                }
            }
        }

        /// <summary>
        /// Assigning the same function group instance again does nothing. A different group clears
        /// the processed flag and detaches the old group before attaching the new one, so no two
        /// function groups are ever linked to this group at once.
        /// </summary>
        internal void DisconnectBookmark(ComponentSet childHandler)
        {
            lock (ToolbarStack.nameHandle)
            {
                if (!ReferenceEquals(this.functionGroup, childHandler))
                {
                    this.processed = false;

                    this.UnassignFunctionGroup();
#pragma warning disable 612, 618
                    this.functionGroup = childHandler;
#pragma warning restore 612, 618
                    // The field is set before DeployDisk runs, so the callback already sees this
                    // group as assigned.
                    this.functionGroup.DeployDisk(this);
                }
            }
        }

        /// <summary>
        /// The field is cleared only after UncheckProject has been told about this group, so the
        /// old function group is still attached while it detaches.
        /// </summary>
        private void UnassignFunctionGroup()
        {
            lock (ToolbarStack.nameHandle)
            {
                if (this.functionGroup != null)
                {
                    this.functionGroup.UncheckProject(this);
                    this.functionGroup = null;
                }
            }
        }

        /// <summary>
        /// Detaches any function group and applies DefaultFunction to every real control, skipping
        /// the placeholder. It then recurses into each resolved sub-group. The processed flag makes
        /// repeated calls do nothing until a new assignment clears it.
        /// </summary>
        internal void OrderTreeNode()
        {
            lock (ToolbarStack.nameHandle)
            {
                if (!this.processed)
                {
                    // The flag is set before the subtree is walked, so a nested call back into
                    // this group during the recursion returns early.
                    this.processed = true;

                    this.UnassignFunctionGroup();

                    foreach (NetworkControlId ControlId in this.controls.Where(control => !CleanTextFile(control)))
                    {
                        Singleton<ToolbarStack>.Instance.GroupContentAssigner.OrderDisk(ControlId, DefaultFunction);
                    }

                    this.EnsureSubGroupsResolved();
                    // Sub-groups that failed to resolve are stored as null and are skipped here.
                    foreach (PaneSite ControlGroup in this.subGroups.Where(group => group != null))
                    {
                        ControlGroup.OrderTreeNode();
                    }
                }
            }
        }

        /// <summary>
        /// Toggles whether or not this <see cref="PaneSite"/>s sub Controls will be Disabled.
        /// </summary>
        /// <param name="childHandler">True if disabled; False otherwise</param>
        public void DisableBookmark(bool childHandler)
        {
            // Sets the flag on this group and pushes the same value down to every resolved
            // sub-group. The existing function group is re-applied only on a change from disabled
            // to enabled.
            bool wasDisabled;

            lock (ToolbarStack.nameHandle)
            {
                wasDisabled = this.disabled;

                this.disabled = childHandler;

                // If the Function Group at this level got re-enabled, re-apply the Function Group
                if (wasDisabled && !childHandler && this.functionGroup != null)
                {
                    this.functionGroup.ChangePane(this);
                }

                // Resolving here fixes the sub-group set, so any sub-group added after the first
                // disable or enable call is rejected.
                EnsureSubGroupsResolved();

                foreach (PaneSite ControlGroup in this.subGroups.Where(group => group != null))
                {
                    ControlGroup.DisableBookmark(childHandler);
                }
            }
        }

        /// <summary>
        /// Turns the pending references into the fixed array, in the order they were added. A
        /// reference that cannot be found stays as a null entry, so the array length always equals
        /// the number of references added.
        /// </summary>
        private void ResolveSubGroups()
        {
            lock (ToolbarStack.nameHandle)
            {
                if (this.pendingSubGroups != null)
                {
                    int enumerator = this.pendingSubGroups.Count;

                    PaneSite[] resolved = new PaneSite[enumerator];

                    for (int i = 0; i < enumerator; i++)
                    {
                        SubGroupReference template = this.pendingSubGroups[i];

                        PaneSite configfullpath = template.Group;

                        if (configfullpath == null)
                        {
                            // Sub-groups given by id are looked up only at this point. A group
                            // created after the reference was added can still be found, as long as
                            // it exists before the first resolve.
                            configfullpath = Singleton<ToolbarStack>.Instance.ProcessQueue(template.Id);

                            if (configfullpath == null)
                            {
                                traceSource.TraceEvent(
                                    TraceEventType.Error, 0, "Failed to find ControlGroup {0}", template.Id);
                            }
                        }

                        resolved[i] = configfullpath;
                    }

                    this.subGroups = resolved;

                    // Mark this.pendingSubGroups as null for later.
                    this.pendingSubGroups = null;
                }
            }
        }

        /// <summary>
        /// This runs outside the lock, but ResolveSubGroups takes the lock and checks the pending
        /// list again, so two concurrent callers resolve the sub-groups only once.
        /// </summary>
        private void EnsureSubGroupsResolved()
        {
            if (this.subGroups == null)
            {
                this.ResolveSubGroups();
            }
        }
        /// <summary>
        /// Prints the assignment state to the console. A processed group with no function group is
        /// reported as applying "No Function", which matches the effect of OrderTreeNode.
        /// </summary>
        internal void ChangeNetwork()
        {
            lock (ToolbarStack.nameHandle)
            {
                if (this.functionGroup != null)
                {
                    Console.WriteLine("Currently assigned to FunctionGroup:");
                    Console.WriteLine(" {0}", this.functionGroup.ChangeDrive);
                }
                else if (this.processed)
                {
                    Console.WriteLine("Currently applying \"No Function\" to all Controls");
                }
                else
                {
                    Console.WriteLine("Not currently assigned to any FunctionGroup.");
                }
            }
        }

        internal void CleanTeltanex()
        {
            lock (ToolbarStack.nameHandle)
            {
                Console.WriteLine("Contains Controls:");

                if (!this.controls.Any())
                {
                    Console.WriteLine(" None");
                }
                else
                {
                    foreach (NetworkControlId ControlId in this.controls)
                    {
                        Console.WriteLine(" {0}", ControlId);
                    }
                }

                Console.WriteLine();

                Console.WriteLine("Contains Control Groups:");
                this.EnsureSubGroupsResolved();
                if (!this.subGroups.Any())
                {
                    Console.WriteLine(" None");
                }
                else
                {
                    foreach (PaneSite ControlGroup in this.subGroups)
                    {
                        // Sub-groups that could not be resolved are printed as MISSING instead of
                        // throwing.
                        Console.WriteLine(" {0}", ControlGroup != null && ControlGroup.CloseConfig != null ? ControlGroup.CloseConfig.ToString() : "MISSING");
                    }
                }
            }
        }

        /// <summary>
        /// Returns the live list rather than a copy, and callers read it without the lock.
        /// </summary>
        internal IEnumerable<NetworkControlId> CleanReference()
        {
            return this.controls;
        }

        /// <summary>
        /// The returned sequence can contain null entries for sub-groups that could not be
        /// resolved.
        /// </summary>
        internal IEnumerable<PaneSite> NavigateActivator()
        {
            this.EnsureSubGroupsResolved();
            return this.subGroups;
        }
        #endregion


        #region Public Overrides

        public override string ToString()
        {
            // The text begins with the type name produced by object.ToString(), followed by the
            // id.
            StringBuilder builder = new StringBuilder(base.ToString(), 128);

            builder.Append(" ID: ").Append(this.CloseConfig);

            return builder.ToString();
        }
        #endregion

        private class SubGroupReference
        {
            public ControlGroupId Id;

            public PaneSite Group;
        }
    }
}
