/*
 * Remote per-session service that adds a global tag to a domain or removes one, with both calls
 * going through PerformOperation. That helper resolves the tag name and the domain address through
 * LocalNode.Instance's NetManager, returns false if either is missing, and logs the attempt. It
 * then runs the supplied delegate on the pair and logs a warning when the delegate returns false.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.ServiceModel;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Remote.Tagging;
using PRIRORA.SolraLor.Tagging;
using PRIRORA.RemotingFramework;
using PRIRORA.Severity;

namespace PRIRORA.SolraLor.NetworkClientServices
{
    /// <summary>
    /// Provides Tagging services.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    internal sealed class TaggingService : PRIRORA.NetworkUtils.KeepAliveService, ITaggingService
    {
        public const int ServiceVersion = 1;

        #region ITaggingService Members

        int ITaggingService.TaggingServiceVersion()
        {
            return ServiceVersion;
        }

        bool ITaggingService.AddGlobalTagToDomain(string tag, Address address)
        {
            // The GlobalTag object itself is passed, cast to ITag, whereas removal below
            // identifies the tag only by its name.
            return
                PerformOperation(tag, address, (globalTag, domain) => domain.SetOrAddTags((ITag) globalTag), "add global tag");
        }

        bool ITaggingService.RemoveGlobalTagFromDomain(string tag, Address address)
        {
            return
                PerformOperation(tag, address, (globalTag, domain) => domain.RemoveTags(globalTag.Name), "remove global tag");
        }

        /* Describes this service. */
        [Export(typeof(IDescribesService))]
        private class TaggingServiceDescriptor :
            ServiceDescriptor<TaggingService, ITaggingService>
        {
        }

        #endregion

        #region Private Support

        private bool PerformOperation(string tagName, Address domainAddress,
            System.Func<GlobalTag, PRIRORA.SolraLor.Domains.Domain, bool> functor, string operationName)
        {
            // Get the underlying input objects.
            var network = LocalNode.Instance.NetManager;
            var tag = network.GlobalTagsRegistry.GetTag(tagName);
            // A missing tag or domain returns false with no trace, so the result does not show
            // which of the two was absent.
            if (tag == null) return false;

            var domain = network.Domains.GetDomain(domainAddress);
            if (domain == null) return false;

            var name = network.Domains.Lookup(domain.Address);
            // Example: operationName "add global tag" gives "add global tag" on the domain's name
            // with the tag. The same text is reused in both the attempt and failure messages.
            var operationDescription = string.Format("\"{0}\" on {1} with {2}", operationName, name, tag);
            SeverityTraces.UserActionTrace.TraceEvent(TraceEventType.Information, 0, "Performing {0}.", operationDescription);

            // ReSharper disable once InvertIf
            if (functor(tag, domain)) return true;

            // Reached only when the delegate returns false. Whatever the domain methods report is
            // passed straight back to the caller.
            SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Warning, 0, "Failed to perform {0}.", operationDescription);
            return false;
        }

        #endregion
    } // class
}
