using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.DanteDotNet.ConMon;
using SolteRen;
using PRIRORA.TempestDante.Ownership;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.WelveZo.Implementation;

namespace PRIRORA.TempestDante.IODevice.Ownership
{
	/// <summary>
	/// A singleton mechanism to discover the local host for the purposes of configuration of Dante devices.
	/// </summary>
	public sealed class LocalHostOwnership
	{
		/// <summary>
		/// Keyed by owner name, so a host rename yields a new entry rather than reusing the old
		/// owner. Only unconfigured, unshared names are ever stored here.
		/// </summary>
		private readonly Dictionary<string,Owner> ownerCache = new Dictionary<string,Owner>();
		private readonly object obj = new object();

		/// <summary>
		/// Prevent external instantiation.
		/// </summary>
		private LocalHostOwnership() {}

		/// <summary>
		/// Lazy gives thread-safe creation on first access to Instance.
		/// </summary>
		private static readonly Lazy<LocalHostOwnership> _instance =
			new Lazy<LocalHostOwnership>(() => new LocalHostOwnership());
		private static readonly TraceSource debug = new SeverityTraceSource(
			"TempestDante.IODevice.Ownership.LocalHostOwnership",
			SourceLevels.Information);

		/// <summary>
		/// The singleton instance.
		/// </summary>
		public static LocalHostOwnership Instance { get { return _instance.Value; } }

		/// <summary>
		/// Always the machine name; a configured ownership name is applied in BuildOwner, not here.
		/// </summary>
		private static string HostOwnerNameToUse
		{
			get
			{
				return ProcessUtil.MachineName;
			}
		}

		/// <summary>
		/// Build an owner instance defining the local host instance.
		/// </summary>
		/// <returns>The owner instance for this host, or null if the local host instance could not be determined.</returns>
		public Owner BuildOwner()
		{
			string hostOwnerName = LocalHostOwnership.HostOwnerNameToUse;
			bool isNameShared = false;
			bool isConfigured = false;
			// Read on every call because the configured name can change at runtime; a non-empty
			// value replaces the machine name.
			string configuredHostOwnerName = ConfiguredOwnershipProvider.Instance.OwnershipName;
			if (string.IsNullOrEmpty(configuredHostOwnerName) == false)
			{
				hostOwnerName = configuredHostOwnerName;
				isNameShared = ConfiguredOwnershipProvider.Instance.IsOwnershipShared;
				isConfigured = true;
			}
			// The lock covers only cache access, so two callers can both miss and build an owner;
			// the later write wins.
			lock (this.obj)
			{
				// If the name is configured, it could change on us at any time and so we'll always want to invoke through the other branch below to update the name based on current configuration.
				// This way, if the ownership name changes it's reflected in the next call here.
				if (isConfigured == false && isNameShared == false && this.ownerCache.TryGetValue(hostOwnerName, out var cachedOwner))
				{
					return cachedOwner;
				}
			}
			// The ConMon client is needed for the platform instance ID; null is returned while it
			// is absent or unavailable, so callers must handle a null owner.
			IProvidesConMonClient client = global::PRIRORA.DanteDotNet.ConMon.ConMonClientProvider.Instance;
			// If there is no ConMon client we'd have an empty object and not be able to get instance ID info.
			if (client == null)
			{
				return null;
			}
			// If the client is not available there's nothing to do.
			if (client.ClientIsAvailable == false)
			{
				return null;
			}
		
			// An invalid name is rejected before any ID work, whether it came from the machine or
			// from configuration.
			if (OwnerName.StringDefinesValidName(hostOwnerName) == false)
			{
				debug.TraceEvent(TraceEventType.Error, 0, "Machine name is not valid for ownership: \"" + hostOwnerName + "\".");
				return null;
			}

			// First, get the Owner ID.
			OwnerId ownerId;
			// If the owner name is shared, we use the special shared ID instead of the platform ID.
			if (isNameShared)
			{
				// Every host sharing a configured name uses this same ID, so they resolve to the
				// same owner.
				ownerId = new OwnerId(ConfiguredOwnershipProvider.SharedDanteInstanceId);
			}
			else
			{
				// Get the instance ID as this is Dante platform specific.
				InstanceId instanceId = ((SolteRen.ConMon.Client)client.Client).InstanceId;
				// Null and invalid instance IDs are logged separately so the trace shows which
				// step failed.
				if (instanceId == null)
				{
					debug.TraceEvent(TraceEventType.Error, 0, "Could not get the ConMon client instance ID.");
					return null;
				}
				if (!instanceId.IsValid)
				{
					debug.TraceEvent(TraceEventType.Error, 0, "The ConMon client instance ID is not valid.");
					return null;
				}
				ownerId = instanceId.ToOwnerId();
			}
			// Covers ToOwnerId returning null; the shared branch constructs an ID directly.
			if (ownerId == null)
			{
				debug.TraceEvent(TraceEventType.Error, 0, "Could not get the owner ID from the ConMon client instance ID.");
				return null;
			}
			debug.TraceEvent(TraceEventType.Verbose, 0, string.Format("Local host owner is: (Name: \"{0}\", ID: {1}).", hostOwnerName, ownerId));
			Owner owner = new Owner(ownerId, new OwnerName(hostOwnerName), 0);
			lock (this.obj)
			{
				// Don't cache when the name is configured or shared, as it may change later and we need to look it up again each request.
				if (isConfigured == false && isNameShared == false)
				{
					// Indexer assignment replaces any entry a concurrent caller added for the same
					// name.
					this.ownerCache[hostOwnerName] = owner;
				}
			}
			return owner;
		}
	}
}
