using System;
using System.Windows.Threading;
using PRIRORA.Severity;
using PRIRORA.UtilsLib.Platform;

namespace PRIRORA.UIFramework
{
	/// <summary>
	/// StateApplierViewModel integrates patterns for implementing a thread-safe StateApplier in a
	/// UI component's ViewModel. This class is meant to be used as a base 
	/// class for other Controller types.
	/// </summary>
	public class StateApplierViewModel : ViewModel
	{
		#region Members

		private readonly global::UIFramework.StateApplier stateApplier;

		#endregion

		#region Constructors

		protected StateApplierViewModel()
		{
			// The applier captures the application's dispatcher at construction, so derived view
			// models must be created after Application.Current exists; capacity 2 only presizes
			// the pending-state map.
			stateApplier = new global::UIFramework.StateApplier(ApplyStateOnDispatcherThread, capacity: 2);
		}

		#endregion

		#region Properties

		protected override System.Windows.Threading.Dispatcher Dispatcher => stateApplier.Dispatcher;

		#endregion

		#region Methods

		/// <summary>
		/// Calls from the UI thread apply at once; calls from other threads keep only the latest
		/// state per TState type and skip scheduling when the id is unchanged.
		/// </summary>
		protected bool InvalidateState<TState>(TState invalidatingState, int id, bool applyAtLowPriority = false, bool forceOntoDispatcherWorkQueue = false) where TState : class
		{
			return stateApplier.Invoke<TState>(invalidatingState, id, applyAtLowPriority, forceOntoDispatcherWorkQueue);
		}

		/// <summary>
		/// Override this method in derived classes to apply the state changes to the UI. 
		/// </summary>
		/// <typeparam name="TState">The type of state.</typeparam>
		/// <param name="stateType">Type of the state.</param>
		/// <param name="id">An ID you can use for comparing state objects. If ID has not changed than the state also has not changed.</param>
		/// <param name="state">The state.</param>
		protected virtual void ApplyStateOnDispatcherThread(Type stateType, int id, object state)
		{
		}

		#endregion

		#region IDisposable Members

		private bool disposed;
		protected override void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					// Disposing the applier drops pending states, so queued callbacks that run
					// later find nothing to apply.
					stateApplier.Dispose();
				}

				base.Dispose(disposing);

				disposed = true;
			}
		}

		#endregion
	}
}
