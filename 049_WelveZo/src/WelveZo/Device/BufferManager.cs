/*
 * Collects outgoing component states into one buffer while a synchronisation pass runs, and hands
 * them to the device as a single batch when the pass ends. TracedComponent gives each class a
 * tracing context: its name prefixes trace messages, and disposal clears it. ComponentSynchroniser
 * gathers the components whose state is not synchronised, opens a buffering session on the TX
 * buffer with itself as the token, asks each component to synchronise, and closes the session in a
 * finally block. TxStateBuffer accepts states from BufferState only while at least one token is
 * held. When the last token is removed, it wraps the states in one Arguments object, passes them
 * to the device's EditProcess, and clears them.
 */
namespace PRIRORA.WelveZo.Device
{
	internal abstract class TracedComponent : System.IDisposable
	{
		/// <summary>
		/// Null once Dispose(true) has run; TraceName and WriteTrace both treat null as the
		/// disposed state.
		/// </summary>
		private Template tracingContext;

		protected TracedComponent()
		{
		}

		protected internal Template TracingContext
		{
			get
			{
				return this.tracingContext;
			}
			internal set
			{
				this.tracingContext = value;
			}
		}

		protected string TraceName
		{
			get
			{
				Template context = this.TracingContext;
				if (context == null)
				{
					return "DISPOSED";
				}
				return context.Name;
			}
		}

		/// <summary>
		/// Does nothing when there is no context or the context has no TraceSource; the event id is
		/// always 0.
		/// </summary>
		protected void WriteTrace(System.Diagnostics.TraceEventType eventType, string format, params object[] args)
		{
			Template context = this.TracingContext;
			if (context == null)
			{
				return;
			}
			System.Diagnostics.TraceSource traceSource = context.TraceSource;
			if (traceSource != null)
			{
				// The name is prefixed to the format string; braces in the name are doubled so that
				// they are not read as format items.
				traceSource.TraceEvent(eventType, 0, this.TraceName.Replace("{", "{{").Replace("}", "}}") + " " + format, args);
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
		}

		/// <summary>
		/// Derived overrides clear their own fields first and call this from a finally block, so
		/// the context is dropped even if their cleanup throws; without a context, all later
		/// tracing from the object stops.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				this.TracingContext = null;
			}
		}
	}

	internal sealed class ComponentSynchroniser : WelveZo.Device.TracedComponent, PRIRORA.WelveZo.Device.ISynchronises
	{
		private PRIRORA.WelveZo.Device.ILooksUpComponents componentLookup;

		private PRIRORA.WelveZo.Device.IBuffersTxComponentStates txBuffer;

		internal ComponentSynchroniser(PRIRORA.WelveZo.Device.ILooksUpComponents componentLookup, PRIRORA.WelveZo.Device.IBuffersTxComponentStates txBuffer)
		{
			this.componentLookup = componentLookup;
			this.txBuffer = txBuffer;
		}

		/// <summary>
		/// With ComponentRegistry as the lookup, ComponentsById is a copy taken under the registry
		/// lock, and ToArray runs the filter at once, so the result is a snapshot that later
		/// registry changes do not alter.
		/// </summary>
		private System.Collections.Generic.IEnumerable<PRIRORA.WelveZo.Device.RenraTroDeviceComponent> UnsynchronisedComponents
		{
			get
			{
				System.Collections.Generic.Dictionary<PRIRORA.WelveZo.ComponentId, PRIRORA.WelveZo.Device.RenraTroDeviceComponent>.ValueCollection components = this.componentLookup.ComponentsById.Values;
				return System.Linq.Enumerable.ToArray<PRIRORA.WelveZo.Device.RenraTroDeviceComponent>(System.Linq.Enumerable.Where<PRIRORA.WelveZo.Device.RenraTroDeviceComponent>(components, (PRIRORA.WelveZo.Device.RenraTroDeviceComponent component) => !component.StateIsSynchronised));
			}
		}

		public bool IsSynchronised
		{
			get
			{
				return !System.Linq.Enumerable.Any(this.UnsynchronisedComponents);
			}
		}

		/// <summary>
		/// Returns false only when no component needed synchronising; it returns true once every
		/// SynchroniseState call has returned, whether or not buffering was actually started, and
		/// an exception from a component propagates.
		/// </summary>
		public bool Synchronise()
		{
			PRIRORA.WelveZo.Device.RenraTroDeviceComponent[] components = System.Linq.Enumerable.ToArray(this.UnsynchronisedComponents);
			if (components.Length == 0)
			{
				return false;
			}
			this.SynchroniseComponents(components);
			return true;
		}

		private void SynchroniseComponents(PRIRORA.WelveZo.Device.RenraTroDeviceComponent[] components)
		{
			this.WriteTrace(System.Diagnostics.TraceEventType.Information, "Synchronising {0} unsynchronised components.", new object[] { components.Length });
			// The result is ignored. If buffering is not permitted, the components still
			// synchronise unbuffered, and StopBuffering then finds no token and returns false.
			this.txBuffer.StartBuffering(this);
			try
			{
				foreach (PRIRORA.WelveZo.Device.RenraTroDeviceComponent component in components)
				{
					component.SynchroniseState();
				}
			}
			finally
			{
				// Releasing the token in finally keeps a throwing component from leaving the
				// buffer in buffering mode; states buffered before the throw are still transmitted
				// if this was the last token.
				this.txBuffer.StopBuffering(this);
			}
		}

		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing)
				{
					this.componentLookup = null;
					this.txBuffer = null;
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}
	}

	internal sealed class TxStateBuffer : WelveZo.Device.TracedComponent, PRIRORA.WelveZo.Device.IBuffersTxComponentStates
	{
		private PRIRORA.WelveZo.Device.RenraTroDevice device;

		/// <summary>
		/// False by default, so a new buffer refuses every session until it is set. It is read
		/// before the lock in StartBuffering and BufferState, and inside it in StopBuffering.
		/// </summary>
		private bool bufferingIsPermitted;

		private readonly object syncRoot = new object();

		/// <summary>
		/// One entry per component, so buffering twice for the same component keeps only the later
		/// state: buffering s1 and then s2 for component C transmits just s2.
		/// </summary>
		private readonly System.Collections.Generic.Dictionary<PRIRORA.WelveZo.Device.RenraTroDeviceComponent, object> bufferedStates = new System.Collections.Generic.Dictionary<PRIRORA.WelveZo.Device.RenraTroDeviceComponent, object>();

		/// <summary>
		/// A set, so the same token counts once: a second StartBuffering with it returns false, and
		/// one StopBuffering ends its session.
		/// </summary>
		private readonly System.Collections.Generic.HashSet<object> bufferingTokens = new System.Collections.Generic.HashSet<object>();

		public TxStateBuffer(PRIRORA.WelveZo.Device.RenraTroDevice device)
		{
			this.device = device;
		}

		public bool BufferingIsPermitted
		{
			get
			{
				return this.bufferingIsPermitted;
			}

			internal set
			{
				this.bufferingIsPermitted = value;
			}
		}

		public bool IsBuffering
		{
			get
			{
				bool lockTaken = false;
				bool isBuffering;
				try
				{
					System.Threading.Monitor.Enter(this.syncRoot, ref lockTaken);
					isBuffering = this.bufferingTokens.Count != 0;
				}
				finally
				{
					if (lockTaken)
					{
						System.Threading.Monitor.Exit(this.syncRoot);
					}
				}
				return isBuffering;
			}
		}

		public bool StartBuffering(object token)
		{
			if (!this.BufferingIsPermitted)
			{
				return false;
			}
			bool lockTaken = false;
			bool added;
			try
			{
				System.Threading.Monitor.Enter(this.syncRoot, ref lockTaken);
				added = this.bufferingTokens.Add(token);
			}
			finally
			{
				if (lockTaken)
				{
					System.Threading.Monitor.Exit(this.syncRoot);
				}
			}
			return added;
		}

		/// <summary>
		/// Returns false for a token that is not held. Example: with tokens A and B held, stopping
		/// A sends nothing; stopping B then transmits. The result is true even when transmission
		/// fails, which only writes a warning.
		/// </summary>
		public bool StopBuffering(object token)
		{
			bool lockTaken = false;
			try
			{
				System.Threading.Monitor.Enter(this.syncRoot, ref lockTaken);
				if (!this.bufferingTokens.Remove(token))
				{
					return false;
				}
				// If permission was withdrawn while sessions were open, the states stay buffered
				// until a later last stop with permission granted, or until AbortBuffering or
				// Dispose clears them.
				if (this.bufferingTokens.Count == 0 && this.BufferingIsPermitted)
				{
					// Counted before the call because TransmitBufferedStates empties the
					// dictionary in its finally block.
					int bufferedCount = this.bufferedStates.Count;
					if (!this.TransmitBufferedStates())
					{
						this.WriteTrace(System.Diagnostics.TraceEventType.Warning, "Failed to transmit {0} buffered states.", new object[] { bufferedCount });
					}
				}
			}
			finally
			{
				if (lockTaken)
				{
					System.Threading.Monitor.Exit(this.syncRoot);
				}
			}
			return true;
		}

		/// <summary>
		/// Drops the tokens and states without transmitting; callers still holding a token get
		/// false from their StopBuffering.
		/// </summary>
		internal void AbortBuffering()
		{
			bool lockTaken = false;
			try
			{
				System.Threading.Monitor.Enter(this.syncRoot, ref lockTaken);
				this.WriteTrace(System.Diagnostics.TraceEventType.Warning, "Aborting TX buffering; dropping {0} buffered states.", new object[] { this.bufferedStates.Count });
				this.bufferingTokens.Clear();
				this.bufferedStates.Clear();
			}
			finally
			{
				if (lockTaken)
				{
					System.Threading.Monitor.Exit(this.syncRoot);
				}
			}
		}

		/// <summary>
		/// Runs only from StopBuffering with the lock held. An empty buffer counts as success
		/// without contacting the device. A null device after Dispose, or a false result from
		/// EditProcess, gives false. The states are cleared in every case, including an exception,
		/// so failed states are not retried.
		/// </summary>
		private bool TransmitBufferedStates()
		{
			try
			{
				if (this.bufferedStates.Count == 0)
				{
					return true;
				}
				PRIRORA.WelveZo.Implementation.Operations.Arguments arguments;
				arguments = new PRIRORA.WelveZo.Implementation.Operations.Arguments(PRIRORA.WelveZo.Implementation.Operations.Result.Success, WelveZo.Device.ImageDesigner.DetachContext(this.bufferedStates));
				this.WriteTrace(System.Diagnostics.TraceEventType.Verbose, "Transmitting buffered states: {0}.", new object[] { arguments });
				PRIRORA.WelveZo.Device.RenraTroDevice targetDevice;
				targetDevice = this.device;
				return targetDevice != null && targetDevice.EditProcess(arguments);
			}
			finally
			{
				this.bufferedStates.Clear();
			}
		}

		/// <summary>
		/// Returns false when the component is not validated by bulk status, buffering is not
		/// permitted, or no session is open; only a true result means the state was kept.
		/// </summary>
		internal bool BufferState(PRIRORA.WelveZo.Device.RenraTroDeviceComponent component, object state)
		{
			if (!component.IsValidatedByBulkStatus)
			{
				return false;
			}
			if (!this.BufferingIsPermitted)
			{
				return false;
			}
			bool lockTaken = false;
			try
			{
				System.Threading.Monitor.Enter(this.syncRoot, ref lockTaken);
				// IsBuffering takes syncRoot again; Monitor is re-entrant, so this nested
				// acquisition succeeds on the same thread.
				if (!this.IsBuffering)
				{
					return false;
				}
				this.bufferedStates[component] = state;
			}
			finally
			{
				if (lockTaken)
				{
					System.Threading.Monitor.Exit(this.syncRoot);
				}
			}
			this.WriteTrace(System.Diagnostics.TraceEventType.Verbose, "Buffered {0} for {1}.", new object[] { state, component });
			return true;
		}

		/// <summary>
		/// Clearing under syncRoot keeps a concurrent StopBuffering from transmitting halfway
		/// through; with the device set to null, any later transmission returns false.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			bool lockTaken;
			try
			{
				if (disposing)
				{
					lockTaken = false;
					try
					{
						System.Threading.Monitor.Enter(this.syncRoot, ref lockTaken);
						this.bufferingTokens.Clear();
						this.bufferedStates.Clear();
						this.device = null;
					}
					finally
					{
						if (lockTaken)
						{
							System.Threading.Monitor.Exit(this.syncRoot);
						}
					}
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}
	}

	/// <summary>
	/// Only IsBuffering is left to subclasses; the explicitly implemented StartBuffering and
	/// StopBuffering always throw NotSupportedException.
	/// </summary>
	internal abstract class TxStateBufferStub : PRIRORA.WelveZo.Device.IBuffersTxComponentStates
	{
		public abstract bool IsBuffering
		{
			get;
		}

		protected TxStateBufferStub()
		{
		}

		bool PRIRORA.WelveZo.Device.IBuffersTxComponentStates.StartBuffering(object token)
		{
			throw new System.NotSupportedException();
		}

		bool PRIRORA.WelveZo.Device.IBuffersTxComponentStates.StopBuffering(object token)
		{
			throw new System.NotSupportedException();
		}
	}
}
