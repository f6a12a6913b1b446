/*
 * Small routing support types. Five generic classes each hold two read-only values with value
 * equality, hashing and a readable ToString. Abstract bases implement routing interfaces either
 * with harmless defaults or by throwing NotSupportedException, so derived types supply only the
 * member they need. BitmapScopeConditionInfo keeps a symmetric map of which addresses are linked
 * by routes. EditorEventArgsConditionInfo saves and reloads the full route list as XML through
 * DataContractSerializer. The NetManager extensions cache decorated names, resolve redirected
 * domains and list the components for an address.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Immutable pair of a route and its result. Two instances are equal only when both values
    /// match under their types' default equality, and either value may be null.
    /// </summary>
    internal sealed class DeploymentStreamConditionInfo<T0, T1>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 activeManager;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 wrapperSet;

        [DebuggerHidden]
        public DeploymentStreamConditionInfo(T0 activeManager, T1 wrapperSet)
        {
            this.activeManager = activeManager;
            this.wrapperSet = wrapperSet;
        }

        public T0 Route
        {
            get
            {
                return activeManager;
            }
        }

        public T1 Result
        {
            get
            {
                return wrapperSet;
            }
        }

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            DeploymentStreamConditionInfo<T0, T1> am = value as DeploymentStreamConditionInfo<T0, T1>;
            return am != null && EqualityComparer<T0>.Default.Equals(activeManager, am.activeManager) && EqualityComparer<T1>.Default.Equals(wrapperSet, am.wrapperSet);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // The hash mixes a fixed per-class seed with each value's default hash by
            // multiply-and-add. Equal pairs therefore always hash alike, and swapping the two
            // values usually changes the hash.
            return (unchecked(-983624644 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(activeManager)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(wrapperSet);
        }

        [DebuggerHidden]
        public override string ToString()
        {
            // A null format provider means the current culture formats each value; the doubled
            // braces print literal braces around the pair.
            return string.Format((IFormatProvider)null, "{{ Route = {0}, Result = {1} }}", new object[] {
                (object)activeManager,
                (object)wrapperSet
            });
        }
    }
    /// <summary>
    /// Same pattern, holding a destination leg and its source legs. Instances of different pair
    /// classes never compare equal, because the as cast fails.
    /// </summary>
    internal sealed class AssemblyAttributeConditionInfo<T0, T1>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 activeManager;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 wrapperSet;

        [DebuggerHidden]
        public AssemblyAttributeConditionInfo(T0 activeManager, T1 wrapperSet)
        {
            this.activeManager = activeManager;
            this.wrapperSet = wrapperSet;
        }

        public T0 destLeg
        {
            get
            {
                return activeManager;
            }
        }

        public T1 sourceLegs
        {
            get
            {
                return wrapperSet;
            }
        }

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            AssemblyAttributeConditionInfo<T0, T1> am = value as AssemblyAttributeConditionInfo<T0, T1>;
            return am != null && EqualityComparer<T0>.Default.Equals(activeManager, am.activeManager) && EqualityComparer<T1>.Default.Equals(wrapperSet, am.wrapperSet);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            return (unchecked(-1965777750 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(activeManager)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(wrapperSet);
        }

        [DebuggerHidden]
        public override string ToString()
        {
            return string.Format((IFormatProvider)null, "{{ destLeg = {0}, sourceLegs = {1} }}", new object[] {
                (object)activeManager,
                (object)wrapperSet
            });
        }
    }
    /// <summary>
    /// Pair of an object to assign and a terminal slot number, with the same equality and hashing
    /// rules.
    /// </summary>
    internal sealed class OutlineTokenConditionInfo<T0, T1>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 activeManager;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 wrapperSet;

        [DebuggerHidden]
        public OutlineTokenConditionInfo(T0 activeManager, T1 wrapperSet)
        {
            this.activeManager = activeManager;
            this.wrapperSet = wrapperSet;
        }

        public T0 objectToAssign
        {
            get
            {
                return activeManager;
            }
        }

        public T1 terminalSlotNumber
        {
            get
            {
                return wrapperSet;
            }
        }

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            OutlineTokenConditionInfo<T0, T1> am = value as OutlineTokenConditionInfo<T0, T1>;
            return am != null && EqualityComparer<T0>.Default.Equals(activeManager, am.activeManager) && EqualityComparer<T1>.Default.Equals(wrapperSet, am.wrapperSet);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            return (unchecked(316275222 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(activeManager)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(wrapperSet);
        }

        [DebuggerHidden]
        public override string ToString()
        {
            return string.Format((IFormatProvider)null, "{{ objectToAssign = {0}, terminalSlotNumber = {1} }}", new object[] {
                (object)activeManager,
                (object)wrapperSet
            });
        }
    }
    /// <summary>
    /// Pair of a route and a source address, with the same equality and hashing rules.
    /// </summary>
    internal sealed class ActivityCollectionConditionInfo<T0, T1>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 activeManager;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 wrapperSet;

        [DebuggerHidden]
        public ActivityCollectionConditionInfo(T0 activeManager, T1 wrapperSet)
        {
            this.activeManager = activeManager;
            this.wrapperSet = wrapperSet;
        }

        public T0 route
        {
            get
            {
                return activeManager;
            }
        }

        public T1 sourceAddress
        {
            get
            {
                return wrapperSet;
            }
        }

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            ActivityCollectionConditionInfo<T0, T1> am = value as ActivityCollectionConditionInfo<T0, T1>;
            return am != null && EqualityComparer<T0>.Default.Equals(activeManager, am.activeManager) && EqualityComparer<T1>.Default.Equals(wrapperSet, am.wrapperSet);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            return (unchecked(332324522 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(activeManager)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(wrapperSet);
        }

        [DebuggerHidden]
        public override string ToString()
        {
            return string.Format((IFormatProvider)null, "{{ route = {0}, sourceAddress = {1} }}", new object[] {
                (object)activeManager,
                (object)wrapperSet
            });
        }
    }
    /// <summary>
    /// The first value is exposed as TransparentIdentifier and the second as destAddress. ToString
    /// labels the first value with its own text rather than the property name.
    /// </summary>
    internal sealed class DirectoryInvokerConditionInfo<T0, T1>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 activeManager;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 wrapperSet;

        [DebuggerHidden]
        public DirectoryInvokerConditionInfo(T0 activeManager, T1 wrapperSet)
        {
            this.activeManager = activeManager;
            this.wrapperSet = wrapperSet;
        }

        public T0 TransparentIdentifier
        {
            get
            {
                return activeManager;
            }
        }

        public T1 destAddress
        {
            get
            {
                return wrapperSet;
            }
        }

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            DirectoryInvokerConditionInfo<T0, T1> am = value as DirectoryInvokerConditionInfo<T0, T1>;
            return am != null && EqualityComparer<T0>.Default.Equals(activeManager, am.activeManager) && EqualityComparer<T1>.Default.Equals(wrapperSet, am.wrapperSet);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            return (unchecked(2107163747 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(activeManager)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(wrapperSet);
        }

        [DebuggerHidden]
        public override string ToString()
        {
            return string.Format((IFormatProvider)null, "{{ <>h__TransparentIdentifier0 = {0}, destAddress = {1} }}", new object[] {
                (object)activeManager,
                (object)wrapperSet
            });
        }
    }
    /// <summary>
    /// Base that never blocks routing. The prospective-route check is an explicit implementation,
    /// so it is reachable only through IInhibitsRouting, and it always answers false; the handler
    /// for an inhibited route does nothing.
    /// </summary>
    internal abstract class StubEditorConditionInfo : IInhibitsRouting
    {
        protected StubEditorConditionInfo()
        {
        }

        bool IInhibitsRouting.InhibitsProspectiveRoute(Route activeManager)
        {
            return false;
        }

        public void HandleInhibitedRoute(Route route, IRoutingContext routingContext)
        {
        }
    }
    /// <summary>
    /// Both unrouting members throw NotSupportedException when called through IInhibitsUnrouting,
    /// unless a derived type reimplements the interface.
    /// </summary>
    internal abstract class ControlListConditionInfo : IInhibitsUnrouting
    {
        protected ControlListConditionInfo()
        {
        }

        bool IInhibitsUnrouting.InhibitsUnmakingExistingRoute(Route activeManager)
        {
            throw new NotSupportedException();
        }

        void IInhibitsUnrouting.HandleInhibitedUnmakingExistingRoute(Route activeManager, IRoutingContext wrapperSet)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Asking this base for a routing behaviour through ISpecifiesRoutingBehaviour always throws
    /// NotSupportedException.
    /// </summary>
    internal abstract class IconInfoConditionInfo : ISpecifiesRoutingBehaviour
    {
        protected IconInfoConditionInfo()
        {
        }

        RoutingBehaviour ISpecifiesRoutingBehaviour.GetRoutingBehaviour(Address activeManager, Address wrapperSet)
        {
            throw new NotSupportedException();
        }
    }
    /// <summary>
    /// Undirected adjacency map between addresses that share a route. Each route is stored under
    /// both ends, and a key is dropped once its last neighbour is removed. Example: adding A to B
    /// and A to C gives A {B, C}, B {A}, C {A}; removing A to B leaves A {C}, C {A} and drops B.
    /// </summary>
    internal sealed class BitmapScopeConditionInfo
    {
        private readonly Dictionary<Address, HashSet<Address>> activeManager = new Dictionary<Address, HashSet<Address>>();

        public BitmapScopeConditionInfo()
        {
        }

        /// <summary>
        /// Returns a fresh array copy, so callers may change it freely. An address with no links
        /// gives null rather than an empty array.
        /// </summary>
        public Address[] DisconnectNetwork(Address activeManager)
        {
            var am = DictionaryHelperFunctions.TryGetValueOrDefault(this.activeManager, activeManager, null);

            if (am == null)
            {
                return null;
            }
            return am.ToArray();
        }

        public bool ReplaceControl(Address activeManager)
        {
            var am = DictionaryHelperFunctions.TryGetValueOrDefault(this.activeManager, activeManager, null);
            // True only when the address has at least one linked address.
            return am != null && am.Count != 0;
        }

        /// <summary>
        /// Number of distinct linked addresses; 0 for an unknown address.
        /// </summary>
        public uint LoadCondition(Address activeManager)
        {
            var am = DictionaryHelperFunctions.TryGetValueOrDefault(this.activeManager, activeManager, null);
            if (am == null)
            {
                return 0;
            }
            return (uint)am.Count;
        }

        /// <summary>
        /// Recorded in both directions so that a lookup from either end finds the other.
        /// </summary>
        public void FormatLine(Route activeManager)
        {
            NavigateLine(activeManager.Source.Address, activeManager.Destination.Address);
            NavigateLine(activeManager.Destination.Address, activeManager.Source.Address);
        }

        public void CheckMenu(Route activeManager)
        {
            CheckSelection(activeManager.Source.Address, activeManager.Destination.Address);
            CheckSelection(activeManager.Destination.Address, activeManager.Source.Address);
        }

        private void NavigateLine(Address activeManager, Address wrapperSet)
        {
            HashSet<Address> am;
            // The first neighbour creates the set; later ones are added to it.
            if (!this.activeManager.TryGetValue(activeManager, out am))
            {
                this.activeManager[activeManager] = new HashSet<Address>
                {
                    wrapperSet
                };
            }
            else
            {
                // HashSet ignores repeats, so two routes between the same pair of addresses count
                // as one link, and a single removal unlinks them.
                am.Add(wrapperSet);
            }
        }

        private void CheckSelection(Address activeManager, Address wrapperSet)
        {
            HashSet<Address> am;
            if (!this.activeManager.TryGetValue(activeManager, out am))
            {
                // An unknown address has nothing to remove.
                return;
            }
            am.Remove(wrapperSet);

            // Removing emptied entries means every stored set has at least one member.
            if (am.Count == 0)
            {
                this.activeManager.Remove(activeManager);
            }
        }
    }
    /// <summary>
    /// Saves the context's whole route list to a file and loads a list back into the routing
    /// server. Dispose drops the context reference, after which either call fails with a
    /// NullReferenceException.
    /// </summary>
    internal sealed class EditorEventArgsConditionInfo : IDisposable
    {
        private IRoutingContext activeManager;

        public EditorEventArgsConditionInfo(IRoutingContext activeManager)
        {
            this.activeManager = activeManager;
        }

        public bool DisconnectNetwork(string activeManager)
        {
            // File.Create overwrites an existing file. The method always returns true, and any IO
            // or serialization failure surfaces as an exception.
            using (var an = File.Create(activeManager))
            {
                new DataContractSerializer(typeof(List<Route>)).WriteObject(an, this.activeManager.Routes.All);
            }

            return true;
        }

        public bool ReplaceControl(string activeManager)
        {
            using (var wrapperSet = File.Open(activeManager, FileMode.Open, FileAccess.Read))
            {
                // The stream must hold a serialized List<Route>; a null result is reported with
                // the file path instead of being passed on.
                var am = (List<Route>)new DataContractSerializer(typeof(List<Route>)).ReadObject(wrapperSet);

                if (am == null)
                {
                    throw new Exception(String.Format("No routes found in file {0}", activeManager));
                }
                // All loaded routes go to the routing server's CloseAspect in one call.
                this.activeManager.RoutingServer.CloseAspect(am);
            }

            return true;
        }

        public void Dispose()
        {
            LoadCondition(true);
        }

        /// <summary>
        /// Only the true path does anything: it clears the context reference.
        /// </summary>
        private void LoadCondition(bool activeManager)
        {
            if (activeManager)
            {
                this.activeManager = null;
            }
        }
    }
    /// <summary>
    /// Routing client base that answers every route notification with Ok and ignores failed makes;
    /// derived types supply only ClientID.
    /// </summary>
    internal abstract class FileInvokerConditionInfo : IRoutingClient
    {
        public abstract HostID ClientID{get;}

        protected FileInvokerConditionInfo()
        {
        }

        public Result HandleRouteMade(Route route)
        {
            return Result.Ok;
        }

        public Result HandleRouteUnmade(Route route)
        {
            return Result.Ok;
        }

        public Result HandleRouteInitialised(Route route)
        {
            return Result.Ok;
        }

        public Result HandleRouteAdjusted(Route route)
        {
            return Result.Ok;
        }

        public void HandleMakeRouteFailed(Route failedRoute, Result failureResult)
        {
        }
    }
    /// <summary>
    /// Routing context base where derived types provide only Routes. Every other member throws
    /// NotSupportedException, so code given this context must use nothing but Routes.
    /// </summary>
    internal abstract class PartitionManagerConditionInfo : IRoutingContext
    {
        public abstract RouteDatabase Routes{get;}

        protected PartitionManagerConditionInfo()
        {
        }

        public SeverityTraceSource Trace
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        public RoutingServer RoutingServer
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        public NetManager NetManager
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        public RouteStreamer StreamManager
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        public ClientManager ClientManager
        {
            get
            {
                throw new NotSupportedException();
            }
        }
    }

    internal static partial class ViewInvokerConditionInfo
    {
        /// <summary>
        /// Computes the display string once, stores it in the ref variable and returns it from
        /// there on later calls. Without a NetManager it falls back to ToString; otherwise it uses
        /// decorated text with the Winners flag. Example: a null cache is filled on the first call,
        /// and a second call with the same variable returns it without formatting again, even if
        /// the NetManager has changed.
        /// </summary>
        public static string ProcessPlugin(this NetManager activeManager, INetDecoratable wrapperSet, ref string outputDisposed)
        {
            return outputDisposed ?? (outputDisposed = activeManager == null ? wrapperSet.ToString() : wrapperSet.ToDecoratedString(activeManager, DecoratedStringFlags.Winners));
        }

        public static Domain DisconnectNetwork(this NetManager activeManager, Address wrapperSet)
        {
            // Resolves the address through the manager's domain redirector.
            return activeManager.Domains.Redirector.GetRedirectedDomain(wrapperSet);
        }

        /// <summary>
        /// Lazy sequence: nothing runs until it is enumerated. IO addresses first yield what
        /// ReplaceControl produces for them. Every address then yields its redirected domain if
        /// that domain is a Component, and nothing more if it is not.
        /// </summary>
        public static IEnumerable<Component> LoadCondition(this NetManager activeManager, Address wrapperSet)
        {
            if (wrapperSet.IsIO)
            {
                foreach (var an in ReplaceControl(activeManager, wrapperSet))
                {
                    yield return an;
                }
            }

            var ao = activeManager.DisconnectNetwork(wrapperSet) as Component;
            if (ao != null)
            {
                yield return ao;
            }
        }
    }
}
