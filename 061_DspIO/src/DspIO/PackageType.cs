/*
 * Wraps an AssistantEventArgs as an endpoint whose routing point and name are both Input. A static
 * dictionary, guarded by a monitor lock, maps indexes to instances. On construction the instance
 * subscribes to the wrapped object's timerInstance event. Each time that event is raised, it
 * publishes a ProcessLoader holding channel 0 and the current GenerateDockingPane value through
 * containerCache.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using PRIRORA.RoutingEngine;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;

namespace DspIO
{
	public sealed class PackageType : GroupService
	{
		private readonly AssistantEventArgs currentTimerAndsyncObjectCache;

		/// <summary>
		/// Looks up key nextPropStore - 1 while holding the lock, returning null when that key is
		/// absent.
		/// </summary>
		public static PackageType RebuildIcon(int nextPropStore)
		{
			bool flag = false;
			PackageType result;
			Dictionary<int, PackageType> @lock = PackageType.parentContainerAndsyncObjectCache;
			try
			{
				Monitor.Enter(@lock, ref flag);
				result = (PackageType.parentContainerAndsyncObjectCache.ContainsKey(nextPropStore - 1) ? PackageType.parentContainerAndsyncObjectCache[nextPropStore - 1] : null);
			}
			finally
			{
				if (flag)
				{
					Monitor.Exit(@lock);
				}
			}
			return result;
		}

		/// <summary>
		/// Adds one to AttachNode so the one-based overload maps back to key AttachNode.
		/// </summary>
		public static PackageType RebuildIcon(AssistantEventArgs nextPropStore)
		{
			return PackageType.RebuildIcon(nextPropStore.AttachNode + 1);
		}

		private PackageType(AssistantEventArgs nextPropStore)
		{
			this.currentTimerAndsyncObjectCache = nextPropStore;
			// The subscription is made once per instance in the constructor and is never removed
			// here.
			this.currentTimerAndsyncObjectCache.timerInstance += this.SaveNetwork;
		}

		private void ProcessXmlFile(ProcessLoader nextPropStore)
		{
			// Copying the delegate to a local first stops a handler removed after the null check
			// from causing a null invocation.
			EventHandler<ProcessLoader> loaderPath = this.containerCache;
			if (loaderPath != null)
			{
				loaderPath(this, nextPropStore);
			}
		}

		public int Index
		{
			get
			{
				return this.currentTimerAndsyncObjectCache.AttachNode;
			}
		}

		public string JoinEditor
		{
			get
			{
				return "Input";
			}
		}

		public RoutingAssignerArgs.RoutingPoint DisableDevice
		{
			get
			{
				return RoutingAssignerArgs.RoutingPoint.Input;
			}
		}

		public ILabelsFormat HidePackage
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		/// Channel 0 returns GenerateDockingPane and true; any other channel still writes
		/// DisableWindow to the out value but returns false.
		/// </summary>
		public bool ProcessNode(out int nextPropStore, int syncObjectCache = 0)
		{
			if (syncObjectCache == 0)
			{
				nextPropStore = this.currentTimerAndsyncObjectCache.GenerateDockingPane;
				return true;
			}
			nextPropStore = this.currentTimerAndsyncObjectCache.DisableWindow;
			return false;
		}

		public int ToggleActivity()
		{
			return 1;
		}

		/// <summary>
		/// Both accessors are empty, so handlers added here are discarded.
		/// </summary>
		public event EventHandler<ComponentDesignerServerLayout> idHandle
		{
			add
			{
			}
			remove
			{
			}
		}

		public event EventHandler<ProcessLoader> containerCache;

		private void SaveNetwork(object nextPropStore, EventArgs syncObjectCache)
		{
			// Reads GenerateDockingPane at the moment the event is raised, so listeners see the
			// current value, not a cached one.
			this.ProcessXmlFile(new ProcessLoader(0, this.currentTimerAndsyncObjectCache.GenerateDockingPane));
		}

		private static readonly Dictionary<int, PackageType> parentContainerAndsyncObjectCache = new Dictionary<int, PackageType>();

		public override string ToString()
		{
			return typeof(PackageType).Name + string.Format(" [{0}] [point: {1}] [name: {2}]", new object[]
			{
				this.currentTimerAndsyncObjectCache,
				this.DisableDevice,
				this.JoinEditor
			});
		}
	}
}
