using System;
using System.Diagnostics;
using System.Linq;

using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.RehearseMode;
using PRIRORA.UtilsLib;

namespace RehearseMode
{
    /// <summary>
    /// Class for handling Domain Registration events from from the Processor.
    /// </summary>
    internal sealed class FormStackMethodTree
    {
        private readonly SymbolFactoryMethodTree regularitiesWatcher;
        private readonly Client client;
        private DialogServiceMethodTree pathsConfiguration;
        private readonly object pathsLock = new Object();

        internal FormStackMethodTree(Client session)
        {
            client = session;
            regularitiesWatcher = new SymbolFactoryMethodTree(session.RehearsalPathsSpecifier);
            // Any regularity change rebuilds the whole paths configuration.
            regularitiesWatcher.cancelDisposed += OnRegularitiesChanged;
            var rplm = new TreeNodeOptionsMethodTree(session.RehearsalPathsSpecifier);
            rplm.previousLine += OnDomainRegistrationChanged;
            // Built once here so PathsConfiguration is never null when a registration event
            // arrives.
            RebuildPathToSlotAssignments();
        }

        public SymbolFactoryMethodTree SelectDockingPane { get { return regularitiesWatcher; } }

        private DialogServiceMethodTree PathsConfiguration { get { return pathsConfiguration; } set { pathsConfiguration = value; } }

        /// <summary> When the regularities have changed, we rebuild our PathsSpecifier.</summary>
        private void RebuildPathToSlotAssignments()
        {
            RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Start, 0, "RebuildPathToSlotAssignments");
            try
            {
                // Lock this code to prevent access while we are updating the PathToSlotAssignments.
                lock (pathsLock)
                {
                    var newConfiguration = new DialogServiceMethodTree(client);
                    // Close down the existing paths configuration.
                    if (PathsConfiguration != null) PathsConfiguration.Dispose();
                    // Set to the new one.
                    PathsConfiguration = newConfiguration;
                }
            }
            catch (Exception ex)
            {
                RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Error, 0, "RebuildPathToSlotAssignments encountered error: {0}", ex.Message);
                // Rethrown after tracing, so a failure in the constructor or an event handler
                // reaches the caller.
                throw;
            }
            finally { RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Stop, 0, "RebuildPathToSlotAssignments"); }
        }

        /// <summary>This reports and changes in the Regularities announced for all recorders.</summary>
        private void OnRegularitiesChanged(object sender, RegularitiesEventArgs e)
        {
            if (RehearsalEnvironment.Trace.Switch.ShouldTrace(TraceEventType.Information)) RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Information, 0, "Handling changed maps of {0}.", e.AssignerRegularities.AsString(false, true, " "));
            RebuildPathToSlotAssignments();
        }

        /// <summary>This class handles changes to the names or slots of recorders in the domain. Rebuilds the paths.</summary>
        private void OnDomainRegistrationChanged(object sender, FileSerializerMethodTree e)
        {
            RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Information, 0, "Handling domain registration changes.");
            // Only entries qualified at Alive or higher count; when none do, nothing is rebuilt.
            var pathIds = e.PublishLine.Where(n => n.QualifiedTo >= QualificationLevel.Alive).Select(ToPathId).ToArray();
            if (pathIds.Length == 0) return;

            bool changed = false;
            lock(pathsLock)
            {
                // Duplicates are removed first; one id the current configuration reports as
                // affected is enough to trigger a rebuild.
                if (pathIds.Distinct().Any(PathsConfiguration.DisconnectBitmap)) { changed = true; }
            }

            // Rebuild happens outside the check's lock; RebuildPathToSlotAssignments takes the
            // lock itself.
            if (changed) RebuildPathToSlotAssignments();
        }

        // Find the registered path information corresponding to the hostID and slot from the Address.
        private PathId ToPathId(Address hostID) { return new PathId { Regularity = client.GetRegularityFromAddress(new Address(hostID.HostID, hostID.SubHost)), Regular = hostID.Slot }; }
    }
}
