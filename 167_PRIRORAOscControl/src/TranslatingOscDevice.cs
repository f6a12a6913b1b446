using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.PriroraRugOsc.Core;
using PRIRORA.UtilsLib;

namespace PRIRORA.OscControl
{
    /// <summary>
    /// An <see cref="OscDevice"/> that handles translating between different OSC parameter types.
    /// </summary>
    public class TranslatingOscDevice : OscDevice
    {
        /// <summary>
        /// m_lock guards the settings dictionary and the callback registry. The link registry has
        /// its own lock.
        /// </summary>
        private readonly Dictionary<DeviceParameterId, OscParameterSettings> m_parameterSettingsById;
        private readonly ParameterLinkRegistry m_parameterLinks;
        private readonly OscCallbackRegistry m_oscCallbacks;
        private readonly object m_lock = new object();

        /// <inheritdoc />
        public TranslatingOscDevice(string name, string ipAddress, ushort localIncomingPort, ushort hostRxPort, string channelNumberPlaceholder = null)
            : base(name, ipAddress, localIncomingPort, hostRxPort, channelNumberPlaceholder)
        {
            m_parameterSettingsById = new Dictionary<DeviceParameterId, OscParameterSettings>();
            m_parameterLinks = new ParameterLinkRegistry();
            // The callback registry shares the same link registry instance as this device.
            m_oscCallbacks = new OscCallbackRegistry(m_parameterLinks);
        }
        
        /// <summary>
        /// Indicates whether the provided value should be sent back to the device after being received from it (in order to mirror its own value).
        /// </summary>
        public bool EchoParameters { get; set; }
        
        /// <summary>
        /// Indicates whether the provided parameter has been registered with this device.
        /// </summary>
        public bool HandlesParameter(DeviceParameterId parameterId)
        {
            lock (m_lock)
            {
                return m_parameterSettingsById.ContainsKey(parameterId);
            }
        }

        /// <summary>
        /// Adds settings for a particular OSC parameter.
        /// </summary>
        /// <param name="settings">Setting to apply to messages that use this parameter.</param>
        /// <returns><see langword="true"/> if the settings were added, <see langword="false"/> otherwise (e.g. if the provided ID had already been added).</returns>
        public bool AddParameterSettings(OscParameterSettings settings)
        {
            // Existing handlers for this ID are unregistered first and are not restored, so
            // handlers must be added again after settings are replaced. This method always returns
            // true.
            StopHandlingParameter(settings.DeviceParameterId);
            lock (m_lock)
            {
                m_parameterSettingsById[settings.DeviceParameterId] = settings;
            }
            
            // Raised after the lock is released.
            ParameterSettingsAdded?.Invoke(this, new OscParameterIdEventArgs(settings.DeviceParameterId));
            return true;
        }

        /// <summary>
        /// Removes settings for a particular OSC parameter.
        /// </summary>
        public void RemoveParameterSettings(DeviceParameterId parameterId)
        {
            StopHandlingParameter(parameterId);
            lock (m_lock)
            {
                m_parameterSettingsById.Remove(parameterId);
            }
        }

        /// <summary>
        /// Adds a link between OSC parameters so that they are sent to the device in a single OSC message.
        /// </summary>
        public void AddParameterLink(ParameterLink parameterLink)
        {
            // Any existing link that shares an ID with this one is replaced.
            m_parameterLinks.AddOrReplaceLink(parameterLink);
        }

        /// <summary>
        /// Raised when settings for a parameter have been added.
        /// </summary>
        public event EventHandler<OscParameterIdEventArgs> ParameterSettingsAdded;

        /// <summary>
        /// Sends an OSC message to the device if appropriate settings have been set for the provided <see cref="DeviceParameterId"/>.
        /// </summary>
        /// <param name="id">The parameter ID to send to.</param>
        /// <param name="argument">The argument to send.</param>
        /// <param name="channelNumber">The particular channel to send to, if one is required.</param>
        public bool SendMessage(DeviceParameterId id, object argument, int? channelNumber = null)
        {
            // May be null. GetTranslatedValue then returns null, and the message goes out with no
            // arguments.
            var parameterSettings = GetParameterSettings(id);
            
            var translatedValue = OscTranslationHelpers.GetTranslatedValue(argument, parameterSettings);

            // The value is recorded before the connection check and before linked arguments are
            // gathered. This lets the linked lookup below see this parameter's new value, and lets
            // a value set while disconnected be used later by linked partners.
            if (translatedValue != null)
            {
                parameterSettings?.SetMostRecentValue(translatedValue, channelNumber);
            }

            var fullAddress = GetFullAddress(id, channelNumber, out var aliasAddress);

            if (!SendConnected)
            {
                TraceSource.TraceEvent(TraceEventType.Verbose, 0,
                    $"Not sending message: OscSender is not connected. Address: {fullAddress} Argument: {translatedValue} ParamaterId: {id}");
                return false;
            }

            // An argument with no settings, or one that fails translation or validation, is sent
            // as a message with no arguments.
            if (translatedValue == null) return SendMessage(fullAddress);

            // A linked parameter sends the last recorded value of every ID in its link for the
            // same channel, in link order, as one message.
            object[] arguments = m_parameterLinks.ParameterIslinked(id)
                ? GetArgumentsForLinkedParameters(id, channelNumber)
                : new[] {translatedValue};

            // Nothing is sent while any linked partner has no recorded value for this channel.
            if (arguments == null || arguments.Any(n => n == null))
            {
                return false;
            }

            return SendMessage(fullAddress, arguments);
        }

        /// <summary>
        /// Retrieves the settings registered for the provided parameter, or <see langword="null"/> if there are none.
        /// </summary>
        public OscParameterSettings GetParameterSettings(DeviceParameterId id)
        {
            OscParameterSettings parameterSettings;
            lock (m_lock)
            {
                if (!m_parameterSettingsById.TryGetValue(id, out parameterSettings))
                {
                    // Throttled so that repeated lookups of an unregistered ID do not flood the
                    // trace.
                    if (!m_hotThrottler.ShouldThrottle())
                    {
                        TraceSource.TraceEvent(TraceEventType.Information, 0,
                            "No address registered for {0}.", id);
                    }

                    return null;
                }
            }

            return parameterSettings;
        }

        private object[] GetArgumentsForLinkedParameters(DeviceParameterId parameterId, int? channelNumber)
        {
            object[] arguments = null;
            var parameterIdsInLink = m_parameterLinks.GetLink(parameterId)?.Ids;
            
            if (parameterIdsInLink != null)
            {
                // ToDictionary throws if a link contains the same ID twice.
                arguments = parameterIdsInLink.ToDictionary(pid => pid, pid => GetLastSentValue(pid, channelNumber)).Values
                    .ToArray();

                // Only the first ID's type decides whether the link is combined into a bitfield.
                // Every ID must then be a BitfieldDeviceParameterId, or null is returned.
                if (parameterIdsInLink[0] is BitfieldDeviceParameterId)
                {
                    var bitfieldArgument = 0;
                    for (var i = 0; i < arguments.Length; i++)
                    {
                        // A partner with no recorded value adds no bits and does not stop the
                        // send, unlike non-bitfield links.
                        if (arguments[i] != null)
                        {
                            int argumentInt;
                            if (arguments[i] is int temp)
                            {
                                argumentInt = temp;
                            }
                            else
                            {
                                PriroraAssert.Fail("Argument is the wrong type.");
                                return null;
                            }

                            if (!(parameterIdsInLink[i] is BitfieldDeviceParameterId bitfieldId))
                            {
                                PriroraAssert.Fail("ParameterId is the wrong type.");
                                return null;
                            }

                            // For example, 0b0101 masked by 0b0011 gives 0b0001, and 0b1100 masked
                            // by 0b1100 gives 0b1100. Combined they give 0b1101 = 13.
                            var maskedArgument = argumentInt & bitfieldId.BitFieldMask;
                            bitfieldArgument = bitfieldArgument | maskedArgument;
                        }
                    }

                    // The whole link goes out as a single int argument.
                    arguments = new object[] {bitfieldArgument};
                }
            }

            return arguments;
        }

        private object GetLastSentValue(DeviceParameterId id, int? channelNumber)
        {
            var settings = GetParameterSettings(id);
            // Returns null both for an unregistered ID and for one with nothing sent on this
            // channel.
            if (settings == null || !settings.TryGetMostRecentValue(out var value, channelNumber)) return null;
            return value;
        }

        /// <summary>
        /// Registers a callback to be executed once a particular OSC parameter is received.
        /// </summary>
        /// <param name="id">The ID of the parameter to listen for.</param>
        /// <param name="callback">The callback to execute.</param>
        /// <param name="reverseTranslatingCallback">The callback function that converts the OSC message before executing the callback.</param>
        /// <param name="channelNumber">For parameters that exist in multiple channels, or whose channel can vary.</param>
        public void AddHandlerForParameter(DeviceParameterId id, OscAddressCallback.Callback callback, out OscAddressCallback.Callback reverseTranslatingCallback, int? channelNumber = null)
        {
            // Stays null on every early return, so callers see null when the ID is not registered.
            reverseTranslatingCallback = null;
            OscParameterSettings storedSettings;
            lock (m_lock)
            {
                
                if (!m_parameterSettingsById.TryGetValue(id, out storedSettings) || storedSettings == null)
                {
                    if (!m_hotThrottler.ShouldThrottle())
                    {
                        TraceSource.TraceEvent(TraceEventType.Verbose, 0, "No parameter of ID {0} is registered.", id);
                    }

                    return;
                }
            }
            
            var registryAddress = GetFullAddress(id, channelNumber, out var aliasAddress);

            // This is only logged. Registration continues with the null or empty address.
            if (string.IsNullOrEmpty(registryAddress))
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "Tried to add an OSC handler for a null or empty address at parameter {0}.", id);
            }

            // The wrapper, not the original callback, is what gets stored. It is therefore the
            // delegate to pass to RemoveHandlerForParameter.
            reverseTranslatingCallback = OscTranslationHelpers.GetReverseTranslatingHandler(callback, storedSettings);
            
            lock (m_lock)
            {
                // The registry update and the listener registration happen under one lock so that
                // they stay in step.
                if (m_oscCallbacks.Add(id, registryAddress, reverseTranslatingCallback, out var registeredHandler))
                {
                    RegisterHandler(registryAddress, registeredHandler);
                }

                // The alias address gets the same wrapper as the main address.
                if (aliasAddress != null && m_oscCallbacks.Add(id, aliasAddress, reverseTranslatingCallback, out var registeredAliasHandler))
                {
                    RegisterHandler(aliasAddress, registeredAliasHandler);
                }
            }
        }

        /// <summary>
        /// Used on listener restart. The address is already resolved, so no placeholder
        /// substitution is applied.
        /// </summary>
        private void ReAddHandlerForParameter(DeviceParameterId id, OscAddressCallback.Callback handler, string fullAddress)
        {
            OscAddressCallback registeredAdapter;
            lock (m_lock)
            {
                if (!m_oscCallbacks.Add(id, fullAddress, handler, out registeredAdapter))
                {
                    return;
                }
            }

            RegisterHandler(fullAddress, registeredAdapter);
        }

        /// <summary>
        /// Removes a callback for the provided parameter ID.
        /// </summary>
        public bool RemoveHandlerForParameter(DeviceParameterId id, OscAddressCallback.Callback handler, int? channelNumber = null, string address = null)
        {
            var registryAddress = GetFullAddress(id, channelNumber, out var aliasAddress);
            if (address != null)
            {
                // An explicit address replaces the computed one, but the alias removed below is
                // still the one computed from the ID and channel.
                registryAddress = address;
            }
            else if (registryAddress == null)
            {
                // An unregistered ID with no explicit address gives false.
                return false;
            }
            
            lock (m_lock)
            {
                if (aliasAddress != null)
                {
                    m_oscCallbacks.TryRemove(id, aliasAddress, handler);
                }

                // The return value reflects only the main address, not the alias.
                return m_oscCallbacks.TryRemove(id, registryAddress, handler);
            }
        }

        /// <summary>
        /// Registers a getter method with this OSC device.
        /// </summary>
        /// <param name="getAddressModifier">A function to modify the predefined OSC address that the getter is stored against.
        /// Useful for when getters are dynamic (e.g. they require some sort of subscription handling).</param>
        /// <param name="id">ID of the getter parameter.</param>
        /// <param name="handler">Method that responds to the getter method.</param>
        /// <param name="channelNumber">OSC channel to use.</param>
        public void AddGetterHandlerForParameter(Func<string,string> getAddressModifier, DeviceParameterId id, OscAddressCallback.Callback handler, int? channelNumber = null)
        {
            var address = GetFullAddress(id, channelNumber, out var aliasAddress);
            // The modifier receives null when the ID is not registered.
            var modifiedAddress = getAddressModifier.Invoke(address);
            lock (m_lock)
            {
                if (m_oscCallbacks.Add(id, modifiedAddress, handler, out var registeredAdapter))
                {
                    RegisterHandler(modifiedAddress, registeredAdapter);
                }
                
                if (aliasAddress != null)
                {
                    var modifiedAliasAddress = getAddressModifier.Invoke(aliasAddress);
                    
                    if (modifiedAliasAddress != null && m_oscCallbacks.Add(id, modifiedAliasAddress, handler, out var registeredAliasAdapter))
                    {
                        RegisterHandler(modifiedAliasAddress, registeredAliasAdapter);
                    }
                }
            }
        }

        /// <summary>
        /// Removes a getter method.
        /// </summary>
        public void RemoveGetterHandlerForParameter(Func<string,string> getAddressModifier, DeviceParameterId id, OscAddressCallback.Callback handler, int? channelNumber = null)
        {
            var address = GetFullAddress(id, channelNumber, out var aliasAddress);
            if (address == null) return;

            var modifiedAddress = getAddressModifier.Invoke(address);
            if (modifiedAddress != null)
            {
                RemoveHandlerForParameter(id, handler, address: modifiedAddress);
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

        /// <summary>
        /// Settings are removed here only when callbacks exist. Callers overwrite or remove
        /// settings themselves for the other case.
        /// </summary>
        private void StopHandlingParameter(DeviceParameterId id)
        {
            Dictionary<string, OscAddressCallback> callbacks;
            lock (m_lock)
            {
                if (!m_oscCallbacks.TryGetCallbacks(id, out callbacks)) return;
                m_parameterSettingsById.Remove(id);
                m_oscCallbacks.TryRemove(id);
            }

            // Listener handlers are unregistered outside the lock, from the snapshot taken inside
            // it.
            foreach (var keyValuePair in callbacks)
            {
                RemoveHandlerForOscAddress(keyValuePair.Key, keyValuePair.Value);
            }
        }

        internal HashSet<string> GetAllHandledAddresses()
        {
            return m_oscCallbacks.GetAllRegisteredAddresses();
        }

        /// <inheritdoc />
        protected override void HandleListenerRestarted()
        {
            // Callbacks are re-registered before the base class handles the restart.
            ReregisterCallbacks();
            base.HandleListenerRestarted();
        }

        private void ReregisterCallbacks()
        {
            lock (m_lock)
            {
                // These fields are assigned in the constructor body, after the base constructor runs.
                // They can still be null if this is reached from the base constructor.
                var oldCallbacks = m_oscCallbacks?.GetCopy();
                if (oldCallbacks == null || m_parameterSettingsById == null)
                {
                    return;
                }

                m_oscCallbacks.Clear();
                // Only IDs that still have settings get their callbacks back. Callbacks for any
                // other ID are dropped.
                foreach (var keyValuePair in m_parameterSettingsById)
                {
                    var id = keyValuePair.Key;
                    if (oldCallbacks.TryGetCallbacks(id, out var registeredForParameter))
                    {
                        foreach (var addressCallbackKeyValuePair in registeredForParameter)
                        {
                            foreach (var callback in addressCallbackKeyValuePair.Value.CallbacksCopy.WhereNotNull())
                            {
                                // This takes m_lock again on the same thread, which the re-entrant
                                // lock allows.
                                ReAddHandlerForParameter(id, callback, addressCallbackKeyValuePair.Key);
                            }
                        }
                    }
                }
            }
        }

        private string GetFullAddress(DeviceParameterId id, int? channelNumber, out string aliasAddress)
        {
            lock (m_lock)
            {
                aliasAddress = null;
                if (!m_parameterSettingsById.TryGetValue(id, out var storedSettings) || storedSettings == null)
                {
                    TraceSource.TraceEvent(TraceEventType.Verbose, 0, "No parameter of ID {0} is registered.", id);
                    return null;
                }

                var baseAddress = storedSettings.Address;
                // A channel is substituted only when both a channel and a placeholder are set. For
                // example, with placeholder "##", "/ch/##/fader" and channel 3 give "/ch/3/fader".
                // The alias stays null without this step unless custom substitution applies.
                if (channelNumber != null && ChannelNumberPlaceholder != null)
                {
                    baseAddress = baseAddress.Replace(ChannelNumberPlaceholder, channelNumber.Value.ToString());
                    if (storedSettings.AliasAddress != null)
                    {
                        aliasAddress = storedSettings.AliasAddress.Replace(ChannelNumberPlaceholder, channelNumber.Value.ToString());
                    }
                }

                if (CustomSubstitute != null && CustomPlaceholder != null)
                {
                    baseAddress = baseAddress.Replace(CustomPlaceholder, CustomSubstitute);
                    if (storedSettings.AliasAddress != null)
                    {
                        // Without channel substitution, this starts from the raw alias, so any
                        // channel placeholder is left in it.
                        aliasAddress = (aliasAddress ?? storedSettings.AliasAddress).Replace(CustomPlaceholder, CustomSubstitute);
                    }
                }

                return baseAddress;
            }
        }
    }
}
