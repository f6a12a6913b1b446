/*
 * Adds global tags to domains and removes them, for remote WCF clients, one service instance per
 * session. Both public operations delegate to PerformTagOperation and differ only in the delegate
 * and description they pass. The helper resolves the tag by name in the GlobalTagsRegistry and the
 * domain by address, logs the attempt, runs the delegate and logs a warning if it returns false.
 * An unknown tag or domain gives false with no log entry.
 */
using System;
using System.Linq;
using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Tagging;
using PRIRORA.SolraLor.Remote.Tagging;
using PRIRORA.NetworkUtils;
using PRIRORA.RemotingFramework;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System.ComponentModel.Composition;
using System.ServiceModel;

namespace PRIRORA.SolraLor.NetworkClientServices
{
	/// <summary>
	/// Implements the ITaggingService.
	/// </summary>
	/// <remarks>
	/// Instances of this class are initialized only by WCF.
	/// </remarks>
	/// <seealso cref="ITaggingService"/>
	/// <seealso cref="Tag"/>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
	sealed class TaggingService : KeepAliveService, ITaggingService
	{
		public const int Version = 1;

		[Export(typeof(IDescribesService))]
		class Descriptor : ServiceDescriptor<TaggingService, ITaggingService>
		{
		}

		private static readonly SeverityTraceSource Log = new SeverityTraceSource("TaggingService", SourceLevels.Information);

		/// <inheritdoc cref="ITaggingService.TaggingServiceVersion" />
		public int TaggingServiceVersion()
		{
			return Version;
		}

		/// <summary>
		/// Lookups happen in order: tag first, then domain. The delegate runs only when both
		/// resolve, and its result becomes the return value.
		/// </summary>
		bool PerformTagOperation(string tagName, Address address, Func<GlobalTag, Domain, bool> operation, string description)
		{
			// Read once, so the tag registry and the domains manager come from the same object
			// within one call.
			var netManager = SolutionQueueGroupAttribute.Instance.ExtractPathAndClearServer;
			var tag = netManager.GlobalTagsRegistry.GetTag(tagName);
			if (tag == null)
			{
				return false;
			}
			var domain = netManager.Domains.GetDomain(address);
			if (domain == null)
			{
				return false;
			}
			var domainName = netManager.Domains.Lookup(domain.Address);
			// The same text is reused in the attempt message and in the failure message.
			var action = string.Format("\"{0}\" on {1} with {2}", description, domainName, tag);
			Log.TraceEvent(TraceEventType.Information, 0, "Performing {0}.", action);
			if (operation(tag, domain))
			{
				return true;
			}
			Log.TraceEvent(TraceEventType.Warning, 0, "Failed to perform {0}.", action);
			return false;
		}

		/// <inheritdoc cref="ITaggingService.AddGlobalTagToDomain" />
		public bool AddGlobalTagToDomain(string tagName, Address address)
		{
			// The single tag is wrapped in an array because SetOrAddTags takes a collection of
			// ITag.
			return PerformTagOperation(
				tagName,
				address,
				(tag, domain) => domain.SetOrAddTags(new ITag[] {tag}),
				"add global tag");
		}

		/// <inheritdoc cref="ITaggingService.RemoveGlobalTagFromDomain" />
		public bool RemoveGlobalTagFromDomain(string tagName, Address address)
		{
			// Only the tag's name is passed, so the registry lookup serves to check that the tag
			// exists and to supply that name.
			return PerformTagOperation(
				tagName,
				address,
				(tag, domain) => domain.RemoveTags(new[] {tag.Name}),
				"remove global tag");
		}
	}
}
