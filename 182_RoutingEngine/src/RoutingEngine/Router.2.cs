/*
 * Defines small helper types. PackageTreePaneSite wraps a StreamAttributePaneSite, looks up routes
 * for that source's address and raises them together with its DetachMenu in an event.
 * PluginResolverPaneSite carries two leg numbers with an inner EventArgs. TreeNodeLoaderPaneSite
 * pairs an int key with an int value. MethodConverterPaneSite checks that a sequence of
 * ActionPaneSite items has no repeated keys.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.IoWorkItem;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using IO = PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle;

namespace PRIRORA.RoutingEngine
{
    public sealed class PackageTreePaneSite<T0> where T0 : class, MemoryPaneSite
    {
        private readonly StreamAttributePaneSite<T0> source;

        public PackageTreePaneSite(StreamAttributePaneSite<T0> source)
        {
            this.source = source;
        }

        public T0 DetachMenu { get { return source.DetachMenu; } }
        public Address SearchServer { get { return source.SearchServer; } }

        public void OrderDisk()
        {
            // The routes are fetched from the global Router.ShowMenuItem at each call, using
            // IO.encOff, so each raised event carries a fresh result.
            var routes = Router.ShowMenuItem.SortDockingPane.OrderTemplate(SearchServer, IO.encOff);
            Raise(new ActionContextPaneSite<T0>(DetachMenu, routes));
        }

        public event EventHandler<ActionContextPaneSite<T0>> sessionPosition;

        private void Raise(ActionContextPaneSite<T0> args)
        {
            // Copying the delegate into a local means an unsubscribe between the null check and
            // the call cannot leave it null.
            var handler = sessionPosition;
            if (handler != null)
                handler.Invoke(this, args);
        }
    }

    public class PluginResolverPaneSite<T0> : EventArgs where T0 : EventArgs
    {
        private int sourceLeg;
        private int destLeg;
        private T0 activity;

        public PluginResolverPaneSite(int sourceLeg, int destLeg, T0 activity)
        {
            this.Activity = activity;
            this.DestLeg = destLeg;
            this.SourceLeg = sourceLeg;
        }

		public int SourceLeg
		{
		  get { return sourceLeg; }
		  private set { sourceLeg = value; }
		}
	    public int DestLeg
		{
		  get { return destLeg; }
		  private set { destLeg = value; }
		}

	    public T0 Activity
		{
		  get { return activity; }
		  private set { activity = value; }
		}
    }

    public class TreeNodeLoaderPaneSite : ActionPaneSite<int>, ResourceAttributePaneSite, IDisposable
    {
        private readonly int key;
        private readonly int value;

        public TreeNodeLoaderPaneSite(int key, int value)
        {
            this.key = key;
            this.value = value;
        }

        public int AttachPackage { get { return key; } }

        /// <summary>
        /// The value can be read only through the ResourceAttributePaneSite interface. The class
        /// itself exposes just the key.
        /// </summary>
        int ResourceAttributePaneSite.JoinActivator() { return value; }
        ILabelsFormat ResourceAttributePaneSite.AllocateFunction { get { return null; } }
        /// <summary>
        /// Subscribing and unsubscribing do nothing, so this event never reaches any handler.
        /// </summary>
        event EventHandler<ConditionManagerPaneSite> ResourceAttributePaneSite.idMap
        { add { } remove { } }

        ~TreeNodeLoaderPaneSite() { CheckToolbox(false); }
        public void Dispose()
        {
            CheckToolbox(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Does nothing here. Derived classes override it to release resources when disposing is
        /// true.
        /// </summary>
        protected virtual void CheckToolbox(bool disposing) { }
    }

    public static class MethodConverterPaneSite
    {
        /// <summary>
        /// Returns true when no two items share a key, using the default equality for T. For
        /// example, keys 1, 2, 1 give a count of 3 against 2 distinct keys, so the result is false.
        /// An empty sequence gives true. ToArray makes the source enumerate only once.
        /// </summary>
        public static bool LoadMenuItem<T>(this IEnumerable<ActionPaneSite<T>> items)
        {
            var array = items.ToArray();
            return array.Count() == array.Select(GetKey).Distinct().Count();
        }
        private static T GetKey<T>(ActionPaneSite<T> item) { return item.AttachPackage; }
    }
}
