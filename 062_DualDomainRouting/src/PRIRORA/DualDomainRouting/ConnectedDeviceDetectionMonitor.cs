/*
 * Base class for monitors that raise ConnectedDeviceChanged. Derived classes report changes
 * through OnConnectedDeviceChanged, which ignores null arguments and invokes whatever subscribers
 * are present at that moment.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.DualDomainRouting
{
	public abstract class ConnectedDeviceDetectionMonitor
	{
		private EventHandler<ConnectedDeviceEventArgs> connectedDeviceChangedHandler;

		/// <summary>
		/// Subscribing and unsubscribing take no lock; each retries the compare-exchange until no
		/// other thread has changed the handler field in between.
		/// </summary>
		public event EventHandler<ConnectedDeviceEventArgs> ConnectedDeviceChanged
		{
            add
			{
				EventHandler<ConnectedDeviceEventArgs> eventHandler = connectedDeviceChangedHandler;
				EventHandler<ConnectedDeviceEventArgs> eventHandler2;
				do
				{
					eventHandler2 = eventHandler;
					EventHandler<ConnectedDeviceEventArgs> eventHandler3 = (EventHandler<ConnectedDeviceEventArgs>)Delegate.Combine(eventHandler2, value);
					eventHandler = Interlocked.CompareExchange(ref connectedDeviceChangedHandler, eventHandler3, eventHandler2);
				}
				while (!ReferenceEquals(eventHandler, eventHandler2));
			}
			remove
			{
				EventHandler<ConnectedDeviceEventArgs> eventHandler = connectedDeviceChangedHandler;
				EventHandler<ConnectedDeviceEventArgs> eventHandler2;
				do
				{
					eventHandler2 = eventHandler;
					EventHandler<ConnectedDeviceEventArgs> eventHandler3 = (EventHandler<ConnectedDeviceEventArgs>)Delegate.Remove(eventHandler2, value);
					eventHandler = Interlocked.CompareExchange(ref connectedDeviceChangedHandler, eventHandler3, eventHandler2);
				}
				while (!ReferenceEquals(eventHandler, eventHandler2));
			}
		}

		protected void OnConnectedDeviceChanged(ConnectedDeviceEventArgs connectedDeviceEventArgs)
		{
			// A null argument is dropped instead of being passed to subscribers.
			if (connectedDeviceEventArgs == null)
			{
				return;
			}
			// Copied to a local so that an unsubscribe on another thread between the check and the
			// call cannot leave a null delegate to invoke.
			EventHandler<ConnectedDeviceEventArgs> connectedDeviceChanged = this.connectedDeviceChangedHandler;
			if (connectedDeviceChanged != null)
			{
				connectedDeviceChanged(this, connectedDeviceEventArgs);
			}
		}
	}
}
