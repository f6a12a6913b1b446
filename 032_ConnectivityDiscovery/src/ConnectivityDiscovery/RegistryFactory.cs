using System;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.ConnectivityDiscoveryLib
{
    /// <summary>
    /// Base of the connectivity functions. It holds the current connectivity mode
    /// (LOCAL mode or NETWORK mode) and whether a connection is active, and reports
    /// changes of both.
    /// </summary>
	public abstract class RegistryFactory
	{
		#region EVENTS

		/// <summary>
		/// Event data for a mode change, carrying the mode that was just stored.
		/// </summary>
		public class AssemblyToken: EventArgs
		{
			private ConnectivityMode modeValue;

			public AssemblyToken()
			{
			}

			public ConnectivityMode ConnectivityMode
			{
				get
				{
					return modeValue;
				}
				set
				{
					modeValue = value;
				}
			}

		}

		/// <summary>
		/// Occurs when the connectivity mode is set
		/// </summary>
		public event EventHandler<AssemblyToken> parentVersion;

		/// <summary>
		/// Event data for an active connection change, carrying the state that was just stored.
		/// </summary>
		public class ActivatorFactory: EventArgs
		{
			private bool activeConnectionValue;

			public ActivatorFactory()
			{
			}

			public bool ActiveConnection
			{
				get
				{
					return activeConnectionValue;
				}
				set
				{
					activeConnectionValue = value;
				}
			}
		}

		/// <summary>
		/// Occurs when the active connection state is set
		/// </summary>
		public event EventHandler<ActivatorFactory> childUrl;

		#endregion

		#region CONSTRUCTION

        protected RegistryFactory(ConnectivityMode initialMode, bool activeConnection)
		{
			// The fields are written directly, so construction raises no change events.
			modeValue = initialMode;
			activeConnectionValue = activeConnection;

			// show initial values
			Singleton<DatabaseDictionary>.Instance.ShowStreamAndTestStream(this);
		}

		#endregion

		#region DATA

		private static SeverityTraceSource trace = new SeverityTraceSource("ConnectivitySetter", System.Diagnostics.SourceLevels.Information, true, false);
		private ConnectivityMode modeValue;
		private bool activeConnectionValue;

		#endregion

		#region PROPERTIES

		/// <summary>
		/// The current connectivity mode
		/// </summary>
		public ConnectivityMode HideMethod
		{
			get
			{
				return modeValue;
			}
			// The field is set before the handlers run, so a handler that reads HideMethod sees
			// the new mode. Every set raises the event, even when the value is the same.
			protected set
			{
				modeValue = value;

				try
				{
					// The delegate is copied first so a handler removed between the null check and
					// the call cannot cause a null call.
					var c = parentVersion;

					if (c != null)
					{
						trace.TraceEvent(eventType: System.Diagnostics.TraceEventType.Verbose, id: 0, format: "Mode: Call back with connectivity mode {0}", args: new object[] { modeValue });
						c(this, new AssemblyToken { ConnectivityMode = modeValue });
					}
				}
				catch (Exception e)
				{
					// Exceptions from handlers are logged and swallowed, so the mode stays changed
					// even if a subscriber fails.
					trace.TraceEvent(eventType: System.Diagnostics.TraceEventType.Error, id: 0, format: "Mode: exception when running callback {0}", args: new object[] { e });
				}
			}
		}

		/// <summary>
        /// Whether a connection is active
        /// </summary>
        public bool ExtractBuilder
		{
			get
			{
				return activeConnectionValue;
			}
			// Same pattern as the mode setter: store, raise with the new value, log and swallow
			// any handler exception.
			protected set
			{
				activeConnectionValue = value;

				try
				{
					var c = childUrl;

					if (c != null)
					{
						trace.TraceEvent(eventType: System.Diagnostics.TraceEventType.Verbose, id: 0, format: "ActiveConnection: Call back with active connection {0}", args: new object[] { activeConnectionValue });
						c(this, new ActivatorFactory { ActiveConnection = activeConnectionValue });
					}
				}
				catch (Exception e)
				{
					trace.TraceEvent(eventType: System.Diagnostics.TraceEventType.Error, id: 0, format: "ActiveConnection: exception when running callback {0}", args: new object[] { e });
				}
			}
		}

        #endregion

        #region METHODS

        public abstract void CheckMenuItem(ConnectivityMode urlList);

        #endregion
    }
}
