/*
 * Exposes a per-session remote service that creates, deletes, reorders and sorts the global tags
 * held in the global tags registry of the plugin's network manager. The create, delete and move
 * methods share one pattern. Each builds a description of the request, traces it at Information
 * level, calls the registry, and on failure traces a Warning with the same description and returns
 * false. Sorting forwards its two flags to the registry and always reports success.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.ServiceModel;

using PRIRORA.Severity;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Remote.Tagging;
using PRIRORA.SolraLor.Tagging;

using PRIRORA.NetworkUtils.Platform;

using PRIRORA.RemotingFramework;

namespace PRIRORA.SolraLor.NetworkClientServices
{
    /// <summary>
    /// Provides remote access to manage the global tags on the running drive.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    internal sealed class TagFactoryService : KeepAliveService, ITagFactoryService
    {
        #region Constants

        public const int Version = 1;

        #endregion

        #region Constructors

        public TagFactoryService() : base() { }

        #endregion

        #region Private Properties

        /// <summary>
        /// Tracesource for this service.
        /// </summary>
        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource(
            nameof(TagFactoryService),
            SourceLevels.Information);

        /// <summary>
        /// The registry is read through the plugin singleton on each access, so calls always use
        /// the registry the network manager currently holds.
        /// </summary>
        private GlobalTagsRegistry TagsRegistry => NetworkClientServicesPlugin.Instance.NetManager
            .GlobalTagsRegistry;

        #endregion

        #region Public Methods

        /// <summary>
        /// This method is declared public rather than as an explicit interface member like the
        /// other operations, so it can also be called on the class itself.
        /// </summary>
        public int TagFactoryServiceVersion()
            => Version;

        /// <inheritdoc />
        bool ITagFactoryService.CreateGlobalTag(string tagName, bool topLevel)
        {
            // The description is built once so the start trace and any failure trace name the
            // request identically.
            var description = $"global tag \"{tagName}\" (top level: {topLevel})";

            Tracer.TraceEvent(
                TraceEventType.Information,
                0,
                "Creating {0}.",
                description);

            // RegisterTag signals success with a non-null result, and a null result becomes false.
            if (TagsRegistry.RegisterTag(tagName, topLevel) != null)
            {
                return true;
            }

            Tracer.TraceEvent(
                TraceEventType.Warning,
                0,
                "Failed to create {0}.",
                description);

            return false;
        }

        /// <inheritdoc />
        bool ITagFactoryService.DeleteGlobalTag(string tagName)
        {
            var description = $"global tag \"{tagName}\".";

            Tracer.TraceEvent(
                TraceEventType.Information,
                0,
                "Deleting {0}.",
                description);

            // The boolean from DeregisterTag is the result; false covers any tag the registry
            // would not remove.
            if (TagsRegistry.DeregisterTag(tagName))
            {
                return true;
            }

            Tracer.TraceEvent(
                TraceEventType.Warning,
                0,
                "Failed to delete {0}.",
                description);

            return false;
        }

        /// <inheritdoc />
        bool ITagFactoryService.MoveGlobalTag(string tagName, int index)
        {
            // The index is passed to ReorderTag unchecked, so any range rule is left to the
            // registry, which reports a refused move as false.
            var description = $"global tag \"{tagName}\" to {index}.";

            Tracer.TraceEvent(
                TraceEventType.Information,
                0,
                "Moving {0}.",
                description);

            if (TagsRegistry.ReorderTag(tagName, index))
            {
                return true;
            }

            Tracer.TraceEvent(
                TraceEventType.Warning,
                0,
                "Failed to move {0}.",
                description);

            return false;
        }

        /// <inheritdoc />
        bool ITagFactoryService.SortGlobalTags(bool first, bool second)
        {
            // Whatever SortTags does with the flags, this method returns true, so the result
            // cannot tell a caller whether anything changed.
            TagsRegistry.SortTags(first, second);
            return true;
        }

        #endregion

        #region Inner Class

        /// <summary>
        /// Provides a set of information about the <see cref="TagFactoryService" />.
        /// </summary>
        [Export(typeof(IDescribesService))]
        private class Descriptor : ServiceDescriptor<TagFactoryService, ITagFactoryService>
        {
        }

        #endregion
    }
}
