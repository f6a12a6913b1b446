/*
 * Lets remote clients attach a global tag to a domain or detach it, both through one shared
 * helper. The helper resolves the tag by name in the global tags registry and the domain by
 * address. It then builds a description of the operation and runs the supplied action on the pair,
 * and the action's bool becomes the result.
 */
namespace PRIRORA.SolraLor.NetworkClientServices
{
    using System;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.SolraLor.Remote.Tagging;
    using PRIRORA.SolraLor.Tagging;
    using PRIRORA.NetworkUtils;
    using PRIRORA.RemotingFramework;
    using PRIRORA.Severity;

    using ServiceBehaviorAttribute = System.ServiceModel.ServiceBehaviorAttribute;
    using InstanceContextMode = System.ServiceModel.InstanceContextMode;

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    internal sealed class TaggingService : KeepAliveService, ITaggingService
    {
        public const int Version = 1;

        [Export(typeof (IDescribesService))]
        private class Descriptor :
            ServiceDescriptor<TaggingService, ITaggingService>
        {
        }

        int ITaggingService.TaggingServiceVersion()
        {
            return Version;
        }

        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource(typeof (TaggingService).Name, SourceLevels.Information);

        /// <summary>
        /// Returns false without any trace when the tag name or the address is unknown; only an
        /// action that returns false produces the Warning.
        /// </summary>
        private bool PerformOnDomain(string tagName, Address address,
            Func<GlobalTag, Domain, bool> action, string description)
        {
            var netManager = WindowResolverConditionInfo.Instance.ResolveDeploymentAndDisconnectNetwork;

            var tag = netManager.GlobalTagsRegistry.GetTag(tagName);
            
            if (tag == null)
                return false;
            
            var domain = netManager.Domains.GetDomain(address);

            if (domain == null)
                return false;
            
            DomainName domainName = netManager.Domains.Lookup(domain.Address);
            
            // Built once so the Information and Warning traces describe the operation with the
            // same text.
            string operation = string.Format("\"{0}\" on {1} with {2}", description, domainName, tag);
            
            trace.TraceEvent(TraceEventType.Information, 0, "Performing {0}.", operation);

            if (action(tag, domain))
                return true;
            
            trace.TraceEvent(TraceEventType.Warning, 0, "Failed to perform {0}.", operation);
            
            return false;
        }

        bool ITaggingService.AddGlobalTagToDomain(string tagName, Address address)
        {
            return PerformOnDomain(tagName, address, (tag, domain) => domain.SetOrAddTags(tag), "add global tag");
        }

        bool ITaggingService.RemoveGlobalTagFromDomain(string tagName, Address address)
        {
            // Removal still looks the tag up in the global registry first, so a name absent there
            // fails even if the domain carries a tag by that name.
            return PerformOnDomain(tagName, address, (tag, domain) => domain.RemoveTags(tag.Name), "remove global tag");
        }
    }
}
