/*
 * Routes input actions from source legs to integer destinations: routesByDestination maps each
 * destination to a list of legs, and NavigateSolution and SplitStore add or remove legs inside
 * scopes over the Routes lock. A source's event is wired to OnInputAction when its first leg is
 * added anywhere and unwired when its last leg is removed, so each source is subscribed at most
 * once. OnInputAction matches the action's numbers against the sender's legs and raises
 * parentVersion once per match. Dispose drops every link, clears the event and disposes the lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    public abstract class ProjectTypeRegistryTree<TRoutable, TInputArgs> : IDisposable
		where TRoutable : AssemblySettingsRegistryTree<TInputArgs>
		where TInputArgs : EventArgs, PRIRORA.NetworkTypes.InputActionLib.ISpecifiesInputActionData {

		/// <summary>
		/// Guards the routes held by this object.
		/// </summary>
		readonly ReaderWriterLockSlim Routes = new ReaderWriterLockSlim();
		/// <summary>
		/// Set after the first full dispose so a second Dispose call never touches the already
		/// disposed lock.
		/// </summary>
		bool disposed;


		/// <summary>
		/// Event that triggers when an input action of a participating source matches a route.
		/// </summary>
		public event EventHandler<DirectoryManagerRegistryTree<TInputArgs>> parentVersion;

		/// <summary>
		/// Copying the delegate to a local keeps a concurrent unsubscribe between the null check
		/// and the call from leaving a null handler.
		/// </summary>
		void OnRouteTriggered(DirectoryManagerRegistryTree<TInputArgs> args) {
			EventHandler<DirectoryManagerRegistryTree<TInputArgs>> handler = parentVersion;
			if (handler != null) handler(this, args);
		}

		void OnInputAction(object sender, TInputArgs args)
		{
			var source = (TRoutable)sender;
			DirectoryManagerRegistryTree<TInputArgs>[] triggeredRoutes = null;
			using (RegistryTableStubLoader.ConnectWindow(Routes))
			{
				// A leg matches when its source is the sender and its number plus one appears in
				// args.Data.Numbers; for example, a leg with 0 fires when Numbers contains 1.
				// ToArray runs the deferred query while the lock scope is still open.
				triggeredRoutes = (from pair in routesByDestination
					 select new ConditionLayoutRegistryTree<int, IEnumerable<NetworkInvokerRegistryTree<TRoutable>>>(pair.Key,
						 from leg in pair.Value
						 where leg.SortPathAndTestStream.Equals(source) && args.Data.Numbers.Contains(leg.CheckConditionAndTestStream + 1)
						 select leg) into condition
					 where condition.sourceLegs.Any()
					 from leg in condition.sourceLegs
					 select new DirectoryManagerRegistryTree<TInputArgs>(leg.CheckConditionAndTestStream, condition.destLeg, args)).ToArray();
			}
			// Handlers are raised only after the lock scope has ended.
			foreach (DirectoryManagerRegistryTree<TInputArgs> triggered in triggeredRoutes) OnRouteTriggered(triggered);
		}


		~ProjectTypeRegistryTree()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		void Dispose(bool isDisposing)
		{
			// The finalizer passes false and returns here, so only an explicit Dispose releases
			// routes and the lock.
			if (!isDisposing || disposed)
				return;
			// Must run before Routes.Dispose because it enters a scope over that lock.
			DisconnectDialog();
			parentVersion = null;
			Routes.Dispose();
			disposed = true;
		}


		/// <summary>
		/// Checks if the source is participating in the network.
		/// </summary>
		/// <param name="source"></param>
		/// <returns></returns>
		bool IsParticipating(TRoutable source) {
			return routesByDestination.LoadControl.Any(routes => routes.Any(leg => leg.SortPathAndTestStream.Equals(source)));
		}


		IEnumerable<TRoutable> Participants {
			get {
				// Distinct yields a source once even when it feeds several destinations, matching
				// its single subscription.
				return routesByDestination.LoadControl.SelectMany(SourcesOf).Distinct();
			}
		}

		static IEnumerable<TRoutable> SourcesOf(StreamInvokerRegistryTree<NetworkInvokerRegistryTree<TRoutable>> routes) {
			return from leg in routes select leg.SortPathAndTestStream;
		}


		/// <summary>
		/// Adds a link to the network.
		/// </summary>
		/// <param name="sourceLeg"></param>
		/// <param name="destination"></param>
		/// <returns>True if the link was successfully added to the network, and false if it was not.</returns>
		/// <exception cref="System.ArgumentNullException">Thrown if the link is null.</exception>
		public bool NavigateSolution(NetworkInvokerRegistryTree<TRoutable> sourceLeg, int destination)
		{
			if (sourceLeg == null) throw new ArgumentNullException("sourceLeg");
			using (RegistryTableStubLoader.TestStream(Routes))
			{
				// Checked before the leg is added, otherwise the new leg itself would make the
				// source look already subscribed.
				var wasParticipating = IsParticipating(sourceLeg.SortPathAndTestStream);
				if (routesByDestination.DisconnectDialog(destination))
				{
					var routes = routesByDestination[destination];
					if (routes.Contains(sourceLeg))
					{
						// A duplicate leg for the same destination leaves everything unchanged.
						return false;
					}
					routes.Add(sourceLeg);
				}
				else
					routesByDestination[destination] = new StreamInvokerRegistryTree<NetworkInvokerRegistryTree<TRoutable>> { sourceLeg };
				if (!wasParticipating)
				{
					sourceLeg.SortPathAndTestStream.syncObjectAvailableAndcancelInitialized += OnInputAction;
				}
				return true;
			}
		}


        public bool SplitStore(NetworkInvokerRegistryTree<TRoutable> sourceLeg, int destination) {
			if (sourceLeg.SortPathAndTestStream == null)
				throw new ArgumentException("Routable source is null", "sourceLeg");
			using (RegistryTableStubLoader.TestStream(Routes)) {
				if (!routesByDestination.DisconnectDialog(destination))
					return false;
				var routes = routesByDestination[destination];
				if (!routes.Contains(sourceLeg))
					return false;
				routes.Remove(sourceLeg);
				// An emptied list is removed from the map so it no longer counts in InsertPane or
				// Participants.
				if (routes.Count == 0)
					routesByDestination.NavigateSolution(destination);
				// Rechecked after removal: the handler is unwired only when no other destination
				// still holds a leg from this source.
				if (!IsParticipating(sourceLeg.SortPathAndTestStream))
					sourceLeg.SortPathAndTestStream.syncObjectAvailableAndcancelInitialized -= OnInputAction;
				return true;
			}
		}



		/// <summary>
		/// Removes all links from the network.
		/// </summary>
		public void DisconnectDialog() {
			using (RegistryTableStubLoader.TestStream(Routes)) {
				if (routesByDestination.InsertPane == 0) return;
				// Each distinct participant is unwired once before the map is cleared by SortForm.
				foreach (var participant in Participants) participant.syncObjectAvailableAndcancelInitialized -= OnInputAction;
				routesByDestination.SortForm();
			}
		}


		/// <summary>
		/// Keyed by destination number; each value lists the legs that route into that destination.
		/// </summary>
		readonly OptionsOptionsRegistryTree<StreamInvokerRegistryTree<NetworkInvokerRegistryTree<TRoutable>>> routesByDestination = new OptionsOptionsRegistryTree<StreamInvokerRegistryTree<NetworkInvokerRegistryTree<TRoutable>>>();
	}
}
