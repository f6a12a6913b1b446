using System;
using System.Collections.Generic;
using System.Linq;

namespace SyncCard
{
	/// <summary>
	/// Represents a singleton registry of network observers.
	/// </summary>
	public sealed class DirectoryInvokerPaneSite
	{
		#region Fields

		/// <summary>
		/// Lazy&lt;T&gt; defaults to thread-safe creation, so one registry exists per process.
		/// </summary>
		private static readonly Lazy<DirectoryInvokerPaneSite> instance = new Lazy<DirectoryInvokerPaneSite>(CreateInstance);

		private readonly object syncRoot = new object();

		private readonly Dictionary<string, NetworkServicePaneSite> observers = new Dictionary<string, NetworkServicePaneSite>();

		#endregion

		#region Constructor and Destructor

		/// <summary>
		/// Initializes a new instance of the <see cref="DirectoryInvokerPaneSite"/> class.
		/// </summary>
		private DirectoryInvokerPaneSite()
		{
		}

		#endregion

		#region Properties

		public static DirectoryInvokerPaneSite AttachAssistant
		{
			get { return instance.Value; }
		}

		/// <summary>
		/// Gets all observers from the list.
		/// </summary>
		public NetworkServicePaneSite[] DisconnectServer
		{
			get
			{
				// Returns a copy, so callers can enumerate while other threads register or remove
				// observers.
				lock (syncRoot)
				{
					return observers.Values.ToArray();
				}
			}
		}

		/// <summary>
		/// Gets the observers from the list that are still valid.
		/// </summary>
		internal NetworkServicePaneSite[] AttachContext
		{
			get
			{
				lock (syncRoot)
				{
					// Filters by QuoteAction under the lock; invalid observers are left in the
					// dictionary.
					return observers.Values.Where(IsValid).ToArray();
				}
			}
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Registers an observer to the list.
		/// </summary>
		/// <param name="observer">The observer.</param>
		/// <returns>A value indicating success operation.</returns>
		internal bool CloseConfig(NetworkServicePaneSite observer)
		{
			// DisconnectVector is the key; a null key makes the dictionary throw
			// ArgumentNullException.
			var key = observer.DisconnectVector;

			lock (syncRoot)
			{
				// If the observer already exists
				if (observers.ContainsKey(key))
				{
					// Fail.
					return false;
				}

				observers.Add(observer.DisconnectVector, observer);
			}

			// Raised outside the lock so handlers can call back into the registry without
			// deadlocking.
			OnUserDataAvailable(new DriveAttributePaneSite(observer));
			return true;
		}

		/// <summary>
		/// Unregisters an observer from the list.
		/// </summary>
		/// <param name="id">The observer.</param>
		/// <returns>A value indicating success operation.</returns>
		internal bool DisableNode(string id)
		{
			lock (syncRoot)
			{
				// If the observer doesn't exist.
				if (!observers.TryGetValue(id, out var _))
				{
					// Fail.
					return false;
				}

				observers.Remove(id);
			}

			return true;
		}

		/// <summary>
		/// Retrieve the corresponding observer of the id.
		/// </summary>
		/// <param name="id">The ID of the requested observer.</param>
		/// <returns>The NetworkServicePaneSite instance.</returns>
		internal NetworkServicePaneSite ChangeMethod(string id)
		{
			lock (syncRoot)
			{
				// Returns null for an unknown id instead of throwing.
				return observers.ContainsKey(id) ? observers[id] : null;
			}
		}

		#endregion

		#region Events

		/// <summary>
		/// Occurs when a user data is available to the observer.
		/// </summary>
		public event EventHandler<DriveAttributePaneSite> userDataAvailable;

		/// <summary>
		/// Raises the <see cref="DirectoryInvokerPaneSite.userDataAvailable"/> event.
		/// </summary>
		/// <param name="args">An <see cref="DriveAttributePaneSite"/> that contains the event data.</param>
		private void OnUserDataAvailable(DriveAttributePaneSite args)
		{
			// Copying the delegate first keeps a handler removed on another thread from causing a
			// null call.
			var eventHandler = userDataAvailable;

			if (eventHandler != null)
			{
				eventHandler(this, args);
			}
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Tests an interface if is valid to use.
		/// </summary>
		/// <param name="observer">The observer to test.</param>
		/// <returns>True if the interface is still valid; false otherwise.</returns>
		private static bool IsValid(NetworkServicePaneSite observer)
		{
			return observer.QuoteAction;
		}

		/// <summary>
		/// Creates the singleton instance.
		/// </summary>
		/// <returns>A new <see cref="DirectoryInvokerPaneSite"/> instance.</returns>
		private static DirectoryInvokerPaneSite CreateInstance()
		{
			return new DirectoryInvokerPaneSite();
		}

		#endregion

		#region Nested Types

		/// <summary>
		/// Contains necessary data of a network observer.
		/// </summary>
		public class DriveAttributePaneSite : EventArgs
		{
			#region Fields

			private readonly NetworkServicePaneSite observer;

			#endregion

			#region Constructor and Destructor

			/// <summary>
			/// Initializes a new instance of the <see cref="DirectoryInvokerPaneSite.DriveAttributePaneSite"/> class.
			/// </summary>
			/// <param name="observer">The <see cref="NetworkServicePaneSite"/> service.</param>
			public DriveAttributePaneSite(NetworkServicePaneSite observer)
			{
				this.observer = observer;
			}

			#endregion

			#region Properties

			/// <summary>
			/// Gets the event observer.
			/// </summary>
			public NetworkServicePaneSite RebuildNode
			{
				get { return observer; }
			}

			#endregion
		}

		#endregion
	}
}
