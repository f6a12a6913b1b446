/*
 * Keeps the current path-to-slot configuration for a client and rebuilds it in two cases: when the
 * assigner maps change, or when domain registrations touch paths that the configuration reports as
 * affected. A rebuild creates a new configuration from the client, disposes the old one and swaps
 * in the new one under a lock. Start and stop are traced around each attempt. Errors during a
 * rebuild are logged and rethrown to the caller.
 */
using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.UtilsLib;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RehearseMode;

namespace RehearseMode
{
	internal sealed class ReferenceSiteBuilderType
	{
		private readonly ConditionProviderBuilderType parentName;
		private readonly object lastSyncObject = new object();
		private readonly Client nextWrapper;
		private DialogEditorBuilderType containerSet;

		internal ReferenceSiteBuilderType(Client parentName)
		{
			this.nextWrapper = parentName;
			this.parentName = new ConditionProviderBuilderType(parentName.RehearsalPathsSpecifier);
			this.parentName.containerSet += this.ReduceBuilder;
			// Domain registration changes arrive through this subscription.
			new ActivatorLayoutBuilderType(parentName.RehearsalPathsSpecifier).nextWrapper +=
					this.ListBookmark;
			// Builds the first configuration before the constructor returns.
			this.RebuildOutline();
		}

		public ConditionProviderBuilderType DetachMethod { get { return this.parentName; } }

		private DialogEditorBuilderType PathsConfiguration
		{
			get { return this.containerSet; }
			set { this.containerSet = value; }
		}

		private void RebuildOutline()
		{
			RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Start, 0, "RebuildPathToSlotAssignments");
			try
			{
				lock (this.lastSyncObject)
				{
					// The new configuration is built before the old one is disposed, so if
					// construction throws, the old one stays in use.
					var newConfiguration = new DialogEditorBuilderType(this.nextWrapper);
					if (this.PathsConfiguration != null)
						this.PathsConfiguration.Dispose();
					this.PathsConfiguration = newConfiguration;
				}
			}
			catch (Exception ex)
			{
				RehearsalEnvironment.Trace.TraceEvent(
						TraceEventType.Error,
						0,
						string.Format("RebuildPathToSlotAssignments encountered error: {0}", (object) ex.Message));
				throw;
			}
			finally
			{
				RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Stop, 0, "RebuildPathToSlotAssignments");
			}
		}

		private void ReduceBuilder(object parentName, RegularitiesEventArgs lastSyncObject)
		{
			// Checking the switch first avoids building the regularity string when Information
			// tracing is off.
			if (RehearsalEnvironment.Trace.Switch.ShouldTrace(TraceEventType.Information))
			{
				RehearsalEnvironment.Trace.TraceEvent(
					TraceEventType.Information,
					0,
					string.Format(
							"Handling changed maps of {0}.",
							(lastSyncObject.AssignerRegularities.AsString(false, true, " "))));
			}
			this.RebuildOutline();
		}

		private void ListBookmark(object parentName, PathHelperBuilderType lastSyncObject)
		{
			RehearsalEnvironment.Trace.TraceEvent(
					TraceEventType.Information, 0, "Handling domain registration changes.");
			// Only addresses qualified down to at least the Address layer become paths. Each path
			// is keyed by the regularity of its host and subhost and by its slot.
			var localAddresses = lastSyncObject.ClearCommand;
			var localPaths =
					from localAddress in localAddresses
					where localAddress.QualifiedTo >= Layers.Address
					select
						new PathId
						{
							Regularity = this.nextWrapper.GetRegularityFromAddress(
									new Address(localAddress.HostID, localAddress.SubHost)),
							Regular = localAddress.Slot,
						};
			PathId[] paths = localPaths.ToArray();
			if (paths.Length == 0) return;
			bool anyPathsChanged = false;
			lock (this.lastSyncObject)
			{
				// Any stops at the first path that the configuration reports as affected, so later
				// paths are not passed to it.
				if (paths.Distinct().Any(this.PathsConfiguration.RebuildOutline))
					anyPathsChanged = true;
			}
			// The rebuild runs after this lock is released and then takes the same lock itself.
			if (anyPathsChanged)
				this.RebuildOutline();
		}
	}
}
