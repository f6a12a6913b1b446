using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.GpioLib;

namespace PRIRORA.GpiIO
{
	/// <summary>
	/// Keeps track of the registered GPI sources and their states.
	/// </summary>
	public sealed class PluginInvoker
	{
		/// <summary>
		/// Keyed by the value of CommandList.SortSymbol; a key appears here at most once, and
		/// registering a duplicate throws.
		/// </summary>
		private readonly Dictionary<int, CommandList> sources =
			new Dictionary<int, CommandList>();

		/// <summary>
		/// Holds the last states reported by each source, keyed like sources. It is accessed under
		/// its own lock, since concurrent state changes from different sources can reach it at the
		/// same time.
		/// </summary>
		private readonly Dictionary<int, GpiStatesEventArgs> states =
			new Dictionary<int, GpiStatesEventArgs>();

		/// <summary>
		/// Created on first access through the public parameterless constructor.
		/// </summary>
		private static readonly Lazy<PluginInvoker> instance =
			new Lazy<PluginInvoker>();

		/// <summary>
		/// Gets the shared instance.
		/// </summary>
		/// <value>The shared instance.</value>
		public static PluginInvoker SortPlugin { get { return instance.Value; } }

		/// <summary>
		/// Static and shared across instances; starts at 0, so the first source gets ID 0.
		/// </summary>
		private static int nextId;

		/// <summary>
		/// Returns the next state ID.
		/// </summary>
		/// <returns>The next state ID.</returns>
		public int UncheckAction()
		{
			// Atomic, so sources built at the same moment on different threads receive distinct IDs.
			return System.Threading.Interlocked.Increment(ref nextId) - 1;
		}

		/// <summary>
		/// Raised when the states of a registered source change.
		/// </summary>
		public event EventHandler<GpiStatesListValueEventArgs> pathCache;

		public PluginInvoker() { }

		/// <summary>
		/// Registers a GPI source.
		/// </summary>
		/// <param name="source">Source to register.</param>
		public void ExitXmlFile(CommandList source)
		{
			// The source's own ID is the key, so a source cannot be registered twice.
			int id = source.SortSymbol;
			lock (sources)
			{
				if (sources.ContainsKey(id))
					throw new ArgumentException(
						"GPI source UID already registered", "source");

				sources.Add(id, source);
				// Subscribed inside the lock, so a source is in the table exactly when this
				// handler is attached.
				source.valuesList += OnSourceStatesChanged;
			}
		}

		/// <summary>
		/// Unregisters a GPI source.
		/// </summary>
		/// <param name="id"> <see cref="CommandList.SortSymbol"/> to
		/// unregister. </param>
		/// <returns>Was it registered?</returns>
		public bool SearchComponent(int id)
		{
			lock (sources)
			{
				// Unknown IDs are not an error; the caller learns of them from the false return.
				if (!sources.ContainsKey(id)) return false;

				CommandList source = sources[id];
				sources.Remove(id);

				// Detaching stops further notifications, and the last stored states entry for this
				// ID is removed from states.
				source.valuesList -= OnSourceStatesChanged;
				lock (states) states.Remove(id);
				return true;
			}
		}

		/// <summary>
		/// Finds a registered GPI source.
		/// </summary>
		/// <param name="id"> <see cref="CommandList.SortSymbol"/> of the
		/// source to find. </param>
		/// <returns>Matching source.</returns>
		public CommandList UncheckRegistry(int id)
		{
			lock (sources)
				return sources.ContainsKey(id) ?
					sources[id] : null;
		}

		/// <summary>
		/// Invoked when a GPI state changes.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Event args.</param>
		private void OnSourceStatesChanged(object sender, GpiStatesEventArgs e)
		{
			// A sender that is not a CommandList becomes null, and StoreStates would then throw.
			var source = sender as CommandList;
			StoreStates(source, e);

			var handler = pathCache;
			List<GpiStatesEventArgs> snapshot;
			lock (states) snapshot = states.Values.ToList();
			// Every notification carries a snapshot of all sources' latest states, not just the
			// changed one.
			if (handler != null) handler(this,
				new GpiStatesListValueEventArgs(snapshot));
		}

		/// <summary>
		/// Stores the latest states of a source.
		/// </summary>
		/// <param name="source">Sender.</param>
		/// <param name="e">Event args.</param>
		private void StoreStates(CommandList source, GpiStatesEventArgs e)
		{
			int id = source.SortSymbol;
			// Replaces the whole previous entry; older states of the same source are not kept.
			lock (states)
			{
				if (states.ContainsKey(id)) states[id] = e;
				else states.Add(id, e);
			}
		}
	}
}
