/*
 * Manages the ordered set of global tags for remote clients: creating, deleting, moving a tag to a
 * position and sorting. Each operation builds a description for the log and calls the
 * GlobalTagsRegistry from the network manager. It turns the registry's result into true or false
 * and adds a warning when the registry reports failure.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Remote;
using PRIRORA.SolraLor.Remote.Tagging;
using PRIRORA.SolraLor.Tagging;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.RemotingFramework;
using PRIRORA.Severity;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.ServiceModel;


namespace PRIRORA.SolraLor.NetworkClientServices
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    internal sealed class TagFactoryService : KeepAliveService, ITagFactoryService
    {
        [Export(typeof(IDescribesService))]
        private class Descriptor : ServiceDescriptor<TagFactoryService, ITagFactoryService> { }
        #region Constants
        /// <summary>
        /// Kept equal to the literal returned by TagFactoryServiceVersion; the two are not linked.
        /// </summary>
        public const int Version = 1;
        #endregion

        #region Private Members
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("TagFactoryService", SourceLevels.Information);
        /// <summary>
        /// Resolved through the bootstrap on every call, not stored.
        /// </summary>
        private GlobalTagsRegistry GlobalTags
        {
            get
            {
                return ClientServicesBootstrap.Instance.NetworkManager.GlobalTagsRegistry;
            }
        }
        #endregion

        #region ITagFactoryService Members.
        /// <summary>
        /// Public rather than an explicit interface member, so it can also be called directly on
        /// the class.
        /// </summary>
        public int TagFactoryServiceVersion()
        {
            return 1;
        }
        bool ITagFactoryService.CreateGlobalTag(string tagName, bool topLevel)
        {
            // The description is built once and reused in both the start message and the failure
            // message.
            var description = string.Format("global tag \"{0}\" (top level: {1})", tagName, topLevel);
            Log.TraceEvent(TraceEventType.Information, 0, "Creating {0}.", description);
            var tag = GlobalTags.RegisterTag(tagName, topLevel);
            // RegisterTag reports failure by returning null; the created tag itself is not passed
            // back to the client.
            if (tag != null)
            {
                return true;
            }
            Log.TraceEvent(TraceEventType.Warning, 0, "Failed to create {0}.", description);
            return false;
        }
        bool ITagFactoryService.DeleteGlobalTag(string tagName)
        {
            var description = string.Format("global tag \"{0}\".", tagName);
            Log.TraceEvent(TraceEventType.Information, 0, "Deleting {0}.", description);
            var result = GlobalTags.DeregisterTag(tagName);
            if (result)
            {
                return true;
            }
            Log.TraceEvent(TraceEventType.Warning, 0, "Failed to delete {0}.", description);
            return false;
        }
        bool ITagFactoryService.MoveGlobalTag(string tagName, int position)
        {
            var description = string.Format("global tag \"{0}\" to {1}.", tagName, position);
            Log.TraceEvent(TraceEventType.Information, 0, "Moving {0}.", description);
            // The position is passed on without any range check here, so ReorderTag decides which
            // positions are valid.
            var result = GlobalTags.ReorderTag(tagName, position);
            if (result)
            {
                return true;
            }
            Log.TraceEvent(TraceEventType.Warning, 0, "Failed to move {0}.", description);
            return false;
        }
        bool ITagFactoryService.SortGlobalTags(bool sortChildren, bool ascending)
        {
            // Returns true without checking the outcome of the sort, unlike the other operations.
            GlobalTags.SortTags(sortChildren, ascending);
            return true;
        }
        #endregion
    }
}
