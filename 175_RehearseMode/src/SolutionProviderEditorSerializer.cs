/*
 * Matches rehearsal paths to recording slots and hands each slot's component pairs to a fixed pool
 * of editor resources. The SolutionProviderEditorSerializer constructor does all the work. It
 * walks each regularity and builds one PathId per displayed regular. For each path it looks up the
 * slot, records the path, and draws one resource per pair from a single enumerator shared by the
 * helpers. The recorded paths then answer DisconnectPage until Dispose clears them.
 */
namespace RehearseMode
{
	using PRIRORA.SolraLor;
	using PRIRORA.SolraLor.Domains;
	using PRIRORA.NetworkTypes;
	using PRIRORA.RehearseMode;
	using PRIRORA.RoutingEngine;
	using PRIRORA.UtilsLib.Platform.Composition;
	using System;
	using System.Collections.Generic;
	using System.ComponentModel.Composition;
	using System.Diagnostics;
	using System.Linq;
	
	
	/// <summary>
	/// With the Shared policy the container builds one instance, so GenerateAssembly runs once per
	/// container with the imported client and router.
	/// </summary>
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export()]
	internal class ActionProviderEditorSerializer : ServerBootstrapComponent
	{
		
		[ImportingConstructor()]
		private ActionProviderEditorSerializer([Import()] Client client, [Import()] Router router)
		{
			RehearsalEnvironment.GenerateAssembly(client, router);
		}
	}
	
	internal sealed class SolutionProviderEditorSerializer : System.IDisposable
	{
		
		private readonly Client client;
		
		private readonly HashSet<PathId> configuredPaths = new HashSet<PathId>();
		
		/// <summary>
		/// Cursor over CloseBookmark that advances once per component pair; it is used only during
		/// construction and set to null afterwards.
		/// </summary>
		private readonly System.Collections.Generic.IEnumerator<MenuItemQueueEditorSerializer> resources;
		
		public SolutionProviderEditorSerializer(Client client)
		{
			this.client = client;
			this.resources = MenuItemQueueEditorSerializer.CloseBookmark.GetEnumerator();
			// Set when resources run out; the loop then stops and leftover resources get no null
			// allocation.
			bool exhausted = false;
			foreach (AssignerRegularity regularity in client.RehearsalPathsSpecifier.Regularities)
			{
				if ((this.ConfigurePathsOfRegularity(regularity) == false))
				{
					exhausted = true;
					break;
				}
			}
			if ((exhausted == false))
			{
				// When every path fitted, each remaining resource gets AllocateEditor(null, null);
				// for example, ten resources and seven pairs leave three nulled.
				while (this.resources.MoveNext())
				{
					this.resources.Current.AllocateEditor(null, null);
				}
			}
			this.resources = null;
		}
		
		/// <summary>
		/// Returns false only when resources run out. Empty regulars yield true, because All is
		/// true on empty input. All stops at the first false, so later regulars are skipped. A
		/// regularity with no sub-host throws out of the constructor.
		/// </summary>
		private bool ConfigurePathsOfRegularity(AssignerRegularity regularity)
		{
			RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Start, 0, "ConfigurePathsOfRegularity {0}.", regularity);
			try
			{
				SubHost subHost = this.client.RehearsalPathsSpecifier.GetSubHostMappedToRegularity(regularity);
				if ((subHost == null))
				{
					throw new System.ArgumentException("No sub-host", "regularity");
				}
				Address subHostAddress = subHost.Address;
				return System.Linq.Enumerable.All(System.Linq.Enumerable.Select(this.client.RehearsalPathsSpecifier.GetDisplayedRegulars(regularity), regular => new PathId() {
						Regularity = regularity,
						Regular = regular,
						Location = this.client.AssignerFunctionLocation,
					}), pathId => this.AssignPathComponentsToRehearsalSlots(subHostAddress, pathId));
			}
			finally
			{
				RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Stop, 0, "ConfigurePathsOfRegularity {0}.", regularity);
			}
		}
		
		private bool AssignPathComponentsToRehearsalSlots(Address subHostAddress, PathId pathId)
		{
			Address slotAddress = subHostAddress.CreateNested(((ushort)(pathId.Regular)), RoutingAssignerArgs.IoStyle.Recording);
			Slot slot = (RehearsalEnvironment.ViewServer.GetDomain(slotAddress) as Slot);
			if ((slot == null))
			{
				RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Verbose, 0, "AssignPathComponentsToRehearsalSlots: {0} maps to no domain.", pathId);
				// A missing slot is not a failure: the path is not recorded and the remaining
				// regulars continue.
				return true;
			}
			RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Verbose, 0, "AssignPathComponentsToRehearsalSlots: {0} mapped to \"{1}\".", pathId, slot);
			// Throws if an equal PathId was already configured.
			this.AddPath(pathId);
			XmlFileScopeEditorSerializer[] components = slot.UncheckStream();
			if ((components == null))
			{
				return true;
			}
			foreach (XmlFileScopeEditorSerializer component in components)
			{
				if ((this.resources.MoveNext() == false))
				{
					RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Information, 0, "AssignPathComponentsToRehearsalSlots: exhausted resources at {0}.", pathId);
					return false;
				}
				this.resources.Current.AllocateEditor(pathId, component);
			}
			return true;
		}
		
		private void AddPath(PathId pathId)
		{
			if (this.configuredPaths.Contains(pathId))
			{
				throw new System.InvalidOperationException(string.Format("{0} has already been added", pathId));
			}
			this.configuredPaths.Add(pathId);
		}
		
		/// <summary>
		/// True when any configured path has the same regularity and regular; Location is not
		/// compared.
		/// </summary>
		public bool DisconnectPage(PathId parentUri)
		{
			return System.Linq.Enumerable.Any(this.configuredPaths, path => ((path.Regularity == parentUri.Regularity) 
							&& (path.Regular == parentUri.Regular)));
		}
		
		public void Dispose()
		{
			this.Dispose(true);
		}
		
		private void Dispose(bool disposing)
		{
			if (disposing)
			{
				this.configuredPaths.Clear();
			}
		}
	}
}
