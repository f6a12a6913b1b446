using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace UIFramework
{
	/// <summary>
	/// A type safe StateApplier class optimized around WPF's Dispatcher.
	/// This class is the heart of the view models state management mechanism, which is the focus of the 
	/// <see cref="StateApplierViewModel"/> class. I wouldn't recommend using StateApplier for other purposes. 
	/// </summary>
	internal class StateApplier : IDisposable
	{
		private Dispatcher dispatcher;
		private bool disposed;
		private readonly Dictionary<Type, StateEntry> pendingStates;
		private Action<object, object> dispatcherCallback;
		private ApplyStateHandler applyState;

		#region Constructors

		/// <summary>
		/// Application.Current must be non-null here; SetDispatcher can replace the captured
		/// dispatcher afterwards.
		/// </summary>
		public StateApplier(ApplyStateHandler applyState, int capacity = 2)
		{
			this.applyState = applyState;
			pendingStates = new Dictionary<Type, StateEntry>(capacity);
			dispatcherCallback = DispatcherCallback;
			dispatcher = Application.Current.Dispatcher;
		}

		#endregion

		#region Members

		private static readonly SeverityTraceSource trace = new SeverityTraceSource("StateApplier", SourceLevels.Information, !PRIRORA.UtilsLib.ProcessUtil.IsInDesignMode);

		#endregion

		#region Properties

		/// <summary>
		/// Gets the dispatcher.
		/// </summary>
		/// <value>The dispatcher.</value>
		public Dispatcher Dispatcher => dispatcher;

		/// <summary>
		/// Sets the dispatcher.
		/// </summary>
		/// <param name="dispatcher">The dispatcher.</param>
		public void SetDispatcher(Dispatcher dispatcher)
		{
			this.dispatcher = dispatcher;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Invokes the specified state and notifies the dispatcher. 
		/// State is only invoked if the given state id is differs from the previous state id.
		/// </summary>
		/// <typeparam name="TState">The type of state.</typeparam>
		/// <param name="state">The state requested for invokation.</param> 
		/// <param name="id">The state identificator. ApplyStateOnDispatcherThread is invoked only once for each id.</param>
		/// <param name="applyAtLowPriority">Priority for apply current state when was called from another thread</param>
		/// <param name="forceOntoDispatcherWorkQueue">When applying on a background thread, the state will execute on the dispatcher 
		/// even when immediate invokation is possible</param>
		public bool Invoke<TState>(TState state, int id, bool applyAtLowPriority, bool forceOntoDispatcherWorkQueue = false)
			where TState : class
		{
			Type stateType = typeof(TState);
			lock (pendingStates)
			{
				if (applyState == null)
					return false;

				// Applying inline happens inside the lock, so an applyState that blocks on another
				// thread taking this lock can deadlock.
				if (!forceOntoDispatcherWorkQueue && Dispatcher.CheckAccess())
				{
					pendingStates.Remove(stateType);
					applyState(stateType, id, state);
					return true;
				}

				// A pending state of the same type and id already has a callback queued; the entry
				// is still replaced so that callback applies the newest object. A new id queues
				// another callback, and the older one then finds a mismatched id and does nothing.
				bool schedule = !pendingStates.ContainsKey(stateType) || pendingStates[stateType].Id != id;
				pendingStates[stateType] = new StateEntry(id, state);
				if (schedule)
				{
					// ApplicationIdle defers the apply until the dispatcher has no higher-priority
					// work.
					dispatcher.BeginInvoke(dispatcherCallback, applyAtLowPriority ? DispatcherPriority.ApplicationIdle : DispatcherPriority.Normal, stateType, id);
				}
			}

			return true;
		}

		private void DispatcherCallback(object typeArg, object idArg)
		{
			try
			{
				var stateType = typeArg as Type;
				int? id = idArg as int?;

				lock (pendingStates)
				{
					if (pendingStates.TryGetValue(stateType, out StateEntry entry))
					{
						// Only the callback whose id matches the latest entry applies it, so each
						// id is applied at most once from the queue.
						if (id.HasValue && entry != null && id.Value == entry.Id)
						{
							pendingStates.Remove(stateType);

							// applyState runs while the lock is held, so Invoke calls from other
							// threads wait until it returns.
							applyState(stateType, entry.Id, entry.State);
						}
					}
				}
			}
			catch (Exception ex)
			{
				trace.TraceEvent(TraceEventType.Error, 0, $"DispatcherCallback: Encountered exception {ex}");
				// The exception is rethrown only when unhandled exceptions end the process;
				// otherwise it is only traced.
				if (ProcessUtil.UnhandledExceptionsTerminateProcess)
					throw;
			}
		}

		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(disposing: true);

			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (!disposed)
				{
					lock (pendingStates)
					{
						// Cleared under the lock so a callback running at the same time either
						// finishes first or finds no entry.
						dispatcherCallback = null;
						applyState = null;
						pendingStates.Clear();
					}
					disposed = true;
				}
			}
		}

		#endregion

		/// <summary>
		/// Immutable pair, so replacing an entry in the map never changes an entry a callback
		/// already read.
		/// </summary>
		private class StateEntry
		{
			private readonly int id;
			private readonly object state;

			public StateEntry(int id, object state)
			{
				this.id = id;
				this.state = state;
			}

			public int Id => id;

			public object State => state;
		}

		public delegate void ApplyStateHandler(Type stateType, int id, object state);
	}
}
