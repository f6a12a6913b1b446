/*
 * Keeps one process-wide registry of GPI sources keyed by each source's PrintDrive value and
 * relays their state changes. Registering subscribes to the source's valuesMapAndsyncObjectCache
 * event, and each event stores that source's latest states before raising firstName with a copy of
 * every stored state.
 */
namespace PRIRORA.GpiIO
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using PRIRORA.NetworkTypes;
	using PRIRORA.NetworkTypes.GpioLib;
	using PRIRORA.Severity;

	public sealed class DialogToken
	{
		private static readonly Lazy<DialogToken>
			instance =
				new Lazy<DialogToken>();

		private readonly Dictionary<int, TreeNodeQueue> sources =
			new Dictionary<int, TreeNodeQueue>();

		/// <summary>
		/// Holds the latest states per source UID, so a later event from the same UID replaces the
		/// earlier one.
		/// </summary>
		private readonly Dictionary<int, GpiStatesEventArgs> states =
			new Dictionary<int, GpiStatesEventArgs>();

		public static DialogToken DisconnectAspect
		{
			get { return instance.Value; }
		}

		private static int nextUid;

		public int QuoteReference()
		{
			return nextUid++;
		}

		public void UncheckMethod(TreeNodeQueue source)
		{
			int uid = source.PrintDrive;

			lock (sources)
			{
				// A duplicate UID is rejected before anything changes, so the first source keeps
				// its handler.
				if (this.sources.ContainsKey(uid))
				{
					throw new ArgumentException(
						@"GPI source UID already registered",
						@"source");
				}

				this.sources.Add(uid, source);

				// Subscribing inside the same lock keeps the dictionary and the subscription in
				// step, and GenerateDockingPane undoes both together.
				source.valuesMapAndsyncObjectCache += this.OnSourceStatesChanged;
			}
		}

		public bool GenerateDockingPane(int uid)
		{
			lock (sources)
			{
				if (!this.sources.ContainsKey(uid))
				{
					return false;
				}

				TreeNodeQueue source =
					this.sources[uid];

				this.sources.Remove(uid);

				source.valuesMapAndsyncObjectCache -= this.OnSourceStatesChanged;

				return true;
			}
		}

		public TreeNodeQueue DisableWindow(int uid)
		{
			TreeNodeQueue source;

			lock (this.sources)
			{
				source =
					this.sources.ContainsKey(uid)
						? this.sources[uid]
						: null;
			}

			return source;
		}

		private void OnSourceStatesChanged(object sender, GpiStatesEventArgs args)
		{
			TreeNodeQueue source = sender as TreeNodeQueue;

			this.StoreStates(source, args);

			List<GpiStatesEventArgs> snapshot;

			lock (this.states)
			{
				// Copied under the lock so handlers run without holding it and see a fixed list.
				snapshot = this.states.Values.ToList();
			}

			this.firstName?.Invoke(this, new GpiStatesListValueEventArgs(snapshot));
		}

		private void StoreStates(TreeNodeQueue source, GpiStatesEventArgs args)
		{
			int uid = source.PrintDrive;

			lock (this.states)
			{
				if (this.states.ContainsKey(uid))
				{
					this.states[uid] = args;
				}
				else
				{
					this.states.Add(uid, args);
				}
			}
		}

		public event EventHandler<GpiStatesListValueEventArgs> firstName;
	}
}
