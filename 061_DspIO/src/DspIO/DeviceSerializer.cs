/*
 * Wraps an ActionProvider as an endpoint whose routing point and name are both Output. A static
 * dictionary, guarded by a monitor lock in RebuildIcon, maps indexes to instances, and the Count
 * and Values properties read that same dictionary. Reads and writes on an instance go through the
 * provider's DisconnectAspect, and only for channel zero; any other channel leaves the provider
 * untouched.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using PRIRORA.RoutingEngine;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;

namespace DspIO
{
	public sealed class DeviceSerializer : ActionEventArgs
	{
		private readonly ActionProvider reasonIDAndsyncObjectCache;

		/// <summary>
		/// Takes a one-based index and looks up key nextPropStore - 1, returning null when that key
		/// is absent; for example, an argument of 4 reads key 3.
		/// </summary>
		public static DeviceSerializer RebuildIcon(int nextPropStore)
		{
			bool flag = false;
			DeviceSerializer result;
			Dictionary<int, DeviceSerializer> @lock = DeviceSerializer.currentFontAndsyncObjectCache;
			try
			{
				Monitor.Enter(@lock, ref flag);
				result = (DeviceSerializer.currentFontAndsyncObjectCache.ContainsKey(nextPropStore - 1) ? DeviceSerializer.currentFontAndsyncObjectCache[nextPropStore - 1] : null);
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
		/// Adds one to the provider's AttachNode so the one-based overload subtracts it again;
		/// AttachNode 3 leads to RebuildIcon(4), which reads key 3.
		/// </summary>
		public static DeviceSerializer RebuildIcon(ActionProvider nextPropStore)
		{
			return DeviceSerializer.RebuildIcon(nextPropStore.AttachNode + 1);
		}

		public static int UnregisterDockingPane
		{
			get
			{
				return DeviceSerializer.currentFontAndsyncObjectCache.Count;
			}
		}

		public static IEnumerable<DeviceSerializer> NavigateTextFile
		{
			get
			{
				return DeviceSerializer.currentFontAndsyncObjectCache.Values;
			}
		}

		private DeviceSerializer(ActionProvider nextPropStore)
		{
			this.reasonIDAndsyncObjectCache = nextPropStore;
		}

		public int Index
		{
			get
			{
				return this.reasonIDAndsyncObjectCache.AttachNode;
			}
		}

		public const int logIDAndsyncObjectCache = -1;

		public RoutingAssignerArgs.RoutingPoint DisableDevice
		{
			get
			{
				return RoutingAssignerArgs.RoutingPoint.Output;
			}
		}

		/// <summary>
		/// Channel 0 stores the value in the provider's DisconnectAspect and returns true; any
		/// other channel returns false and writes nothing.
		/// </summary>
		public bool CloseView(int nextPropStore, int syncObjectCache = 0)
		{
			if (syncObjectCache == 0)
			{
				this.reasonIDAndsyncObjectCache.DisconnectAspect = nextPropStore;
				return true;
			}
			return false;
		}

		public bool DisposeConfig(int nextPropStore = 0)
		{
			// Short-circuit evaluation means QuoteReference is called only when the argument is 0;
			// any other argument returns false without touching the provider.
			return nextPropStore == 0 && this.reasonIDAndsyncObjectCache.QuoteReference();
		}

		public string JoinEditor
		{
			get
			{
				return "Output";
			}
		}

		public ILabelsFormat HidePackage
		{
			get
			{
				return null;
			}
		}

		public int ToggleActivity()
		{
			return 1;
		}

		/// <summary>
		/// Reads back what CloseView wrote on channel 0; any other channel sets the out value to -1
		/// and returns false.
		/// </summary>
		public bool SaveNode(out int nextPropStore, int syncObjectCache = 0)
		{
			if (syncObjectCache == 0)
			{
				nextPropStore = this.reasonIDAndsyncObjectCache.DisconnectAspect;
				return true;
			}
			nextPropStore = -1;
			return false;
		}

		/// <summary>
		/// Both accessors are empty, so subscribed handlers are dropped and are never raised.
		/// </summary>
		event EventHandler<ComponentDesignerServerLayout> ActionTokenServerLayout.idHandle
		{
			add
			{
			}
			remove
			{
			}
		}

		private static readonly Dictionary<int, DeviceSerializer> currentFontAndsyncObjectCache = new Dictionary<int, DeviceSerializer>();

		/// <summary>
		/// Produces text such as "DeviceSerializer [provider] [point: Output] [name: Output]", with
		/// the provider formatted by its own ToString.
		/// </summary>
		public override string ToString()
		{
			return typeof(DeviceSerializer).Name + string.Format(" [{0}] [point: {1}] [name: {2}]", new object[]
			{
				this.reasonIDAndsyncObjectCache,
				this.DisableDevice,
				this.JoinEditor
			});
		}
	}
}
