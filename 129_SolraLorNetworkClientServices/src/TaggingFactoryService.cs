/*
 * Remote per-session service that creates and deletes global tags in the GlobalTagsRegistry owned
 * by LocalNode.Instance's NetManager. Each call logs the request as a user action, hands the work
 * to the registry, and logs a warning only when the registry reports failure, returning the
 * outcome as a bool. Two private formatters build the tag text used in these log lines.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.ServiceModel;
using PRIRORA.SolraLor.Remote.Tagging;
using PRIRORA.SolraLor.Tagging;
using PRIRORA.RemotingFramework;
using PRIRORA.Severity;

namespace PRIRORA.SolraLor.NetworkClientServices
{
    /// <summary>
    ///     Provides the ability to manipulate "global" tags.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    internal sealed class TaggingFactoryService : PRIRORA.NetworkUtils.KeepAliveService, ITagFactoryService
    {
        public const int ServiceVersion = 1;

        #region ITagFactoryService Members

        // ReSharper disable once MemberHidesStaticFromOuterClass
        private GlobalTagsRegistry GlobalTagsRegistry
        {
            get { return LocalNode.Instance.NetManager.GlobalTagsRegistry; }
        }

        /// <summary>
        /// Public rather than an explicit interface member like the others, so it can also be
        /// called on the class directly.
        /// </summary>
        public int TagFactoryServiceVersion()
        {
            return ServiceVersion;
        }

        bool ITagFactoryService.CreateGlobalTag(string tagName, bool topLevel)
        {
            SeverityTraces.UserActionTrace.TraceEvent(TraceEventType.Information, 0,
                "Creating {0}.", RenderTagDescription(tagName, topLevel));

            // Create the tag.
            var tag = GlobalTagsRegistry.RegisterTag(tagName, topLevel);
            // RegisterTag signals failure with null. Any non-null tag counts as created, and the
            // returned tag is not kept.
            if (tag != null) return true;

            SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Warning, 0,
                "Failed to create {0}.", RenderTagDescription(tagName, topLevel));
            return false;
        }

        bool ITagFactoryService.DeleteGlobalTag(string tagName)
        {
            SeverityTraces.UserActionTrace.TraceEvent(TraceEventType.Information,
                0, "Deleting {0}.", RenderTagDescription(tagName));

            // Remove the tag.
            if (GlobalTagsRegistry.DeregisterTag(tagName)) return true;

            // Reached only when DeregisterTag returns false. The request itself was already logged
            // above, so a failure leaves both trace entries.
            SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Warning, 0,
                "Failed to delete {0}.", RenderTagDescription(tagName));
            return false;
        }

        /* Describes this service. */
        [Export(typeof(IDescribesService))]
        private class GlobalTagsRegistryServiceDescriptor :
            ServiceDescriptor<TaggingFactoryService, ITagFactoryService>
        {
        }

        #endregion

        #region Private Support

        private static string RenderTagDescription(string tag, bool topLevel)
        {
            // Example: tag "zone" with topLevel true renders as global tag "zone" (top level:
            // True), because a bool formats as True or False.
            return string.Format("global tag \"{0}\" (top level: {1})", tag, topLevel);
        }

        private static string RenderTagDescription(string tag)
        {
            // Used by delete, where no top-level flag is passed. This form ends with its own
            // period.
            return string.Format("global tag \"{0}\".", tag);
        }

        #endregion
    } // class
}
