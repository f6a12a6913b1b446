/*
 * Delivers state objects to a callback on a dispatcher thread, keeping only the newest pending
 * state per state type. ApplyState calls the callback at once when already on the dispatcher
 * thread, unless asked to force async. Otherwise it stores the state in statesMap and queues
 * DispatcherCallback with the type and id. DispatcherCallback delivers the stored state only if
 * its id still matches. Both methods and Dispose share the statesMap lock.
 */
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;

namespace UIFramework
{
	internal class AspectServiceLineContext : IDisposable
	{
		#region Inner Types

		public delegate void NetworkCollectionLineContext(Type stateType, int id, Object state);

		/// <summary>
		/// Immutable pair of the id and state last stored for one state type.
		/// </summary>
		private class CommandCollectionLineContext
		{
			private readonly Int32 id;
			private readonly object state;

			public CommandCollectionLineContext(Int32 id, Object state)
			{
				this.id = id;
				this.state = state;
			}

			public Int32 Id
			{
				get
				{
					return id;
				}
			}

			public Object State
			{
				get
				{
					return state;
				}
			}
		}
		#endregion Inner Types

		private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("StateApplier", SourceLevels.Information, !PRIRORA.UtilsLib.Platform.ProcessUtil.IsInDesignMode);

		private Dispatcher dispatcher;
		/// <summary>
		/// Maps each state type to its single pending entry. It also serves as the lock object for
		/// all access.
		/// </summary>
		private readonly Dictionary<Type, CommandCollectionLineContext> statesMap;
		private bool isDisposed;
		private Action<object, object> dispatcherCallback;
		private NetworkCollectionLineContext callback;

		public AspectServiceLineContext(NetworkCollectionLineContext callback, Int32 initialCapacity = 2)
		{
			this.callback = callback;
			statesMap = new Dictionary<Type, CommandCollectionLineContext>(initialCapacity);
			dispatcherCallback = DispatcherCallback;

			// Application.Current must exist when this constructor runs; SetDispatcher can replace
			// the dispatcher later.
			dispatcher = Application.Current.Dispatcher;
		}

		public Dispatcher Dispatcher
		{
			get
			{
				return dispatcher;
			}
		}

		public void SetDispatcher(Dispatcher dispatcher)
		{
			this.dispatcher = dispatcher;
		}

		/// <summary>
		/// Устанавливает состояние для сущности <typeparamref name="T"/>.
		/// </summary>
		/// <typeparam name="T">Тип сущности состояния.</typeparam>
		/// <param name="state">Новое состояние.</param>
		/// <param name="id">Идентификатор состояния.</param>
		/// <param name="highPriority">Состояние обработано с большим приоритетом, нежели обычное.</param>
		/// <param name="forceAsync">Принудительная обработка состояния в асинхронном режиме.</param>
		public bool ApplyState<T>(T state, Int32 id, bool highPriority, bool forceAsync = false) where T : class
		{
			Type stateType = typeof(T);
			lock (statesMap)
			{
				// After Dispose the callback is null, so every later call returns false.
				if (this.callback == null)
					return false;

				if (!forceAsync && dispatcher.CheckAccess())
				{
					// Dropping the pending entry makes any queued DispatcherCallback for this type
					// find nothing, so an older state is not delivered after this newer one.
					statesMap.Remove(stateType);
					this.callback(stateType, id, state);
					return true;
				}
				else
				{
					// A new dispatch is queued only when the id changes. If id 5 is pending and id
					// 5 arrives again, only the stored state is replaced. If id 6 arrives, a new
					// call is queued, and the earlier call finds id 6 and skips.
					var updateDispatch = !statesMap.ContainsKey(stateType) || !(statesMap[stateType].Id == id);
					statesMap[stateType] = new CommandCollectionLineContext(id, state);

					if (updateDispatch)
					{
						// Only the type and id are passed, so the callback reads whatever state is
						// stored when it runs.
						this.dispatcher.BeginInvoke(dispatcherCallback, highPriority ? DispatcherPriority.ApplicationIdle /* 2-й приоритет */: DispatcherPriority.Normal /* 9-й приоритет */, new object[] { stateType, id});
					}
				}
			}

			return true;
		}

		private void DispatcherCallback(object stateType, object obtainedId)
		{
			try
			{
				Type tType = stateType as Type;
				// The id arrives boxed; anything other than an Int32 yields null and is skipped.
				Int32? id = obtainedId as Int32?;

				lock (statesMap)
				{
					CommandCollectionLineContext ctx = null;
					if (statesMap.TryGetValue(tType, out ctx))
					{
						if (id.HasValue && ctx != null)
						{
							if (id.Value == ctx.Id)
							{
								statesMap.Remove(tType);
								// НЕ обрабатываем данное состояние, если в position лежит новое состояние (т.е. пропускаем обработку).
								// Если кол-во эл-тов в очереди больше 2, то в position всегда лежит последнее состояние в цепочке состояний
								// которое будет обработано, отсальные же - пропускаем (overturns).
								callback(tType, ctx.Id, ctx.State);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{

				traceSource.TraceEvent(TraceEventType.Error, 0, String.Format("DispatcherCallback: Encountered exception {0}", ex));
				// Otherwise the exception is swallowed after tracing.
				if (ProcessUtil.UnhandledExceptionsTerminateProcess)
				{
					throw;
				}
			}
		}


		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			// The isDisposed check makes repeat calls do nothing. Clearing the map makes already
			// queued dispatcher calls find no entry.
			if (disposing && !isDisposed)
			{
				lock (statesMap)
				{
					dispatcherCallback = null;
					callback = null;
					statesMap.Clear();
				}
				isDisposed = true;
			}
		}

		#endregion IDisposable Members
	}
}
