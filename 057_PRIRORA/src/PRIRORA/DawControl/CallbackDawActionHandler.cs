/*
 * Keeps callbacks for one port, keyed by DAW control message and then by channel, and dispatches
 * incoming values to them. RegisterCallback adds entries under a lock. ExecuteAction copies the
 * matching list and invokes the callbacks outside the lock. Each callback's own port behaviour, or
 * the caller's default, decides whether it fires directly or whether a value arriving on the DAW's
 * first port is replayed to every port on that DAW through handlers from the port manager.
 */
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.MidiUtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.DawControl
{
	public class CallbackDawActionHandler : IDawActionHandler
	{
		public CallbackDawActionHandler(IManagesDawPorts dawPortManager, int portNum)
		{
			// The port number must lie within the range AssignerRegularityHelper gives for
			// per-DAW-control-MIDI ports.
			PriroraAssert.Assert(portNum >= AssignerRegularityHelper.Min(AssignerRegularity.PerDawControlMidiPort) && portNum <= AssignerRegularityHelper.Max(AssignerRegularity.PerDawControlMidiPort), string.Format(
				"DawControlActionHandler: You must provide a valid port number. {0} is out-of-range.", portNum));

			this.portNum = portNum;
			this.dawPortManager = dawPortManager;
		}

		public void RegisterCallback(DawControlMessage msg, int portChan, ValueCallback valueCallback,
			IncomingMessagePortBehaviour? incomingMessagePortBehaviour)
		{
			// Adapts a value-only callback by wrapping it in a lambda that ignores the port and
			// channel arguments.
			RegisterCallback(msg, portChan, new PortChanValueCallback((port, chan, value) => valueCallback(value)),
				incomingMessagePortBehaviour);
		}

		public void RegisterCallback(DawControlMessage msg, int portChan, PortChanValueCallback portChanValueCallback,
			IncomingMessagePortBehaviour? incomingMessagePortBehaviour)
		{
			// Both levels of the nested map are created on first use. Registering the same
			// callback twice stores it twice, so it runs twice.
			lock (syncObject)
			{
				Dictionary<int, List<CallbackInfo>> mapControlChanToCallback;
				if (!mapMsgToChanCallbacks.TryGetValue(msg, out mapControlChanToCallback))
				{
					mapControlChanToCallback = new Dictionary<int, List<CallbackInfo>>();
					mapMsgToChanCallbacks[msg] = mapControlChanToCallback;
				}

				List<CallbackInfo> callbackList;
				if (!mapControlChanToCallback.TryGetValue(portChan, out callbackList))
				{
					callbackList = new List<CallbackInfo>();
					mapControlChanToCallback.Add(portChan, callbackList);
				}

				var info = new CallbackInfo
				{
					callback = portChanValueCallback,
					portBehaviour = incomingMessagePortBehaviour
				};

				callbackList.Add(info);
			}
		}

		public void ExecuteAction(DawControlMessage msg, int portChan, DawControlValue value,
			IncomingMessagePortBehaviour defaultIncomingMessagePortBehaviour)
		{
			ExecuteActionOnPort(msg, portChan, value, defaultIncomingMessagePortBehaviour, true);
		}

		private void ExecuteActionOnPort(DawControlMessage msg, int portChan, DawControlValue value,
			IncomingMessagePortBehaviour defaultIncomingMessagePortBehaviour, bool isOriginatingPort)
		{
			CallbackInfo[] valueCallbacks = null;

			lock (syncObject)
			{
				Dictionary<int, List<CallbackInfo>> mapControlChanToCallback;
				if (mapMsgToChanCallbacks.TryGetValue(msg, out mapControlChanToCallback))
				{
					List<CallbackInfo> callbackList;
					if (mapControlChanToCallback.TryGetValue(portChan, out callbackList))
					{
						// Copying to an array lets the callbacks run after the lock is released,
						// so a callback that registers more callbacks does not change the list
						// being enumerated.
						valueCallbacks = callbackList.ToArray();
					}
					else
					{
						// A known message on an unregistered channel is logged as an error; an
						// unknown message is logged only at verbose level.
						TraceSource.TraceEvent(TraceEventType.Error, 0,
							"No registered handler for portChan {0} for msg {1} on port {2}.",
							portChan, msg, portNum);
					}
				}
				else
				{
					TraceSource.TraceEvent(TraceEventType.Verbose, 0, "No registered handler(s) for msg {0} on port {1}.",
						msg, portNum);
				}
			}

			if (valueCallbacks != null)
			{
				IReadOnlyList<int> otherPorts = null;
				foreach (var deviceInfo in valueCallbacks)
				{
					// A null per-callback behaviour falls back to the caller's default, and values
					// other than the two handled cases do nothing.
					switch (deviceInfo.portBehaviour ?? defaultIncomingMessagePortBehaviour)
					{
						case IncomingMessagePortBehaviour.StraightThrough:
							if (isOriginatingPort)
							{
								deviceInfo.callback(portNum, portChan, value);
							}

							break;
						// Example: if the DAW's ports are [3, 4, 5], a value on port 4 is
						// rejected. A value on port 3 sets otherPorts, so ports 3, 4 and 5 each
						// rerun this method with isOriginatingPort false and fire their
						// FirstPortUpdatesAll callbacks, including port 3's own.
						case IncomingMessagePortBehaviour.FirstPortUpdatesAll:
							if (isOriginatingPort)
							{
								IReadOnlyList<int> ports = dawPortManager.GetAllPortsOnSameDawAsPort(portNum);
								if (portNum == ports[0])
								{
									otherPorts = ports;
								}
								else
								{
									TraceSource.TraceEvent(TraceEventType.Information,
										"Received value for msg {0} on port {1}, but rejecting as that is not DAW's first port.",
										msg, portNum);
								}
							}
							else
							{
								deviceInfo.callback(portNum, portChan, value);
							}

							break;
					}
				}

				// The replay runs once after the loop, however many callbacks set otherPorts, and
				// it skips any port for which the manager returns no handler.
				if (otherPorts != null && isOriginatingPort)
				{
					TraceSource.TraceEvent(TraceEventType.Verbose,
						"ExecuteActionAcrossPorts for msg {0} calling all ports on DAW from update on port {1}.",
						msg, portNum);
					foreach (var port in otherPorts)
					{
						var handler = dawPortManager.GetCallbackDawActionHandler(port);
						if (handler != null)
						{
							handler.ExecuteActionOnPort(msg, portChan, value, defaultIncomingMessagePortBehaviour, false);
						}
					}
				}
			}
		}

		private readonly int portNum;

		private readonly IManagesDawPorts dawPortManager;

		private readonly Dictionary<DawControlMessage, Dictionary<int, List<CallbackInfo>>> mapMsgToChanCallbacks = new();

		private readonly object syncObject = new();

		private static readonly SeverityTraceSource TraceSource = new(nameof(CallbackDawActionHandler), SourceLevels.Information);

		/// <summary>
		/// A null portBehaviour means the default passed to ExecuteAction applies.
		/// </summary>
		private struct CallbackInfo
		{
			public IncomingMessagePortBehaviour? portBehaviour;

			public PortChanValueCallback callback;
		}
	}
}
