/*
 * Provides a per-session remote service that adds or removes a global tag on a domain in the
 * shared store. Both interface methods hand ConnectPackage a lambda that makes the actual change
 * and a label used in trace text. ConnectPackage finds the tag by ID and the domain by address,
 * logs the attempt, runs the lambda and logs a warning if it reports failure. The nested
 * descriptor class is exported as an IDescribesService for composition.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Remote.Tagging;
using PRIRORA.SolraLor.Tagging;
using PRIRORA.NetworkUtils;
using PRIRORA.RemotingFramework;
using PRIRORA.Severity;
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.ServiceModel;

namespace PRIRORA.SolraLor.NetworkClientServices
{
	/// <summary>
	/// Service for operating on tags in the network registry.
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
	internal sealed class GroupServiceDatabaseEditor : KeepAliveService, ITaggingService
	{
		/// <summary>
		/// Service descriptor for the service.
		/// </summary>
		[Export(typeof(IDescribesService))]
		private class BuilderQueueDatabaseEditor : ServiceDescriptor<GroupServiceDatabaseEditor, ITaggingService> { }

		/// <summary>
		/// Static, so every session writes to this one trace source at Information level.
		/// </summary>
		private static readonly SeverityTraceSource idLength = new SeverityTraceSource("TaggingService", SourceLevels.Information);

		/// <summary>
		/// Returns the lambda's result; an unknown tag or domain returns false before anything is
		/// traced.
		/// </summary>
		private bool ConnectPackage(string outputID, Address firstLog, Func<GlobalTag, Domain, bool> timerHandle, string namesInstance)
		{
			var lowLayerDeviceDataBase = ServerInvokerDatabaseEditor.Instance.CloneStore;
			var wrappersMessageBill = lowLayerDeviceDataBase.GlobalTagsRegistry.GetTag(outputID);
			if (wrappersMessageBill == null)
				return false;
			var bindersNumber = lowLayerDeviceDataBase.Domains.GetDomain(firstLog);
			if (bindersNumber == null)
				return false;
			// The domain's name is looked up only to build the trace text and does not affect the
			// result.
			var infoConnectionDevices = lowLayerDeviceDataBase.Domains.Lookup(bindersNumber.Address);
			var meterValue = string.Format("\"{0}\" on {1} with {2}", namesInstance, infoConnectionDevices, wrappersMessageBill);
			idLength.TraceEvent(TraceEventType.Information, 0, "Performing {0}.", meterValue);
			if (timerHandle(wrappersMessageBill, bindersNumber))
				return true;
			// Reached only when the lambda returns false; an exception thrown by the lambda
			// propagates to the caller.
			idLength.TraceEvent(TraceEventType.Warning, 0, "Failed to perform {0}.", meterValue);
			return false;
		}

		/// <summary>
		/// Returns the version of this service.
		/// </summary>
		int ITaggingService.TaggingServiceVersion() =>
			1;

		/// <summary>
		/// Adds a tag to the specified domain.
		/// </summary>
		bool ITaggingService.AddGlobalTagToDomain(string outputID, Address firstLog) =>
			ConnectPackage(outputID, firstLog, (tag, domain) => domain.SetOrAddTags(tag), "add global tag");

		/// <summary>
		/// Removes a tag from the specified domain.
		/// </summary>
		bool ITaggingService.RemoveGlobalTagFromDomain(string outputID, Address firstLog) =>
			ConnectPackage(outputID, firstLog, (tag, domain) => domain.RemoveTags(tag.Name), "remove global tag");

		public const int propStoreCount = 1;
	}
}
