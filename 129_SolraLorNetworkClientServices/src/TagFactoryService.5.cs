/*
 * Lets remote clients create, delete, reorder and sort global tags in the GlobalTagsRegistry from
 * ToolbarSiteDirectoryManager.Instance.AttachConfig. Creation, deletion and moving each build one
 * description string, log the attempt, call the registry, and log a warning only when the registry
 * reports failure. Sorting calls the registry unconditionally and reports success.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.ServiceModel;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Remote.Tagging;
using PRIRORA.SolraLor.Tagging;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.RemotingFramework;
using PRIRORA.Severity;

namespace PRIRORA.SolraLor.NetworkClientServices
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    internal sealed class TagFactoryService : KeepAliveService, ITagFactoryService
    {
        public const int Version = 1;

        private static readonly SeverityTraceSource Log =
            new SeverityTraceSource("TagFactoryService", SourceLevels.Information);

        private GlobalTagsRegistry TagsRegistry
        {
            get => ToolbarSiteDirectoryManager.Instance.AttachConfig.GlobalTagsRegistry;
        }

        /// <summary>
        /// Declared public rather than as an explicit interface member, so it can also be called on
        /// the class itself.
        /// </summary>
        public int TagFactoryServiceVersion()
        {
            return Version;
        }

        bool ITagFactoryService.CreateGlobalTag(string tagName, bool topLevel)
        {
            // The description is built once so that the start message and the failure message name
            // the same tag.
            var description = string.Format("global tag \"{0}\" (top level: {1})", tagName, topLevel);

            Log.TraceEvent(
                TraceEventType.Information, 0, "Creating {0}.", description);

            // A null result from RegisterTag is treated as failure.
            if (TagsRegistry.RegisterTag(tagName, topLevel) != null)
            {
                return true;
            }

            Log.TraceEvent(
                TraceEventType.Warning, 0, "Failed to create {0}.", description);
            return false;
        }

        bool ITagFactoryService.DeleteGlobalTag(string tagName)
        {
            var description = string.Format("global tag \"{0}\".", tagName);

            Log.TraceEvent(
                TraceEventType.Information, 0, "Deleting {0}.", description);

            if (TagsRegistry.DeregisterTag(tagName))
            {
                return true;
            }

            Log.TraceEvent(
                TraceEventType.Warning, 0, "Failed to delete {0}.", description);
            return false;
        }

        bool ITagFactoryService.MoveGlobalTag(string tagName, int position)
        {
            // position is passed through as given; ReorderTag alone decides whether it is
            // acceptable.
            var description = string.Format("global tag \"{0}\" to {1}.", tagName, position);

            Log.TraceEvent(
                TraceEventType.Information, 0, "Moving {0}.", description);

            if (TagsRegistry.ReorderTag(tagName, position))
            {
                return true;
            }

            Log.TraceEvent(
                TraceEventType.Warning, 0, "Failed to move {0}.", description);
            return false;
        }

        bool ITagFactoryService.SortGlobalTags(bool firstOption, bool secondOption)
        {
            // Both flags go straight to SortTags. Nothing is logged, and the result is always
            // true.
            TagsRegistry.SortTags(firstOption, secondOption);
            return true;
        }

        [Export(typeof(IDescribesService))]
        private class Descriptor : ServiceDescriptor
            <TagFactoryService, ITagFactoryService>
        {
        }
    }
}
