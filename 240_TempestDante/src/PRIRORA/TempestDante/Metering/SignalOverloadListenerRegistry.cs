/*
 * Singleton map from meter slot number to the overload handlers that watch that slot. Register and
 * deregister run under a write lock and replace a slot's array instead of editing it, so an array
 * returned by GetHandlers is not changed by this class afterwards. Lookups take only a read lock,
 * so many of them can run at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace PRIRORA.TempestDante.Metering
{
	public sealed class SignalOverloadListenerRegistry
	{
		private readonly ReaderWriterLockSlim handlersLock = new ReaderWriterLockSlim();

		private readonly Dictionary<int, IHandlesSignalOverload[]> handlersBySlot = new Dictionary<int, IHandlesSignalOverload[]>();

		private static readonly Lazy<SignalOverloadListenerRegistry> instance = new Lazy<SignalOverloadListenerRegistry>(() => new SignalOverloadListenerRegistry());

		public static SignalOverloadListenerRegistry Instance
		{
			get
			{
				return SignalOverloadListenerRegistry.instance.Value;
			}
		}

		private SignalOverloadListenerRegistry()
		{
		}

		/// <summary>
		/// Throws ArgumentException for a negative slot number. Nothing checks for duplicates, so a
		/// handler registered twice is listed twice.
		/// </summary>
		public void RegisterHandler(IHandlesSignalOverload handler)
		{
			int meterSlotNumber = handler.MeterSlotNumber;
			if (meterSlotNumber < 0)
			{
				throw new ArgumentException();
			}
			handlersLock.EnterWriteLock();
			try
			{
				if (handlersBySlot.TryGetValue(meterSlotNumber, out IHandlesSignalOverload[] existingHandlers))
				{
					// Builds a new array instead of appending, so readers that hold the old array
					// are unaffected.
					handlersBySlot[meterSlotNumber] = existingHandlers.Concat<IHandlesSignalOverload>(new IHandlesSignalOverload[] { handler }).ToArray<IHandlesSignalOverload>();
				}
				else
				{
					handlersBySlot[meterSlotNumber] = new IHandlesSignalOverload[] { handler };
				}
			}
			finally
			{
				handlersLock.ExitWriteLock();
			}
		}

		/// <summary>
		/// A slot with no entry is ignored.
		/// </summary>
		public void DeregisterHandler(IHandlesSignalOverload handler)
		{
			int meterSlotNumber = handler.MeterSlotNumber;
			if (meterSlotNumber < 0)
			{
				throw new ArgumentException();
			}
			handlersLock.EnterWriteLock();
			try
			{
				if (handlersBySlot.TryGetValue(meterSlotNumber, out IHandlesSignalOverload[] existingHandlers))
				{
					// With one entry that is this handler the slot is removed.
					if (existingHandlers.Length == 1 && EqualityComparer<IHandlesSignalOverload>.Default.Equals(existingHandlers[0], handler))
					{
						handlersBySlot.Remove(meterSlotNumber);
					}
					else
					{
						// List.Remove drops only the first match, so a handler registered twice
						// must be deregistered twice. If the handler is not in the slot, the array
						// is rebuilt unchanged.
						List<IHandlesSignalOverload> list = existingHandlers.ToList<IHandlesSignalOverload>();
						list.Remove(handler);
						handlersBySlot[meterSlotNumber] = list.ToArray();
					}
				}
			}
			finally
			{
				handlersLock.ExitWriteLock();
			}
		}

		/// <summary>
		/// Returns null, not an empty array, for a slot with no handlers. Negative numbers are not
		/// rejected here; they simply find nothing.
		/// </summary>
		public IHandlesSignalOverload[] GetHandlers(int slotNumber)
		{
			IHandlesSignalOverload[] handlesSignalOverloadArray;
			handlersLock.EnterReadLock();
			try
			{
				handlesSignalOverloadArray = (handlersBySlot.TryGetValue(slotNumber, out IHandlesSignalOverload[] handlers) ? handlers : null);
			}
			finally
			{
				handlersLock.ExitReadLock();
			}
			return handlesSignalOverloadArray;
		}
	}
}
