using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace PRIRORA.RoutingEngine
{
	/// <summary>
	/// Abstract base for writable engines that implement the <see cref="RoutableEngineServerLayout{TRoutable, TArgs}"/> interface. This
	/// class provides basic event attachment and detachment for a typical RoutableEngine, as well as handling
	/// and propagating events notifications.
	/// </summary>
	/// <typeparam name="TRoutable">The concrete routable type that is used by the engine.</typeparam>
	/// <typeparam name="TArgs">Type of event arguments raised by the routables of this engine.</typeparam>
	public abstract class TreeNodeConverterServerLayout<TRoutable, TArgs> : IDisposable where TRoutable : IconAttributeServerLayout<TArgs> where TArgs : EventArgs, PRIRORA.NetworkTypes.InputActionLib.ISpecifiesInputActionData
	{
		/// <summary>Lock for the port map.</summary>
		private readonly ReaderWriterLockSlim portMapLock = new ReaderWriterLockSlim();
		/// <summary>Whether managed resources have already been released.</summary>
		private bool disposed;
		/// <summary>Lookup of ports and the legs registered in them.</summary>
		private readonly NetworkLoaderServerLayout<TreeNodeDictionaryServerLayout<FormQueueServerLayout<TRoutable>>> portMap = new NetworkLoaderServerLayout<TreeNodeDictionaryServerLayout<FormQueueServerLayout<TRoutable>>>();
		/// <summary><see cref="activeManager"/>.</summary>
		private EventHandler<LineSetServerLayout<TArgs>> legChanged;

		protected TreeNodeConverterServerLayout()
		{
		}

		/// <summary>
		/// Handlers are swapped in with a compare-and-exchange loop instead of a lock, so add and
		/// remove from different threads never lose each other's change.
		/// </summary>
		public event EventHandler<LineSetServerLayout<TArgs>> activeManager
		{
			add
			{
				EventHandler<LineSetServerLayout<TArgs>> current = this.legChanged;
				EventHandler<LineSetServerLayout<TArgs>> previous;
				do
				{
					previous = current;
					EventHandler<LineSetServerLayout<TArgs>> combined = (EventHandler<LineSetServerLayout<TArgs>>) Delegate.Combine(previous, value);
					// If another thread replaced the delegate since it was read, the exchange
					// fails and the loop retries with the newer list.
					current = Interlocked.CompareExchange(ref this.legChanged, combined, previous);
				}
				while (!ReferenceEquals(current, previous));
			}
			remove
			{
				EventHandler<LineSetServerLayout<TArgs>> current = this.legChanged;
				EventHandler<LineSetServerLayout<TArgs>> previous;
				do
				{
					previous = current;
					// Removing a handler that was never added leaves the list unchanged, so the
					// exchange still succeeds and the loop ends.
					EventHandler<LineSetServerLayout<TArgs>> reduced = (EventHandler<LineSetServerLayout<TArgs>>) Delegate.Remove(previous, value);
					current = Interlocked.CompareExchange(ref this.legChanged, reduced, previous);
				}
				while (!ReferenceEquals(current, previous));
			}
		}

		/// <summary>
		/// The distinct routables of all legs registered in the port map.
		/// </summary>
		private IEnumerable<TRoutable> Routables
		{
			get
			{
				return this.portMap.QuoteReference.SelectMany(legs => legs.Select(leg => leg.RegisterStore)).Distinct();
			}
		}

		/// <summary>
		/// Helper that raises <see cref="activeManager"/>.
		/// </summary>
		/// <param name="arguments">Event arguments for invocation.</param>
		private void RaiseLegChanged(LineSetServerLayout<TArgs> arguments)
		{
			// The delegate is copied to a local first, so a handler removed on another thread
			// between the null check and the call cannot cause a null call.
			EventHandler<LineSetServerLayout<TArgs>> handler = this.legChanged;
			if (handler != null)
			{
				handler(this, arguments);
			}
		}

		private bool IsRoutableRegistered(TRoutable routable)
		{
			// This scans every leg on every port, so it costs time in proportion to the whole port
			// map.
			return this.portMap.QuoteReference.Any(legs => legs.Any(leg => leg.RegisterStore.Equals(routable)));
		}

		/// <summary>
		/// The finalizer passes false, so only a Dispose call made in code clears the port map and
		/// detaches handlers.
		/// </summary>
		~TreeNodeConverterServerLayout()
		{
			this.Dispose(false);
		}
		/// <summary>
		/// Cleans up resources.
		/// </summary>
		/// <param name="disposing">Whether to free managed resources.</param>
		private void Dispose(bool disposing)
		{
			// During finalization the routables may already have been collected, so managed
			// cleanup is skipped.
			if (!disposing || this.disposed)
			{
				return;
			}

			this.DisableWindow();
			this.legChanged = null;
			this.portMapLock.Dispose();
			this.disposed = true;
		}

		/// <summary>
		/// Registers a given Leg from a given port in a port map in the container port map lookup.
		/// </summary>
		/// <param name="sourceLeg">The Leg that will be registered in <paramref name="sourcePort"/>.</param>
		/// <param name="sourcePort">The port through which the <paramref name="sourceLeg"/> comes from.</param>
		/// <returns>True if the leg is added to the port map, false if the leg was already in the port map.</returns>
		/// <exception cref="ArgumentNullException">When <paramref name="sourceLeg"/> is null.</exception>
		public bool UncheckMethod(FormQueueServerLayout<TRoutable> sourceLeg, int sourcePort)
		{
			if (sourceLeg == null)
			{
				throw new ArgumentNullException("sourceLeg");
			}
			using (Utils.ToolboxHelperServerLayout.LoadPage(this.portMapLock))
			{
				// The check runs before the leg is added, so the handler is attached only the
				// first time a routable appears on any port.
				bool alreadyRegistered = this.IsRoutableRegistered(sourceLeg.RegisterStore);

				if (this.portMap.ExitActivator(sourcePort))
				{

					// Two legs that compare equal on the same port count as a duplicate and return
					// false, with nothing changed.
					TreeNodeDictionaryServerLayout<FormQueueServerLayout<TRoutable>> legs = this.portMap[sourcePort];
					if (legs.Contains(sourceLeg))
					{
						return false;
					}

					legs.Add(sourceLeg);
				}
				else
				{
					this.portMap[sourcePort] = new TreeNodeDictionaryServerLayout<FormQueueServerLayout<TRoutable>>() { sourceLeg };
				}

				if (!alreadyRegistered)
				{
					sourceLeg.RegisterStore.pathCacheAndsyncObjectCache += this.OnRoutableChanged;
				}

				return true;
			}
		}

		/// <summary>
		/// Removes component leg from engine sync line.
		/// </summary>
		/// <param name="sourceLeg">Component leg to remove.</param>
		/// <param name="sourcePort">Port that holds desired <paramref name="sourceLeg"/>.</param>
		/// <returns>True if element was present and was removed, false otherwise.</returns>
		/// <exception cref="ArgumentException">When the routable of <paramref name="sourceLeg"/> is null.</exception>
		public bool GenerateDockingPane(FormQueueServerLayout<TRoutable> sourceLeg, int sourcePort)
		{
			// A null leg throws a NullReferenceException here rather than an ArgumentException.
			if (Equals(sourceLeg.RegisterStore, null))
			{
				throw new ArgumentException("Routable source is null", "sourceLeg");
			}

			using (Utils.ToolboxHelperServerLayout.LoadPage(this.portMapLock))
			{
				TreeNodeDictionaryServerLayout<FormQueueServerLayout<TRoutable>> legs;
				if (!this.portMap.ExitActivator(sourcePort)
					|| !(legs = this.portMap[sourcePort]).Contains(sourceLeg))
				{
					return false;
				}

				legs.Remove(sourceLeg);

				// An empty port is dropped from the map, so later adds go through the new-set
				// branch.
				if (legs.Count == 0)
				{
					this.portMap.GenerateDockingPane(sourcePort);
				}

				// The handler is detached only when no other leg on any port still uses this
				// routable.
				if (!this.IsRoutableRegistered(sourceLeg.RegisterStore))
				{
					sourceLeg.RegisterStore.pathCacheAndsyncObjectCache -= this.OnRoutableChanged;
				}

				return true;
			}
		}
		/// <summary>
		/// Clears all the collections in the machine and detaches any event handlers.
		/// </summary>
		public void DisableWindow()
		{
			using (Utils.ToolboxHelperServerLayout.LoadPage(this.portMapLock))
			{
				// An empty map has no handlers to detach, so the method returns early.
				if (this.portMap.DisconnectAspect == 0)
				{
					return;
				}

				// Handlers are detached before the map is cleared, because Routables reads the
				// map.
				foreach (var routable in this.Routables)
				{
					routable.pathCacheAndsyncObjectCache -= this.OnRoutableChanged;
				}

				this.portMap.SortReference();
			}
		}

		/// <summary>
		/// Event handler method for component. Triggered when component leg value has changed.
		/// </summary>
		/// <param name="routable">The component whom engine is being notified for.</param>
		/// <param name="args">Event args.</param>
		private void OnRoutableChanged(object routable, TArgs args)
		{
			LineSetServerLayout<TArgs>[] changedLegs;
			// Events are gathered under the lock and raised after it is released, so handlers can
			// register or remove legs without deadlocking on this lock.
			using (Utils.ToolboxHelperServerLayout.EnablePane(this.portMapLock))
			{
				// A leg matches when its routable is the sender and the changed numbers hold its
				// index plus one, meaning the numbers count from one. For example, leg index 0
				// matches a notice that lists 1.
				changedLegs = this.portMap
							.Select(
								port => new ActivityStackServerLayout<int, IEnumerable<FormQueueServerLayout<TRoutable>>>(
									port.Key,
									port.Value.Where(leg => leg.RegisterStore.Equals(routable) && args.Data.Numbers.Contains(leg.ReduceEmulator + 1))))
							.Where(port => port.sourceLegs.Any())
							.SelectMany(
								port => port.sourceLegs.Select(
									leg => new LineSetServerLayout<TArgs>(leg.ReduceEmulator, port.destLeg, args)))
							.ToArray();
			}

			foreach (LineSetServerLayout<TArgs> changedLeg in changedLegs)
			{
				RaiseLegChanged(changedLeg);
			}
		}
		/// <summary>
		/// Dispose implementation that cleans all disposable resources.
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
