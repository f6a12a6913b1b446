/*
 * Adds a global tag to a domain or removes one from it, for remote clients. Both operations go
 * through ApplyTagAction. It finds the tag by name and the domain by address, returns false if
 * either is missing, logs the attempt, and then runs the given lambda, whose boolean becomes the
 * result.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Remote;
using PRIRORA.SolraLor.Remote.Tagging;
using PRIRORA.SolraLor.Tagging;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.RemotingFramework;
using PRIRORA.Severity;
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.ServiceModel;


namespace PRIRORA.SolraLor.NetworkClientServices
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    internal sealed class TaggingService : KeepAliveService, ITaggingService
    {
        [Export(typeof(IDescribesService))]
        private class Descriptor : ServiceDescriptor<TaggingService, ITaggingService> { }
        #region Constants
        /// <summary>
        /// Kept equal to the literal returned by TaggingServiceVersion; the two are not linked.
        /// </summary>
        public const int Version = 1;
        #endregion

        #region Private Members
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("TaggingService", SourceLevels.Information);
        #endregion

        #region ITaggingService Members.
        int ITaggingService.TaggingServiceVersion()
        {
            return 1;
        }
        bool ITaggingService.AddGlobalTagToDomain(string tagName, Address address)
        {
            return ApplyTagAction(tagName, address, (tag, domain) => domain.SetOrAddTags(tag), "add global tag");
        }
        bool ITaggingService.RemoveGlobalTagFromDomain(string tagName, Address address)
        {
            // Removal goes by the tag's Name, while adding passes the GlobalTag object itself.
            return ApplyTagAction(tagName, address, (tag, domain) => domain.RemoveTags(tag.Name), "remove global tag");
        }
        /// <summary>
        /// A missing tag or domain returns false without any log entry; only a failed action logs a
        /// warning.
        /// </summary>
        bool ApplyTagAction(string tagName, Address address, Func<GlobalTag, Domain, bool> action, string actionName)
        {
            // The manager is read once, so the tag lookup and the domain lookups both use the same
            // instance.
            NetManager manager = ClientServicesBootstrap.Instance.NetworkManager;
            var tag = manager.GlobalTagsRegistry.GetTag(tagName);
            if (tag == null)
            {
                return false;
            }
            Domain domain = manager.Domains.GetDomain(address);
            if (domain == null)
            {
                return false;
            }
            DomainName name = manager.Domains.Lookup(domain.Address);
            // The actionName is only a label for the log; with "add global tag" the message reads
            // Performing "add global tag" on the domain name with the tag.
            var description = string.Format("\"{0}\" on {1} with {2}", actionName, name, tag);
            Log.TraceEvent(TraceEventType.Information, 0, "Performing {0}.", description);
            // The lambda's return value decides the result; this method makes no check of its own
            // on the domain after the action.
            if (action(tag, domain))
            {
                return true;
            }
            Log.TraceEvent(TraceEventType.Warning, 0, "Failed to perform {0}.", description);
            return false;
        }
        #endregion
    }
}
