/*
 * Remote clients use these operations to create, delete, reorder and sort the global tags held by
 * the NetManager's GlobalTagsRegistry. Each operation fetches the registry through
 * NetManagerProvider, traces the request with a readable description, and returns true only when
 * the registry reports success. A refusal is traced as a warning and an exception as an error, and
 * both give false. Sorting has no success result of its own, so it reports true whenever the
 * registry call returns normally.
 */
using PRIRORA.SolraLor.Remote.Tagging;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.RemotingFramework;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Diagnostics;
using System.ServiceModel;
using System.ComponentModel.Composition;
using PRIRORA.SolraLor.Tagging;

namespace PRIRORA.SolraLor.NetworkClientServices
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    // Indicates that a new instance of the service is created for each session.
    sealed class TagFactoryService : KeepAliveService, ITagFactoryService, IKeepAlive
    {
        public TagFactoryService() { }

        public const int Version = 1;

        static readonly SeverityTraceSource trace =
            new SeverityTraceSource("TagFactoryService", SourceLevels.Information);

        /// <summary>
        /// Read afresh from NetManagerProvider on each use rather than kept per session.
        /// </summary>
        GlobalTagsRegistry GlobalTagsRegistry
        {
            get { return NetManagerProvider.Instance.Manager.GlobalTagsRegistry; }
        }

        /// <summary>
        /// Unlike the other version methods, this one is public rather than an explicit interface
        /// member, so it can also be called on the class itself.
        /// </summary>
        public int TagFactoryServiceVersion() { return Version; }

        bool ITagFactoryService.CreateGlobalTag(string tagName, bool topLevel)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("TagFactoryService.CreateGlobalTag");
                // For example, tagName Zone with topLevel true gives the description global tag
                // "Zone" (top level: True), which is then traced as Creating global tag "Zone"
                // (top level: True).
                string description = string.Format("global tag \"{0}\" (top level: {1})",
                    tagName, topLevel);
                TagFactoryService.trace.TraceEvent(TraceEventType.Information, 0,
                    "Creating {0}.", description);
                // RegisterTag signals success with a non-null result. Null falls through to the
                // warning and the false return.
                if (GlobalTagsRegistry.RegisterTag(tagName, topLevel) != null)
                {
                    return true;
                }
                TagFactoryService.trace.TraceEvent(TraceEventType.Warning, 0,
                    "Failed to create {0}.", description);
            }
            catch (Exception e)
            {
                TagFactoryService.trace.TraceEvent(
                    TraceEventType.Error,
                    0,
                    string.Format("CreateGlobalTag: Encountered exception: {0}", e));
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
            // Shared exit for a refused creation and for a caught exception.
            return false;
        }

        bool ITagFactoryService.DeleteGlobalTag(string tagName)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("TagFactoryService.DeleteGlobalTag");
                string description = string.Format("global tag \"{0}\".", tagName);
                trace.TraceEvent(TraceEventType.Information, 0,
                    "Deleting {0}.", description);
                // The tag is removed by name only, and a false result from DeregisterTag is traced
                // as a warning.
                if (GlobalTagsRegistry.DeregisterTag(tagName))
                {
                    return true;
                }
                trace.TraceEvent(TraceEventType.Warning, 0,
                    "Failed to delete {0}.", description);
            }
            catch (Exception e)
            {
                trace.TraceEvent(
                    TraceEventType.Error,
                    0,
                    string.Format("DeleteGlobalTag: Encountered exception: {0}", e));
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
            return false;
        }

        bool ITagFactoryService.MoveGlobalTag(string tagName, int position)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("TagFactoryService.MoveGlobalTag");
                // position is passed to ReorderTag unchecked, so its valid range is whatever the
                // registry accepts. For tag Zone and position 2, the trace reads Moving global tag
                // "Zone" to 2.
                string description = string.Format("global tag \"{0}\" to {1}.", tagName, position);
                TagFactoryService.trace.TraceEvent(TraceEventType.Information, 0,
                    "Moving {0}.", description);
                if (GlobalTagsRegistry.ReorderTag(tagName, position))
                {
                    return true;
                }
                TagFactoryService.trace.TraceEvent(TraceEventType.Warning, 0,
                    "Failed to move {0}.", description);
            }
            catch (Exception e)
            {
                TagFactoryService.trace.TraceEvent(
                    TraceEventType.Error,
                    0,
                    string.Format("MoveGlobalTag: Encountered exception: {0}", e));
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
            return false;
        }

        bool ITagFactoryService.SortGlobalTags(bool primaryFlag, bool secondaryFlag)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("TagFactoryService.SortGlobalTags");
                // Both flags are forwarded unchanged. Sorting has no request trace, only the error
                // trace on exception.
                GlobalTagsRegistry.SortTags(primaryFlag, secondaryFlag);
                return true;
            }
            catch (Exception e)
            {
                TagFactoryService.trace.TraceEvent(TraceEventType.Error, 0,
                    string.Format("SortGlobalTags: Encountered exception: {0}", e));
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
            return false;
        }

        /// <summary>
        /// Exported so that ServiceHostBootstrapper finds and opens this service along with the
        /// others.
        /// </summary>
        [Export(typeof(IDescribesService))]
        private class Descriptor : ServiceDescriptor<TagFactoryService, ITagFactoryService>
        {
        }
    }
}
