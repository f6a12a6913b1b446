/*
 * Keeps one current set of path-to-slot assignments built from the configuration and replaces it
 * whenever the maps or the domain registrations change. The constructor wires both change sources
 * from the configuration's rehearsal paths setting and then builds the first set. Every map change
 * causes a rebuild. A domain change causes one only when one of the affected drives makes the
 * current set report a change. Rebuilding swaps the set under a lock and disposes the old one.
 */
using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace RehearseMode
{
    /// <summary>
    /// Keeps track of the path to slot assignments.
    /// </summary>
    internal sealed class WindowEditorRegistryTree
    {
        #region Fields
        // ------------------------------------------------------------------------
        private readonly object syncRoot = new object();
        private readonly StoreFactoryRegistryTree storeFactory;
        private readonly SymbolDictionaryRegistryTree configuration;
        private AssemblyEventArgsRegistryTree assignments;
        // ------------------------------------------------------------------------
        #endregion

        #region Constructors
        // ------------------------------------------------------------------------
        /// <summary>
        /// Construct for this configuration.
        /// </summary>
        /// <param name="urlList">Configuration.</param>
        internal WindowEditorRegistryTree(SymbolDictionaryRegistryTree urlList)
        {
            this.configuration = urlList;
            this.storeFactory = new StoreFactoryRegistryTree(urlList.RehearsalPathsSpecifier);
            this.storeFactory.childUrl += OnMapsChanged;

            // The domain helper uses the same rehearsal paths setting, and only its change event
            // is used here.
            TextFileHelperRegistryTree _domains = new TextFileHelperRegistryTree(urlList.RehearsalPathsSpecifier);
            _domains.parentVersion += OnDomainRegistrationChanged;

            RebuildAssignments();
        }
        // ------------------------------------------------------------------------
        #endregion

        #region Properties
        // ------------------------------------------------------------------------
        public StoreFactoryRegistryTree InsertPane
        {
            get { return storeFactory; }
        }

        private AssemblyEventArgsRegistryTree Assignments
        {
            get { return assignments; }
            set { assignments = value; }
        }
        // ------------------------------------------------------------------------
        #endregion

        #region Methods
        // ------------------------------------------------------------------------
        /// <summary>
        /// Rebuild any PathToSlotAssignments from config and the current interfaces and domains.
        /// </summary>
        private void RebuildAssignments()
        {
            EditorSetRegistryTree.cancelInitialized.TraceEvent(TraceEventType.Start, 0, "RebuildPathToSlotAssignments");
            try
            {
                lock (syncRoot)
                {
                    // The new set is built before the old one is disposed, so if building throws,
                    // the previous set stays in place and the error is logged and rethrown.
                    var newAssignments = new AssemblyEventArgsRegistryTree(configuration);
                    if (Assignments != null)
                        Assignments.Dispose();
                    Assignments = newAssignments;
                }
            }
            catch (Exception e)
            {
                EditorSetRegistryTree.cancelInitialized.TraceEvent(TraceEventType.Error, 0, "RebuildPathToSlotAssignments encountered error: {0}", e.Message);
                throw;
            }
            finally
            { EditorSetRegistryTree.cancelInitialized.TraceEvent(TraceEventType.Stop, 0, "RebuildPathToSlotAssignments"); }
        }

        private void OnMapsChanged(object sender, SelectionManagerRegistryTree args)
        {
            // The map list is formatted only when Information tracing is enabled, so the
            // formatting is skipped otherwise.
            if (EditorSetRegistryTree.cancelInitialized.Switch.ShouldTrace(TraceEventType.Information))
                EditorSetRegistryTree.cancelInitialized.TraceEvent(TraceEventType.Information, 0, "Handling changed maps of {0}.", Utils.ProcessEventArgsStubLoader.DetachBookmark<AssignerRegularity>(args.TestStream, false, true, " "));
            RebuildAssignments();
        }

        private void OnDomainRegistrationChanged(object sender, ActivatorAttributeRegistryTree args)
        {
            EditorSetRegistryTree.cancelInitialized.TraceEvent(TraceEventType.Information, 0, "Handling domain registration changes.");
            // Only addresses qualified to at least the domain network type, by the enum's
            // ordering, are turned into drives.
            AssemblySetRegistryTree[] drives = args.TestStream
                .Where(IsDomainQualified)
                .Select(ToDrive)
                .ToArray();
            // An event with no such addresses leaves the assignments untouched.
            if (drives.Length == 0)
                return;

            bool change = false;
            lock (this.syncRoot)
            {
                // Duplicate drives are dropped by their default equality, and Any stops at the
                // first drive for which the current set reports a change.
                change = drives
                    .Distinct()
                    .Any(Assignments.LoadControl);
            }
            // The rebuild runs after the lock is released; RebuildAssignments takes the same lock
            // itself.
            if (change)
                RebuildAssignments();
        }

        private static bool IsDomainQualified(Address address)
        {
            return address.QualifiedTo >= NetworkType.Domain;
        }

        private AssemblySetRegistryTree ToDrive(Address address)
        {
            AssemblySetRegistryTree drive = new AssemblySetRegistryTree();
            // The regularity is looked up from the host and sub-host alone, and the slot becomes
            // the drive's regular number.
            drive.Regularity = configuration.GetRegularityFromAddress(new Address(address.HostID, address.SubHost));
            drive.Regular = address.Slot;
            return drive;
        }
        // ------------------------------------------------------------------------
        #endregion
    }
}
