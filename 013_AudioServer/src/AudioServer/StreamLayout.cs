/*
 * A shared composition part that answers thread-context questions and registers itself as a
 * provider when it is built. It collects ProjectItems through BuildAssistant, which CommandStack
 * calls. It reports the project-loading thread when any collected item is applying a memento.
 * Snapshot recall defers to the WindowScope singleton, and route making defers to the injected
 * RoutingServer.
 */
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.Composition;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;
using PRIRORA.AudioServer.IO;

namespace AudioServer
{
	[Export(typeof(StreamLayout))]
	[Export(typeof(IProvidesThreadContext))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class StreamLayout : IProvidesThreadContext
	{
		#region Private Members

		private readonly RoutingServer routingServer;
		/// <summary>
		/// Items are only added, never removed, and adding the same item twice keeps both entries.
		/// </summary>
		private readonly List<ProjectItem> projectItems;

		#endregion

		#region Ctor

		[ImportingConstructor]
		public StreamLayout(RoutingServer routingServer)
		{
			this.routingServer = routingServer;
			projectItems = new List<ProjectItem>();

			ThreadContextProviderManager.Instance.RegisterThreadContextProvider(this);
		}

		#endregion

		#region Public Methods

		internal void BuildAssistant(ProjectItem projectItem)
		{
			projectItems.Add(projectItem);
		}

		#endregion

		#region IProvidesThreadContext Members

		public bool IsOnSnapshotRecallThread
		{
			get { return Singleton<WindowScope>.Instance.NavigateBuilder; }
		}

		public bool IsOnProjectLoadingThread
		{
			// With no items registered, Any returns false.
			get { return projectItems.Any(projectItem => projectItem.IsOnMementoApplyingThread); }
		}

		public bool IsOnRouteMakingThread
		{
			get { return routingServer.IsOnRouteMakingThread; }
		}

		#endregion
	}
}
