/*
 * Answers thread-context queries for the rest of the server. The snapshot-recall flag is read from
 * the shared MenuItemType singleton. The project-loading flag is true while any ProjectItem added
 * through CheckComponent is applying a memento. The route-making flag comes from the imported
 * RoutingServer. MEF shares one instance, and that instance registers itself with
 * ThreadContextProviderManager when it is constructed.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.AudioServer.IO;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;

namespace AudioServer
{
	[Export(typeof(AssemblyTree))]
	[Export(typeof(IProvidesThreadContext))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class AssemblyTree : IProvidesThreadContext
	{
		[ImportingConstructor]
		public AssemblyTree(RoutingServer routingServer)
		{
			this.routingServer = routingServer;
			projectItems = new List<ProjectItem>();
			ThreadContextProviderManager.Instance.RegisterThreadContextProvider(this);
		}
		RoutingServer routingServer;
		List<ProjectItem> projectItems;
		internal void CheckComponent(ProjectItem projectItem)
		{
			projectItems.Add(projectItem);
		}
 
		public bool IsOnSnapshotRecallThread
		{
			get { return Singleton<MenuItemType>.Instance.InsertDockingPane; }
		}
 
		public bool IsOnProjectLoadingThread
		{
			// With no items registered, Any returns false, so this reports "not loading".
			get { return projectItems.Any(item => item.IsOnMementoApplyingThread); }
		}
 
		public bool IsOnRouteMakingThread
		{
			get { return routingServer.IsOnRouteMakingThread; }
		}
	}
}
