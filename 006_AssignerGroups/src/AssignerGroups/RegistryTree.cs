using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

using PRIRORA.AssignerLib;
using PRIRORA.CmdInterpreter;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerGroups
{
    /// <summary>
    /// A requested organization of Controls and Control Groups from a user to be able to visualize the organization
    /// in a Tree format.
    /// </summary>
    public class RegistryTree
    {
        // Members
        private List<XmlFile> infoDirectory = new List<XmlFile>();
        private readonly List<NetworkControlId> unregister = new List<NetworkControlId>();
        private readonly ControlGroupId queryResults;

        // Data base - Once resolved, this contains the mapping from names to data
        private RegistryTree[] split;

        private MenuStream importAction;

        private bool categoryEnabled;
        private bool gtkPlacement;


        #region Trace Initialisation
        /// <summary>
        /// <see cref="SeverityTraceSource"/> for AssignerGroups.RegistryTree
        /// </summary>
        private static readonly SeverityTraceSource city = new SeverityTraceSource("ControlGroup", true);

        /// <summary>
        /// A dummy <see cref="NetworkFunctionId"/>
        /// </summary>
        private static readonly NetworkFunctionId columnMap = new NetworkFunctionId("No Function", AssignerRegularity.Undefined, 0, 0, AssignerFunctionLocation.Undefined);

        /// <summary>
        /// A dummy <see cref="NetworkControlId"/>, used for the <see cref="HideMethod"/>
        /// </summary>
        private static readonly NetworkControlId descriptorChildMethods = new NetworkControlId("ControlGroup.DummyControlId", AssignerRegularity.Undefined, 0, 0, AssignerControlLocation.Any);
        #endregion

        // Constructors
        public RegistryTree(ControlGroupId urlList)
        {
            queryResults = urlList;
            gtkPlacement = false;

            Singleton<MenuService>.Instance.EnableResourceAndTestStream(this); 
        }

        public RegistryTree(string urlList, AssignerRegularity cancelInitialized, int parentVersion, int childUrl)
            : this(new ControlGroupId(urlList, cancelInitialized, parentVersion, childUrl))
        { }

        public ControlGroupId DisconnectDialog
        {
            get { return this.queryResults; }
        }

        /// <summary>
        /// The number of <see cref="NetworkControlId"/>s added but not yet processed contained in this modification.
        /// </summary>
        public int SortForm
        {
            get { return this.unregister.Count; }
        }

        public int LoadWindow
        {
            get
            {
                // Every member takes the lock on the shared MenuService.categoryEnabled object, so
                // all groups serialise against each other and against the service.
                lock (MenuService.categoryEnabled)
                {
                    // Before ProcessSolution runs the count comes from the pending entries in
                    // infoDirectory; afterwards it comes from the resolved split array, and
                    // entries that failed to resolve still count.
                    return this.split != null ? this.split.Length : this.infoDirectory.Count;
                }
            }
        }

        public bool QuoteSymbol
        {
            get { return this.categoryEnabled; }
        }

        internal static bool RebuildImage(NetworkControlId urlList)
        {
            // This matches by reference only, so a NetworkControlId built with the same name and
            // values is still treated as a real control.
            return object.ReferenceEquals(urlList, descriptorChildMethods);
        }
        // Functions
        // Builder & Assigner functions
        /// <summary>
        /// Adds the <see cref="NetworkControlId"/> built from the passed <paramref name="urlList"/>
        /// </summary>
        public RegistryTree CheckMenuItem(string urlList, AssignerRegularity? cancelInitialized = null, int? parentVersion = null, int? childUrl = null, AssignerControlLocation userDataID = AssignerControlLocation.Any)
        {
            // Any component that is left out is taken from this group's own ControlGroupId. For
            // example, CheckMenuItem("X") inherits the group's Regularity, Regular and Index.
            this.CheckMenuItem(new NetworkControlId(urlList, cancelInitialized ?? this.DisconnectDialog.Regularity, parentVersion ?? this.DisconnectDialog.Regular, childUrl ?? this.DisconnectDialog.Index, userDataID));
            return this;
        }

        /// <summary>
        /// Adds the given <paramref name="urlList"/> to the Group
        /// </summary>
        public RegistryTree CheckMenuItem(ControlId urlList, AssignerControlLocation cancelInitialized = AssignerControlLocation.Any)
        {
            this.CheckMenuItem(new NetworkControlId(urlList, cancelInitialized));
            return this;
        }

        /// <summary>
        /// Adds the given <paramref name="urlList"/> to the Group
        /// </summary>
        public RegistryTree CheckMenuItem(NetworkControlId urlList)
        {
            lock (MenuService.categoryEnabled)
            {
                // Controls may only be added while the group is not bound to a MenuStream. After
                // binding, the request is traced as an error and dropped, and the builder keeps
                // chaining.
                if (this.importAction != null)
                {
                    city.TraceEvent(TraceEventType.Error, 0,
                        "Cannot add {0} to group {1} as group already assigned", urlList, this.DisconnectDialog);
                }
                else
                {
                    this.unregister.Add(urlList);
                }
            }

            return this;
        }

        /// <summary>
        /// Prevents control of the <see cref="Control"/> or <see cref="MenuStream"/> built from this Group by calling
        /// <see cref="CheckMenuItem(PRIRORA.AssignerLib.NetworkControlId)"/> using a <see cref="NetworkControlId"/>
        /// with no name, an undefined <see cref="AssignerRegularity"/> and no Id.
        /// </summary>
        public RegistryTree HideMethod()
        {
            // This adds a marker entry. SelectMenu skips it, so it is never assigned "No
            // Function".
            this.CheckMenuItem(descriptorChildMethods);
            return this;
        }

        /// <summary>
        /// Adds a nested <see cref="RegistryTree"/> described by its components at the front of the 
        /// <see cref="ControlGroupId"/>s in the Group.
        /// </summary>
        public RegistryTree ExtractBuilder(string urlList, AssignerRegularity? cancelInitialized = null, int? parentVersion = null, int? childUrl = null)
        {
            this.ExtractBuilder(new ControlGroupId(urlList, cancelInitialized ?? this.DisconnectDialog.Regularity,
                parentVersion ?? this.DisconnectDialog.Regular, childUrl ?? this.DisconnectDialog.Index));
            return this;
        }

        /// <summary>
        /// Adds a nested <see cref="RegistryTree"/> described by the <see cref="ControlGroupId"/> at the front of the 
        /// <see cref="ControlGroupId"/>s in the Group.
        /// </summary>
        public RegistryTree ExtractBuilder(ControlGroupId urlList)
        {
            this.DisposeDirectory(urlList, null);
            return this;
        }

        /// <summary>
        /// Adds the given <see cref="RegistryTree"/> to the start of the <see cref="ControlGroup"/>s in this Group
        /// </summary>
        public RegistryTree ExtractBuilder(RegistryTree urlList)
        {
            this.DisposeDirectory(null, urlList);
            return this;
        }

        /// <summary>
        /// Stores the <see cref="ControlGroupId"/> and <see cref="RegistryTree"/> until <see cref="ProcessSolution"/> is called
        /// </summary>
        private void DisposeDirectory(ControlGroupId urlList, RegistryTree cancelInitialized)
        {
            lock (MenuService.categoryEnabled)
            {
                // infoDirectory becomes null once ProcessSolution has turned it into split, so
                // nested groups can no longer be added after that point.
                if (this.infoDirectory == null)
                {
                    city.TraceEvent(TraceEventType.Error, 0,
                        "Cannot add group {0} to group {1} as it has already been processed.", urlList, this.DisconnectDialog);
                }
                else
                {
                    // Exactly one of the two fields is set. Entries holding only an id are looked
                    // up later in ProcessSolution.
                    this.infoDirectory.Add(new XmlFile { urlList = urlList, cancelInitialized = cancelInitialized });
                }
            }
        }

        /// <summary>
        /// Asks the <see cref="MenuStream"/> to copy this group, unbinding any previous binding
        /// </summary>
        internal void ProcessNetwork(MenuStream urlList)
        {
            lock (MenuService.categoryEnabled)
            {
                // Rebinding to the same MenuStream does nothing. This stops the group from being
                // detached and copied again.
                if (!object.ReferenceEquals(this.importAction, urlList))
                {
                    // Binding ends any "No Function" state, so a later SelectMenu will apply it
                    // again.
                    this.gtkPlacement = false;

                    // Unbind from any previous bindings
                    this.QuoteDisk();

                    // Set this binding
                    // rebind the new Model
                    this.importAction = urlList;
                    // The new binding is recorded before CopyNetwork runs, so the stream sees the
                    // group as already bound to it.
                    this.importAction.CopyNetwork(this);
                }
            }
        }

        // Control binding
        /// <summary>
        /// Takes this information and unbinds it from it's controls
        /// </summary>
        private void QuoteDisk()
        {
            lock (MenuService.categoryEnabled)
            {
                if (this.importAction != null)
                {
                    this.importAction.DetachAction(this);
                    // The field is cleared after DetachAction, so a second call does nothing.
                    this.importAction = null;
                }
            }
        }

        /// <summary>
        /// Makes use of <see cref="Control"/>s in the Group and unbinds <see cref="NetworkControlId"/>s
        /// </summary>
        internal void SelectMenu()
        {
            lock (MenuService.categoryEnabled)
            {
                // This guard makes the method run once until a rebind resets gtkPlacement. It also
                // stops endless recursion if nested groups contain each other.
                if (!this.gtkPlacement)
                {
                    this.gtkPlacement = true;

                    // Unbind this Group from all Controls
                    this.QuoteDisk();

                    // Assign "No Function" to each Control in the list
                    foreach (var Control in this.unregister)
                    {
                        // The HideMethod marker is skipped. Every other control gets the dummy "No
                        // Function" id.
                        if (!RegistryTree.RebuildImage(Control))
                        {
                            Singleton<MenuService>.Instance.GroupContentAssigner.UnregisterEditor(Control, columnMap);
                        }
                    }

                    // split must be resolved before the loop below, which would throw if split
                    // were still null.
                    this.CopyBookmark();

                    foreach (var ControlGroup in this.split)
                    {
                        // A nested group that failed to resolve stays null in split, and is
                        // skipped here.
                        if (ControlGroup != null)
                        {
                            ControlGroup.SelectMenu();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Changes whether Messages will be sent to this Group or not.  Any assigners previously been hidden 
        /// by this group will become visible if passed <c>false</c>.
        /// </summary>
        public void DisposeTemplate(bool urlList)
        {
            bool oldEnabled;
            lock (MenuService.categoryEnabled)
            {
                oldEnabled = this.categoryEnabled;
                this.categoryEnabled = urlList;

                // The MenuStream is told only when the group goes from enabled to disabled. A
                // repeated disable, or an enable, does not call it.
                if (oldEnabled && !urlList && this.importAction != null)
                {
                    this.importAction.RegisterSymbol(this);
                }

                this.CopyBookmark();

                // The new state spreads to every nested group. Unresolved null entries are
                // skipped.
                foreach (var cg in this.split) if (cg != null) cg.DisposeTemplate(urlList);
            }
        }

        // Add functions
        /// <summary>
        /// Move the <see cref="ControlGroupId"/> from being a string to an actual 
        /// <see cref="RegistryTree"/> before our controls get assigned...
        /// </summary>
        private void ProcessSolution()
        {
            lock (MenuService.categoryEnabled)
            {
                if (this.infoDirectory != null)
                {
                    int i = this.infoDirectory.Count;
                    this.split = new RegistryTree[i];
                    for (int ii = 0; ii < i; ii++)
                    {
                        var xmlFile = infoDirectory[ii];
                        // Groups added as RegistryTree objects are used as they are, and only id
                        // entries are looked up through MenuService.
                        if (xmlFile.cancelInitialized == null)
                        {
                            xmlFile.cancelInitialized = Singleton<MenuService>.Instance
                                .SelectDirectoryAndTestStream(xmlFile.urlList);

                            if (xmlFile.cancelInitialized == null)
                            {
                                city.TraceEvent(TraceEventType.Error, 0,
                                    "Failed to find ControlGroup {0}", xmlFile.urlList);
                            }
                        }
                        // A failed lookup still fills its slot with null, so split keeps the same
                        // order and length as infoDirectory.
                        this.split[ii] = xmlFile.cancelInitialized;
                    }

                    // Setting this to null marks the group as resolved. DisposeDirectory then
                    // refuses new entries, and this method does nothing on later calls.
                    this.infoDirectory = null;
                }
            }
        }

        // other get functions
        private void CopyBookmark()
        {
            // Resolution is lazy. Callers that are not already inside the lock get it through
            // ProcessSolution.
            if (this.split == null)
            {
                this.ProcessSolution();
            }
        }

        // Tracing
        /// <summary>
        /// Displays the Group Binding information to the console
        /// </summary>
        internal void AttachConfig()
        {
            lock (MenuService.categoryEnabled)
            {
                if (this.importAction != null)
                {
                    Console.WriteLine("Currently assigned to FunctionGroup:");
                    Console.WriteLine(" {0}", this.importAction.CloneDevice); 
                }
                else if (this.gtkPlacement)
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
        /// Displays the contents of this Group to the console
        /// </summary>
        internal void ListMemory()
        {
            lock (MenuService.categoryEnabled)
            {
                Console.WriteLine("Contains Controls:");
                if (!this.unregister.Any())
                {
                    Console.WriteLine(" None");
                }
                else
                {
                    foreach (var Control in this.unregister)
                    {
                        Console.WriteLine(" {0}", Control);
                    }
                }

                Console.WriteLine();
                Console.WriteLine("Contains Control Groups:");
                this.CopyBookmark();
                // Unresolved nested groups are printed as "MISSING" rather than skipped.
                if (!this.split.Any())
                {
                    Console.WriteLine(" None");
                }
                else
                {
                    foreach (var ControlGroup in this.split)
                    {
                        Console.WriteLine(" {0}", ControlGroup != null && ControlGroup.DisconnectDialog != null ? ControlGroup.DisconnectDialog.ToString() : "MISSING");
                    }
                }
            }
        }

        /// <summary>
        /// Returns the <see cref="NetworkControlId"/>s of all Controls in the Group.
        /// </summary>
        internal IEnumerable<NetworkControlId> SplitStub()
        {
            // This returns the live list, not a copy. Enumerating it while CheckMenuItem adds to
            // it under the lock can fail.
            return this.unregister;
        }

        /// <summary>
        /// Returns the <see cref="PRIRORA.AssignerLib.ControlGroup"/>s of all Controls in the Group.
        /// </summary>
        internal IEnumerable<RegistryTree> DeleteToolbox()
        {
            this.CopyBookmark();
            // This can contain null entries for nested groups that were never found.
            return this.split;
        }

        /// <summary>
        /// Builds a string from the <see cref="RegistryTree"/>'s ToString() and it's <see cref="ControlGroupId"/> then 
        /// returns it.
        /// </summary>
        public override string ToString()
        {
            // The base ToString gives the type name, and the group id is appended to it.
            StringBuilder s = new StringBuilder(base.ToString(), 128);
            s.Append(" ID: ").Append(this.DisconnectDialog);
            return s.ToString();
        }

        /// <summary>
        /// A simple structure to hold the <see cref="ControlGroupId"/> and <see cref="ControlGroup"/>.
        /// </summary>
        private class XmlFile
        {
            public ControlGroupId urlList;
            public RegistryTree cancelInitialized;
        } 
    }
}
