/*
 * A per-session remote service that adds or removes a global tag on a domain. Both public
 * operations go through PerformTagOperation, passing a lambda for the actual change. That helper
 * resolves the tag by name and the domain by address, returns false if either is missing, logs the
 * attempt, runs the lambda, and logs a warning when it returns false. The nested Descriptor
 * exports the service to MEF for hosting.
 */
using System.Diagnostics;
using System.ServiceModel;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Remote.Tagging;
using PRIRORA.SolraLor.Tagging;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkUtils;
using PRIRORA.Severity;
using System.ComponentModel.Composition;
using PRIRORA.RemotingFramework;

namespace PRIRORA.SolraLor.NetworkClientServices
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    internal sealed class TaggingService : KeepAliveService, ITaggingService
    {
        public const int TaggingServiceVersion = 1;
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("TaggingService", SourceLevels.Information);
        /// <summary>
        /// The operation delegate returns true on success; operationName is used only to build the
        /// log text.
        /// </summary>
        private bool PerformTagOperation(string tagName, Address address,
                                            System.Func<GlobalTag, Domain, bool> operation,
                                            string operationName)
        {
            // The registry is read once, so the tag lookup and the domain lookup go through the
            // same registry object within the call.
            var state = SymbolInfoConditionSet.Instance.ToggleRegistry;
            var tag = state.GlobalTagsRegistry.GetTag(tagName);
            if (tag == null)
                return false;
            var domain = state.Domains.GetDomain(address);
            if (domain == null)
                return false;
            var domainName = state.Domains.Lookup(domain.Address);
            // Built once and reused for both the attempt and the failure messages. For example, it
            // reads "add global tag" on the domain name with the tag's string form.
            var description = string.Format("\"{0}\" on {1} with {2}",
                                                        operationName,
                                                        domainName,
                                                        tag);
            trace.TraceEvent(TraceEventType.Information, 0,
                                "Performing {0}.",
                                description);
            if (operation(tag, domain))
                return true;
            trace.TraceEvent(TraceEventType.Warning, 0,
                                "Failed to perform {0}.",
                                description);
            return false;
        }
        int ITaggingService.TaggingServiceVersion()
        {
            return TaggingServiceVersion;
        }
        bool ITaggingService.AddGlobalTagToDomain(string tagName, Address address)
        {
            return PerformTagOperation(tagName, address,
                                (tag, domain) => domain.SetOrAddTags(tag),
                                "add global tag");
        }
        bool ITaggingService.RemoveGlobalTagFromDomain(string tagName, Address address)
        {
            return PerformTagOperation(tagName, address,
                                (tag, domain) => domain.RemoveTags(tag.Name),
                                "remove global tag");
        }
        /// <summary>
        /// Exported to MEF as IDescribesService; the empty body takes all behaviour from the
        /// generic ServiceDescriptor base.
        /// </summary>
        [Export(typeof(IDescribesService))]
        private class Descriptor : ServiceDescriptor<TaggingService, ITaggingService>
        {
        }
    }
}
