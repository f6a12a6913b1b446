using System.Collections.Generic;
using System.Diagnostics;

namespace PRIRORA.IpMidi.Daw
{
	using Severity;

	/// <summary>
	/// A class to handle Daw action message using a sequence of registered callbacks.
	/// </summary>
	public class CallbackDawActionHandler : IDawActionHandler
	{
		private readonly int									portNum;
		/// <summary>
		/// Two-level lookup: control message, then port channel, to one callback; each pair can
		/// hold only one callback.
		/// </summary>
		private readonly Dictionary<DawControlMessage, Dictionary<int, PortChanValueCallback>>	
																portChanValueCallbackLookup	= new Dictionary<DawControlMessage, Dictionary<int, PortChanValueCallback>>();
		private readonly object									syncLock					= new object();

		private	static readonly SeverityTraceSource				severity					= new SeverityTraceSource ("CallbackDawActionHandler" );

		//============================================
		/// <summary>
		/// A class to handle Daw action message using a sequence of registered callbacks.
		/// </summary>
		/// <param name="portNum"></param>
		public CallbackDawActionHandler ( int	portNum )
		{
			this.portNum = portNum;
		}	// public CallbackDawActionHandler ()

		public void RegisterCallback ( DawControlMessage	msg, 
									   int					portChan, 
									   ValueCallback		valueCallback )
		{
			// Wraps the value-only callback so both kinds share one table; the port and channel
			// are dropped.
			RegisterCallback(msg, portChan, (port, chan, value) => valueCallback(value));
		}

		public void RegisterCallback(DawControlMessage msg, int portChan, PortChanValueCallback portChanValueCallback)
		{
			lock (syncLock)
			{
				if (!this.portChanValueCallbackLookup.TryGetValue(msg, out var portChanValueLookup))
				{
				    portChanValueLookup = new Dictionary<int, PortChanValueCallback>();
					this.portChanValueCallbackLookup[msg] = portChanValueLookup;
				}

				// Dictionary.Add throws if a callback is already registered for this message and
				// port channel.
				portChanValueLookup.Add(portChan, portChanValueCallback);
			}	// lock
		}	// public void RegisterCallback ()
		//============================================		

		/// <summary>
		/// Execute the handling behaviour for a given input Daw message.
		/// </summary>
		/// <param name="msg"></param>
		/// <param name="portChan"></param>
		/// <param name="value"></param>
		void IDawActionHandler.ExecuteAction 
		(
			DawControlMessage	msg, 
			int					portChan,
			DawControlValue	value
		)
		{
			// The callback is fetched under the lock but invoked after it, so a callback may
			// register further callbacks without deadlocking.
			PortChanValueCallback	portChanValueCallback		= null;
			
			
			lock (syncLock)
			{
				if (portChanValueCallbackLookup.TryGetValue(msg ,out var portChVallLookup))
				{
					if (!portChVallLookup.TryGetValue(portChan ,out portChanValueCallback))
					{
						// A known message with no callback for this port channel is traced as an
						// error, while an unknown message is only verbose.
						severity.TraceEvent	(	TraceEventType.Error,
												0,	
												"No registered handler for portChan {0} for msg {1} on port {2}.",
												portChan, msg,
												this.portNum
											);
					}
				}
				else
				{
					severity.TraceEvent(	TraceEventType.Verbose,
											0,	
											"No registered handler(s) for msg {0} on port {1}.",
											msg,
											this.portNum
										);

				}

			}	// lock

			portChanValueCallback?.Invoke(this.portNum, portChan, value );
		}	// void ExecuteAction ()

		//============================================
		/// <summary>
		/// Callback delegate signature for callbacks handling input
		/// </summary>
		/// <param name="port">
		/// The port that the message was received on.
		/// </param>
		/// <param name="portChan">
		/// The message Daw ports.
		/// </param>
		/// <param name="value"></param>
		public delegate void PortChanValueCallback ( int	port,
													 int	portChan, 
													 DawControlValue	value );
		//============================================ 
		
		
		//============================================
		/// <summary>
		/// Callback delegate signature for callbacks handling input
		/// </summary>
		/// <param name="value"></param>
		public delegate void ValueCallback ( DawControlValue	value );
		//============================================
	}
}
