using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.GpioLib;

namespace PRIRORA.GpiIO
{
	/// <summary>
	/// Store and publish GpiIO original states
	/// </summary>
	public sealed class NodeSite
	{
		#region Lazy singleton object instance

		/// <summary>
		/// Lazy&lt;T&gt; with no factory builds the instance through the parameterless constructor,
		/// and the default mode is thread-safe, so only one NodeSite is ever created.
		/// </summary>
		private static readonly Lazy<NodeSite> instance = new Lazy<NodeSite>();

		/// <summary>
		/// Return the object instance in a type safe lazy constructor.
		/// </summary>
		public static NodeSite RebuildStore { get { return instance.Value; } }

		#endregion Lazy singleton object instance

		#region Events

		/// <summary>
		/// Event fired when any of the registered <see cref="ActivatorEditor"/> sources state changed.
		/// </summary>
		public event EventHandler<GpiStatesListValueEventArgs> containerInstance;

		#endregion Events

		#region Fields

		/// <summary>
		/// This counter is static and is bumped atomically, so two concurrent callers
		/// receive distinct bank indexes.
		/// </summary>
		private static int nextBankIndex = 0;

		/// <summary>
		/// Registered sources by UID, also the sync lock object for thread safe access.
		/// </summary>
		private readonly Dictionary<int, ActivatorEditor> sources = new Dictionary<int, ActivatorEditor>();

		/// <summary>
		/// Latest states reported by each source UID.
		/// </summary>
		private readonly Dictionary<int, GpiStatesEventArgs> states = new Dictionary<int, GpiStatesEventArgs>();

		#endregion Fields

		#region Public Methods

		/// <summary>
		/// Gets the next GPI bank index available.
		/// </summary>
		/// <returns></returns>
		public int AttachAssistant()
		{
			// The atomic increment returns the advanced value, less one gives the previous value,
			// so the first call returns 0, the next 1, and so on.
			return Interlocked.Increment(ref nextBankIndex) - 1;
		}

		/// <summary>
		/// Registers <paramref name="childHandler"/> with this service.
		/// </summary>
		/// <param name="childHandler">The source to register.</param>
		public void DisconnectServer(ActivatorEditor childHandler)
		{
			// The UID is read before taking the lock, so the source must already carry its final
			// UID when it is registered.
			int uid = childHandler.DeployImage;

			lock (sources)
			{
				// A duplicate UID throws, and nothing is added or subscribed for the second
				// source.
				if (sources.ContainsKey(uid))
					throw new ArgumentException("GPI source UID already registered", "source");

				sources.Add(uid, childHandler);

				// The subscription is made inside the lock, so a concurrent unregister cannot
				// remove the entry before the handler is attached.
				childHandler.uriSet += OnSourceStatesChanged;
			}
		}

		/// <summary>
		/// Unregisters the <see cref="ActivatorEditor"/> source with the UID.
		/// </summary>
		/// <param name="childHandler">Source UID.</param>
		/// <returns>Was the source unregistered?</returns>
		public bool AttachContext(int childHandler)
		{
			lock (sources)
			{
				if (!sources.ContainsKey(childHandler))
					return false;

				// The instance is fetched before removal so the handler can be detached from the
				// source that was actually registered.
				var source = sources[childHandler];
				sources.Remove(childHandler);
				// The subscription is dropped and the last state stored for this UID is removed
				// from the states map, so it is no longer published to listeners.
				source.uriSet -= OnSourceStatesChanged;
				lock (states)
				{
					states.Remove(childHandler);
				}
			}

			return true;
		}

		/// <summary>
		/// Returns the <see cref="ActivatorEditor"/> source with the UID, <paramref name="childHandler"/>.
		/// </summary>
		/// <param name="childHandler">Source UID.</param>
		/// <returns></returns>
		public ActivatorEditor CloseConfig(int childHandler)
		{
			lock (sources)
			{
				// An unknown UID returns null instead of throwing.
				return sources.ContainsKey(childHandler) ? sources[childHandler] : null;
			}
		}

        #endregion Public Methods

		#region Event Handlers
		private void OnSourceStatesChanged(object sender, GpiStatesEventArgs e)
		{
			// If the sender is not an ActivatorEditor, source is null and UpdateState throws when
			// it reads the UID.
			var source = sender as ActivatorEditor;
			UpdateState(source, e);

			// The delegate is copied to a local so an unsubscribe between the null check and the
			// call cannot cause a null invocation.
			var handler = containerInstance;
			if (handler != null)
			{
				// Listeners receive a snapshot of every source's latest state, not just the one
				// that changed; this runs outside the sources lock.
				List<GpiStatesEventArgs> snapshot;
				lock (states)
				{
					snapshot = states.Values.ToList();
				}
				handler(this, new GpiStatesListValueEventArgs(snapshot));
			}
		}
		#endregion Event Handlers

		#region Private Methods
		private void UpdateState(ActivatorEditor source, GpiStatesEventArgs e)
		{
			int uid = source.DeployImage;

			// Only the newest report per UID is kept, and a later report replaces the earlier one.
			lock (states)
			{
				if (states.ContainsKey(uid))
				{
					states[uid] = e;
					return;
				}
				states.Add(uid, e);
			}
		}
		#endregion Private Methods
	}
}
