/*
 * Lets a remote client create, delete, move and sort global tags in the GlobalTagsRegistry reached
 * through NetManagerAccessor.Instance. Each session gets its own service instance, but all of them
 * change the one shared registry. Create, delete and move log an Information event before calling
 * the registry and a Warning when it reports failure, then return the registry's outcome as a
 * Boolean. Sort reports true in every case.
 */
namespace PRIRORA.SolraLor.NetworkClientServices
{
    using System;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.ServiceModel;

    using PRIRORA.NetworkUtils;

    using PRIRORA.SolraLor.Remote.Tagging;
    using PRIRORA.SolraLor.Tagging;

    using PRIRORA.Severity;

    /// <summary>
    /// PerSession gives each client session its own instance. Overlapping sessions can still change
    /// the registry at the same time.
    /// </summary>
    [ServiceBehavior(
     InstanceContextMode = InstanceContextMode.PerSession)]
    internal sealed class TagFactoryService :
        KeepAliveService,
        ITagFactoryService
    {
        #region field.

        /// <summary>
        /// The source level is Information, so both the per-call Information messages and the
        /// failure warnings pass through.
        /// </summary>
        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("TagFactoryService", SourceLevels.Information);

        #endregion

        #region property.

        /// <summary>
        /// Resolved through the static accessor on every call, so NetManagerAccessor must be
        /// composed before any operation runs.
        /// </summary>
        private GlobalTagsRegistry TagsRegistry
        {
            get
            {
                return NetManagerAccessor.Instance.
                    ResolveDeploymentAndDisconnectNetwork.GlobalTagsRegistry;
            }
        }
        #endregion

        #region constant.

        public const int handlerCount = 1;

        #endregion

        #region ITagFactoryService Members

        public int TagFactoryServiceVersion()
        {
            return 1;
        }

        #region Global tags

        /// <summary>
        /// Exported as IDescribesService so ServicesBootstrapper opens this service along with the
        /// others.
        /// </summary>
        [Export(typeof(PRIRORA.RemotingFramework.IDescribesService))]
        private class TagFactoryServiceDescriptor : PRIRORA.RemotingFramework.ServiceDescriptor<TagFactoryService, ITagFactoryService>
        {

        }

        /// <summary>
        /// RegisterTag signals success with a non-null result. For name "Zone" and topLevel true,
        /// the log reads: Creating global tag "Zone" (top level: True).
        /// </summary>
        Boolean
        ITagFactoryService.CreateGlobalTag(
            String name, Boolean topLevel)
        {
            var description =
                String.Format(
                    "global tag \"{0}\" (top level: {1})",
                    name, topLevel);

            trace.
                TraceEvent(
                    TraceEventType.Information, 0,
                    "Creating {0}.", description);

            if (TagsRegistry.RegisterTag(
                    name, topLevel) != null)
            {
                return true;
            }

            trace.
                TraceEvent(
                    TraceEventType.Warning, 0,
                    "Failed to create {0}.", description);

            return false;
        }

        /// <summary>
        /// DeregisterTag's Boolean decides the result directly. A false result is also logged as a
        /// warning that names the tag.
        /// </summary>
        Boolean
        ITagFactoryService.DeleteGlobalTag(
            String name)
        {
            var description =
                String.Format(
                    "global tag \"{0}\".",
                    name);

            trace.
                TraceEvent(
                    TraceEventType.Information, 0,
                    "Deleting {0}.", description);

            if (TagsRegistry.DeregisterTag(
                    name))
            {
                return true;
            }
            else
            {
                trace.
                    TraceEvent(
                        TraceEventType.Warning, 0,
                        "Failed to delete {0}.", description);

                return false;
            }
        }

        /// <summary>
        /// Position goes to ReorderTag unchanged, so any range check is the registry's. A false
        /// result is logged as a warning that names the tag and position.
        /// </summary>
        Boolean
        ITagFactoryService.MoveGlobalTag(
            String name, Int32 position)
        {
            var description =
                String.Format(
                    "global tag \"{0}\" to {1}.",
                    name, position);

            trace.
                TraceEvent(
                    TraceEventType.Information, 0,
                    "Moving {0}.", description);

            if (TagsRegistry.ReorderTag(
                    name, position))
            {
                return true;
            }
            else
            {
                trace.
                    TraceEvent(
                        TraceEventType.Warning, 0,
                        "Failed to move {0}.", description);

                return false;
            }
        }

        /// <summary>
        /// The two flags are copied to locals and handed to SortTags in the same order. The method
        /// returns true whatever the sort does, so callers never see a failure.
        /// </summary>
        Boolean
        ITagFactoryService.SortGlobalTags(
            Boolean firstFlag, Boolean secondFlag)
        {
            Boolean first = firstFlag,
                    second = secondFlag;

            this.TagsRegistry.SortTags(
                first, second);

            return true;
        }

        #endregion
        #endregion
    }
}
