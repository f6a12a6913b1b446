using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using PRIRORA.Severity;
using PRIRORA.PriroraRugOsc.Core;
using PRIRORA.UtilsLib;

namespace PRIRORA.OscControl
{
	/// <summary>
	/// An OscDevice that knows about UserParameterIds and can translate OSC addresses into callbacks.
	/// </summary>
	public class TranslatedOscDevice : OscDevice
	{
		private readonly Dictionary<DeviceParameterId, OscParameterSettings> m_parameterSettingsByIds;
		private readonly ParameterLinkRegistry m_parameterLinkRegistry;
		private readonly OscCallbackRegistry m_oscCallbackRegistry;

		/// <summary>
		/// Locks operations that could result in a ReregisterCallbacks, as ReregisterCallbacks can't be atomic.
		/// Also locks the OscParameterSettings by ID.
		/// </summary>
		private readonly object m_lock = new object();

		/// <summary>
		/// Initializes a new instance of the TranslatedOscDevice class.
		/// </summary>
		/// <param name="name">The device name.</param>
		/// <param name="ipAddress">The IP address of the device.</param>
		/// <param name="localIncomingPort">Required to create the OscReceiver (the port we listen to).</param>
		/// <param name="hostRxPort">Required to create the OscSender (the port we transmit to).</param>
		/// <param name="addressPrefix">We add this string to the beginning of every address.</param>
		/// <param name="channelNumberPlaceholder">We replace this string with a channel number when we parse an address.</param>
		public TranslatedOscDevice(
			string name,
			IPAddress ipAddress,
			ushort localIncomingPort,
			ushort hostRxPort,
			string addressPrefix = "",
			string channelNumberPlaceholder = null) :
			base(
				name: name,
				ipAddress: ipAddress,
				localIncomingPort: localIncomingPort,
				hostRxPort: hostRxPort,
				addressPrefix: addressPrefix,
				channelNumberPlaceholder: channelNumberPlaceholder)
		{
			m_parameterSettingsByIds = new Dictionary<DeviceParameterId, OscParameterSettings>();
			m_parameterLinkRegistry = new ParameterLinkRegistry();
			m_oscCallbackRegistry = new OscCallbackRegistry(m_parameterLinkRegistry);
		}

		/// <summary>
		/// Emitted whenever a new OscParameterSettings have been characterized.
		/// </summary>
		public event EventHandler<OscParameterIdEventArgs> ParameterSettingsAdded;

		/// <summary>
		/// Return whether this device knows how to handle a parameter of the given ID. Thread safe.
		/// </summary>
		public bool HandlesParameter(DeviceParameterId parameterId)
		{
			lock (m_lock)
			{
				return m_parameterSettingsByIds.ContainsKey(parameterId);
			}
		}

		/// <summary>
		/// Add a new set of known OscParameterSettings. Thread safe.
		/// </summary>
		public bool AddParameterSettings(OscParameterSettings settings)
		{
			//Remove any existing callbacks for this parameter id.
			StopHandlingParameter(settings.DeviceParameterId);

			lock (m_lock)
			{
				m_parameterSettingsByIds[settings.DeviceParameterId] = settings;
			}

			// This is raised after m_lock is released, so subscribers run without holding it.
			ParameterSettingsAdded?.Invoke(this, new OscParameterIdEventArgs(settings.DeviceParameterId));

			return true;
		}

		/// <summary>
		/// Remove the settings for the given ID, if found.
		/// </summary>
		/// <param name="parameterId"></param>
		public void RemoveParameterSettings(DeviceParameterId parameterId)
		{
			StopHandlingParameter(parameterId);
			lock (m_lock)
			{
				m_parameterSettingsByIds.Remove(parameterId);
			}
		}

		/// <summary>
		/// Adds a group of parameters that should be linked together and sent as an array.
		/// </summary>
		/// <param name="parameterLink"></param>
		public void AddParameterLink(ParameterLink parameterLink)
		{
			m_parameterLinkRegistry.AddOrReplaceLink(parameterLink);
		}

		/// <summary>
		/// Sends an OSC message for a given user parameter.
		/// </summary>
		/// <param name="id">The id specifying which device parameter to send the message to. (eg. to which physical fader/dial etc.)</param>
		/// <param name="argument">The argument value translated with the parameter conversion BehaviourOption.</param>
		/// <param name="channelNumber">The channel number inserted into the address, if any.</param>
		public bool SendMessage(DeviceParameterId id, object argument, int? channelNumber = null)
		{
			// This records the value as most recent before the connection check below, so a later
			// linked send still includes it even if this call sends nothing.
			var translatedArgument = GetTranslatedValueForSending(id, channelNumber, argument);
			var fullAddress = GetFullAddress(id, channelNumber, out string aliasAddress);

			if (!SendConnected)
			{
				TraceSource.TraceEvent(TraceEventType.Verbose, 0, $"Not sending message: OscSender is not connected. Address: {fullAddress} Argument: {translatedArgument} ParamaterId: {id}");
				return false;
			}

			object[] arguments = null;
			if (translatedArgument == null)
			{
				// A null translated value (unknown id, invalid argument, or translation giving
				// null) sends the address with no arguments.
				return SendMessage(fullAddress: fullAddress);
			}
			else if (m_parameterLinkRegistry.ParameterIslinked(id))
			{
				var linkIds = m_parameterLinkRegistry.GetLink(id)?.Ids;

				if (linkIds != null)
				{
					//The parameter is linked, so the arguments have to be mapped in the correct order.
					var linkedArgument = new Dictionary<DeviceParameterId, object>();
					foreach (var linkId in linkIds)
					{
						linkedArgument.Add(linkId, GetLastSentValue(linkId, channelNumber));
					}

					// Assigning to a key that already exists keeps its position, so Values stays
					// index-aligned with linkIds, which the bitfield loop relies on. A duplicate
					// id in linkIds makes Add throw.
					linkedArgument[id] = translatedArgument;
					arguments = linkedArgument.Values.ToArray();

					if (linkIds[0] is BitfieldDeviceParameterId)
					{
						//This is a bitfield link, so we have to combine the booleans into one integer value.
						var newValue = 0;
						for (var i = 0; i < arguments.Length; i++)
						{
							// A linked value that was never sent contributes zero bits rather than
							// blocking the message.
							if (arguments[i] != null)
							{
								int val;
								if (arguments[i] is int v)
								{
									val = v;
								}
								else
								{
									PriroraAssert.Fail("Argument is the wrong type.");
									return false;
								}

								if (!(linkIds[i] is BitfieldDeviceParameterId bitfieldId))
								{
									PriroraAssert.Fail("ParameterId is the wrong type.");
									return false;
								}

								// Values are not shifted into place; each must already sit at its
								// mask's bits. With masks 0x01 and 0x04, values 0xFF and 0x04 give
								// 0x01 | 0x04 = 5, while a value of 1 under mask 0x04 contributes
								// nothing.
								var newBit = val & bitfieldId.BitFieldMask;

								newValue = newValue | newBit;
							}
						}

						arguments = new object[] { newValue };
					}
				}
			}
			else
			{
				arguments = new[] { translatedArgument };
			}

			if (channelNumber != null && ChannelNumberPlaceholder != null)
			{
				fullAddress = OscAddressHelpers.InsertChannelNumber(fullAddress, ChannelNumberPlaceholder, channelNumber.Value);
			}

			// For non-bitfield links, one linked value that was never sent aborts the whole send.
			// This also returns false when the link lookup gave no ids.
			if (arguments == null || arguments.Any(n => n == null)) return false;

			return SendMessage(fullAddress: fullAddress, args: arguments);
		}

		private OscParameterSettings GetParameterSettings(DeviceParameterId id)
		{
			OscParameterSettings settings;
			lock (m_lock)
			{
				if (!m_parameterSettingsByIds.TryGetValue(key: id, out settings))
				{
					if (!m_hotThrottler.ShouldThrottle())
					{
						TraceSource.TraceEvent(TraceEventType.Information, 0, "No address registered for {0}.", id);
					}
					return null;
				}
			}

			return settings;
		}

		private object GetLastSentValue(DeviceParameterId id, int? channelNumber)
		{
			var settings = GetParameterSettings(id);

			if (settings == null || !settings.TryGetMostRecentValue(out var mostRecentValue, channelNumber)) return null;

			return mostRecentValue;
		}

		private object GetTranslatedValueForSending(DeviceParameterId id, int? channelNumber, object argument)
		{
			var settings = GetParameterSettings(id);

			if (settings == null)
			{
				if (!m_hotThrottler.ShouldThrottle())
				{
					TraceSource.TraceEvent(TraceEventType.Information, 0, "We don't know how to handle parameter {0}.", id);
				}
				return null;
			}

			object translatedArgument;
			if (settings is ITranslatable translatedSettings)
			{
				//The argument needs to be translated.
				translatedSettings.TranslateValue(argument, out var output);
				translatedArgument = output;
				// This stores the translated output rather than the caller's value, because linked
				// sends reuse it directly as a ready-to-send argument.
				settings.SetMostRecentValue(output, channelNumber);
			}
			else
			{
				//We don't need to translate the argument.
				translatedArgument = argument;
				settings.SetMostRecentValue(argument, channelNumber);
			}

			if (!ArgumentIsValid(settings, translatedArgument))
			{
				TraceSource.TraceEvent(TraceEventType.Warning, 0, "Invalid argument provided for {0}.", id);
				return null;
			}

			return translatedArgument;
		}

		/// <summary>
		/// Add a handler that can process incoming OSC messages. Whenever we receive an OSC message that includes the UserParameter’s address, the handler
		/// will be run. Returns a new handler that wraps the old one and adds extra functionality (eg inverting boolean values before running the callback).
		/// </summary>
		public void AddHandlerForParameter(DeviceParameterId id, OscAddressCallback.Callback handler, out OscAddressCallback.Callback handlerWithTranslation, int? channelNumber = null)
		{
			handlerWithTranslation = null;

			OscParameterSettings settings;
			lock (m_lock)
			{
				if (!m_parameterSettingsByIds.TryGetValue(key: id, out settings) || settings == null)
				{
					if (!m_hotThrottler.ShouldThrottle())
					{
						TraceSource.TraceEvent(TraceEventType.Verbose, 0, "No parameter of ID {0} is registered.", id);
					}
					return;
				}
			}

			var fullAddress = GetFullAddress(id, channelNumber, out string aliasAddress);

			if (string.IsNullOrEmpty(fullAddress))
			{
				TraceSource.TraceEvent(TraceEventType.Error, 0, "Tried to add an OSC handler for a null or empty address at parameter {0}.", id);
			}

			// The wrapper captures the settings present now. AddParameterSettings removes this
			// id's callbacks before replacing its settings, so handlers must be added again
			// afterwards. Callers must pass this wrapper, not handler, to
			// RemoveHandlerForParameter, because the wrapper is what goes into the registry.
			handlerWithTranslation = message =>
			{
				var numberOfArgs = message.ToArray().Length;
				if (settings is ITranslatable translatedSettings)
				{
					var outputArguments = new object[numberOfArgs];
					for (var i = 0; i < numberOfArgs; i++)
					{
						// Every argument is reverse-translated with the same settings, whatever
						// its position in the message.
						translatedSettings.ReverseTranslateValue(message[i], out var outputArgument);
						outputArguments[i] = outputArgument;
					}
					handler(new OscMessage(address: message.Address, outputArguments));
				}
				else
				{
					handler(message);
				}
			};

			lock (m_lock)
			{
				if (m_oscCallbackRegistry.Add(id, fullAddress, handlerWithTranslation, out var newAddressCallback))
				{
					RegisterHandler(fullAddress, newAddressCallback);
				}

				if (aliasAddress != null && m_oscCallbackRegistry.Add(id, aliasAddress, handlerWithTranslation, out var aliasAddressCallback))
				{
					RegisterHandler(aliasAddress, aliasAddressCallback);
				}
			}
		}

		private void ReAddHandlerForParameter(DeviceParameterId id, OscAddressCallback.Callback handler, string fullAddress)
		{
			OscAddressCallback callback;

			lock (m_lock)
			{
				if (!m_oscCallbackRegistry.Add(id, fullAddress, handler, out callback))
				{
					return;
				}
			}

			RegisterHandler(fullAddress, callback);
		}

		/// <summary>
		/// Removes an OSC message handler.
		/// </summary>
		/// <param name="id"></param>
		/// <param name="handler"></param>
		/// <param name="address">Optional parameter that allows you to retrieve the handler for an explicit address without having to specify the parameter ID.</param>
		/// <param name="channelNumber"></param>
		public bool RemoveHandlerForParameter(DeviceParameterId id, OscAddressCallback.Callback handler, int? channelNumber = null, string address = null)
		{
			var fullAddress = GetFullAddress(id, channelNumber, out string aliasAddress);

			if (address != null)
			{
				fullAddress = address;
			}
			else if (fullAddress == null)
			{
				return false;
			}

			lock (m_lock)
			{
				// When we're removing a callback for a specific parameter, we should also remove its alias-address callback, if it has one.
				if (aliasAddress != null)
				{
					m_oscCallbackRegistry.TryRemove(id, aliasAddress, handler);
				}

				return m_oscCallbackRegistry.TryRemove(id, fullAddress, handler);
			}
		}

		/// <summary>
		/// Allows you to register handlers for OSC messages of a different address, based on a parameter Id
		/// that you already have registered. Useful for controller parameters that respond to both
		/// changes AND hover events, where hover events are sent to a different address but still
		/// correspond to the same parameter. It's also good for handlers that respond to values being
		/// requested.
		/// </summary>
		public void AddGetterHandlerForParameter(Func<string, string> getAddressModifier,
			DeviceParameterId id, OscAddressCallback.Callback handler, int? channelNumber = null)
		{
			var fullAddress = GetFullAddress(id, channelNumber, out string aliasAddress);
			// When id has no settings, fullAddress is null, so getAddressModifier must accept
			// null.
			var modifiedFullAddress = getAddressModifier.Invoke(fullAddress);

			lock (m_lock)
			{
				if (m_oscCallbackRegistry.Add(id, modifiedFullAddress, handler, out var callback))
				{
					RegisterHandler(modifiedFullAddress, callback);
				}

				if (aliasAddress != null)
				{
					var modifiedAliasAddress = getAddressModifier.Invoke(aliasAddress);

					if (modifiedAliasAddress != null
					    && m_oscCallbackRegistry.Add(id, modifiedAliasAddress, handler, out var aliasCallback))
					{
						RegisterHandler(modifiedAliasAddress, aliasCallback);
					}
				}
			}
		}

		public void RemoveGetterHandlerForParameter(Func<string, string> getAddressModifier,
			DeviceParameterId id, OscAddressCallback.Callback handler, int? channelNumber = null)
		{
			var fullAddress = GetFullAddress(id, channelNumber, out string aliasAddress);

			if (fullAddress == null)
			{
				return;
			}

			// Pass the same modifier used in AddGetterHandlerForParameter, or the modified
			// addresses won't match the registered ones.
			var modifiedFullAddress = getAddressModifier.Invoke(fullAddress);
			if (modifiedFullAddress != null)
			{
				RemoveHandlerForParameter(id, handler, address: modifiedFullAddress);
			}

			if (aliasAddress != null)
			{
				var modifiedAliasAddress = getAddressModifier.Invoke(aliasAddress);
				if (modifiedAliasAddress != null)
				{
					RemoveHandlerForParameter(id, handler, address: modifiedAliasAddress);
				}
			}
		}

		private void StopHandlingParameter(DeviceParameterId id)
		{
			Dictionary<string, OscAddressCallback> callbacksByAddress;

			lock (m_lock)
			{
				if (!m_oscCallbackRegistry.TryGetCallbacks(id, out callbacksByAddress))
				{
					return;
				}
				// Settings are removed only when the id had callbacks; an id with settings but no
				// callbacks returns above with its settings kept.
				m_parameterSettingsByIds.Remove(id);
				m_oscCallbackRegistry.TryRemove(id);
			}

			// Listener handlers are unregistered outside the lock, from the snapshot taken under
			// it.
			foreach (var kvp in callbacksByAddress)
			{
				RemoveHandlerForOscAddress(oscAddress: kvp.Key, callback: kvp.Value);
			}
		}

		/// <summary>
		/// Returns the address registered for a given parameter ID.
		/// </summary>
		public bool TryGetAddress(DeviceParameterId id, out string address)
		{
			lock (m_lock)
			{
				if (!m_parameterSettingsByIds.TryGetValue(id, out var settings))
				{
					address = null;
					return false;
				}

				// This returns the raw settings address, without the prefix or channel number that
				// GetFullAddress adds.
				address = settings.Address;
			}

			return true;
		}

		internal HashSet<string> GetAllHandledAddresses()
		{
			return m_oscCallbackRegistry.GetAllRegisteredAddresses();
		}

		protected override void HandleListenerRestarted()
		{
			ReregisterCallbacks();
			base.HandleListenerRestarted();
		}

		private void ReregisterCallbacks()
		{
			lock (m_lock)
			{
				// The snapshot must be taken before Clear below, since Clear empties the registry this
				// loop reads from.
				var copiedRegistry = m_oscCallbackRegistry?.GetCopy();

				if (copiedRegistry == null || m_parameterSettingsByIds == null)
				{
					return;
				}

				m_oscCallbackRegistry.Clear();

				// Only ids that still have settings get their callbacks back; callbacks for any
				// other id are dropped here.
				foreach (var parameterIdKeyValuePair in m_parameterSettingsByIds)
				{
					var parameterId = parameterIdKeyValuePair.Key;

					if (copiedRegistry.TryGetCallbacks(parameterId, out var callbacksByAddress))
					{
						foreach (var callbacksByAddressKvp in callbacksByAddress)
						{
							foreach (var callback in callbacksByAddressKvp.Value
								.CallbacksCopy.WhereNotNull())
							{
								// This call takes m_lock again while it is held here, which works
								// because Monitor locks are re-entrant on the same thread.
								ReAddHandlerForParameter(parameterId, callback,
									callbacksByAddressKvp.Key);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Given an ID and channel number, returns a full OSC address with all the prefixes added.
		/// </summary>
		/// <param name="id"></param>
		/// <param name="channelNumber"></param>
		/// <param name="aliasAddress">An alias address that reads to the same parameter, if one exists.</param>
		private string GetFullAddress(DeviceParameterId id, int? channelNumber, out string aliasAddress)
		{
			lock (m_lock)
			{
				aliasAddress = null;
				OscParameterSettings settings;

				if (!m_parameterSettingsByIds.TryGetValue(key: id, out settings) || settings == null)
				{
					TraceSource.TraceEvent(TraceEventType.Verbose, 0, "No parameter of ID {0} is registered.", id);
					return null;
				}

				var addressPrefix = AddressPrefix ?? string.Empty;
				var address = settings.Address;

				// The alias is only produced when a channel number is given and a placeholder is
				// set. Otherwise aliasAddress stays null and the placeholder stays in the address.
				// Example: prefix "/mix", Address "/ch/#/fader", placeholder "#", channel 3 gives
				// "/mix/ch/3/fader".
				if (channelNumber != null && ChannelNumberPlaceholder != null)
				{
					address = OscAddressHelpers.InsertChannelNumber(address, ChannelNumberPlaceholder, channelNumber.Value);

					if (settings.AliasAddress != null)
					{
						aliasAddress = $"{addressPrefix}{OscAddressHelpers.InsertChannelNumber(settings.AliasAddress, ChannelNumberPlaceholder, channelNumber.Value)}";
					}
				}

				return $"{addressPrefix}{address}";
			}
		}

		private static bool ArgumentIsValid(OscParameterSettings settings, object argument)
		{
			return settings.ArgumentIsValid(argument);
		}
	}
}
