/*
 * Connects each terminal in an assigned array to the recorder IO pair found at its array position,
 * and keeps those connections in step with terminal path changes and the engaged state. Assigning
 * the array first detaches the old terminals, switching them off, unsubscribing and disconnecting
 * them. It then attaches the new ones, subscribing, connecting and applying the current engaged
 * state. Assignment, engaging, path changes and disposal all hold syncRoot. Dispose detaches
 * everything and clears both providers, after which calls that check the disposed flag throw.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.RehearseMode;
using NetworkTypes = PRIRORA.NetworkTypes;

namespace RehearseMode
{
	internal sealed class SolutionProviderDatabaseEditor : IDisposable
	{
        private volatile bool disposed;
		private IProvidesRecorderIO recorderIO;
		private IProvidesRehearsalState rehearsalState;
		private readonly object syncRoot = new object();

		/// <summary>
		/// Maps each terminal to its position in the assigned array; starts empty.
		/// </summary>
		private Dictionary<ImageSerializerDatabaseEditor, int> terminals = ToIndexDictionary(noTerminals);

		public SolutionProviderDatabaseEditor(IProvidesRecorderIO recorderIO, IProvidesRehearsalState rehearsalState)
		{
			this.recorderIO = recorderIO;
			this.rehearsalState = rehearsalState;
		}

		private static readonly ImageSerializerDatabaseEditor[] noTerminals = new ImageSerializerDatabaseEditor[0];

		/// <summary>
		/// A repeated item makes ToDictionary throw ArgumentException.
		/// </summary>
		private static Dictionary<T, int> ToIndexDictionary<T>(IEnumerable<T> e)
		{
			return e.Select((item, index) => new
				{
					Obj = item,
					Index = index
				}).ToDictionary(entry => entry.Obj, entry => entry.Index);
		}

        public ImageSerializerDatabaseEditor[] DisconnectStub
		{
			get
			{
				lock (syncRoot)
                    return terminals.OrderBy(kvp => kvp.Value).Select(kvp => kvp.Key).ToArray();
			}
			set
			{
				lock (syncRoot)
				{
					ThrowIfDisposed();

					// Detach resets the map to empty, so if Attach throws on a null or
					// duplicate-holding array, no terminals remain attached.
					Detach();

					Attach(value);
				}
			}
        }

        private void Attach(ImageSerializerDatabaseEditor[] newTerminals)
		{
			terminals = ToIndexDictionary(newTerminals);

            foreach (var assign in terminals)
			{
				assign.Key.querySet += OnPathChanged;

				Connect(assign.Value, assign.Key.PathSendReturnComponentPair);
			}

			// A null state provider leaves the new terminals with no switch value applied.
			var handler = rehearsalState;
			if (handler != null)
				SetEngaged(handler.RehearseModeEngaged);
		}

		private void Detach()
		{
			// Switches terminals off before disconnecting, but only while a state provider is set.
			if (rehearsalState != null)
				SetEngaged(false);

			foreach (var assigner in terminals)
			{
				assigner.Key.querySet -= OnPathChanged;
				Disconnect(assigner.Value, assigner.Key.PathSendReturnComponentPair);
			}

			terminals = ToIndexDictionary(noTerminals);
		}

		public void CloneQueue(bool engaged)
		{
			lock (syncRoot)
			{
				ThrowIfDisposed();

				SetEngaged(engaged);
			}
		}

		private void SetEngaged(bool engaged)
		{
			var switchValue = engaged ? NetworkTypes.SwitchValueEventArgs.On : NetworkTypes.SwitchValueEventArgs.Off;
            // Every terminal gets the same on or off value.
            foreach (var terminal in terminals.Keys)
                terminal.ProcessDrive(switchValue);
		}

		private void Connect(int index, PairedIO path)
		{
			// A null path or a missing IO pair at this index skips the connection silently.
			if (path == null) return;

			var connection = GetConnection(index);
			if (connection == null) return;

			// A fresh helper is used and disposed for each connect.
			using (var helper = new SelectionHelperDatabaseEditor(connection, path))
				helper.BatchBuildMemory();
		}

		private void Disconnect(int index, PairedIO path)
		{
			if (path == null) return;

			var connection = GetConnection(index);
			if (connection == null) return;

			using (var helper = new SelectionHelperDatabaseEditor(connection, path))
				helper.JoinCondition();
		}

		private PairedIO GetConnection(int index)
		{
			var context = recorderIO;
			// The recorder IO provider is null only after Dispose.
			if (context == null)
                throw new ObjectDisposedException(typeof(SolutionProviderDatabaseEditor) + " has been disposed");

			// The index is cast to ushort, so positions above 65535 wrap.
			return IconFactoryDatabaseEditor.ExtractControl(context, (ushort)index);
		}

		private void OnPathChanged(object sender, PathIOChangeEventArgs e)
		{
            // Volatile read lets late events after disposal return without taking the lock.
            if (disposed) return;

			var terminal = (ImageSerializerDatabaseEditor)sender;

			lock (syncRoot)
			{
				int num;
				// Ignores events from a terminal that is no longer in the map.
				if (!terminals.TryGetValue(terminal, out num))
					return;

				// The old path is disconnected before the new one is connected.
				Disconnect(num, e.OldPathIO);
				Connect(num, e.NewPathIO);
			}
		}

		[DebuggerStepThrough]
		private void ThrowIfDisposed()
		{
            if (disposed)
				throw new ObjectDisposedException(typeof(SolutionProviderDatabaseEditor).ToString());
		}

		public void Dispose()
		{
			Dispose(true);
		}

		private void Dispose(bool disposing)
		{
            // A second Dispose finds an empty map and no state provider, so it does nothing
            // visible.
            if (disposing == true)
            {
                lock (syncRoot)
                {
                    Detach();

                    recorderIO = null;
                    rehearsalState = null;
                    disposed = true;
                }
            }
		}
	}
}
