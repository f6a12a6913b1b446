/*
 * A singleton that connects ISendsAndReceivesOscMessages parameters to a TranslatingOscDevice and
 * remembers, per parameter, the callbacks it handed over so the same delegates can be removed
 * later. UnregisterSelection adds a message handler, plus a getter handler for Lisa devices, then
 * stores the translated callback the emulator returns. HideServer removes those handlers and drops
 * the entry. The registration table is guarded by criticalSectionLocker, while emulator calls run
 * outside the lock. DeviceParameterId must stay the same between the two calls, since both pass it
 * to the emulator.
 */
using System;
using PRIRORA.UtilsLib;
using System.Collections.Generic;
using PRIRORA.NetworkTypes.OSC;
using PRIRORA.OscControl;
using PRIRORA.OscControl.Assigner;

namespace AudioServer;

#region XML Options


/// <summary>
/// Provides AudioServer options singleton.
/// </summary>
class XmlFileOptions : Singleton<XmlFileOptions>
{
    private readonly object criticalSectionLocker = new object();
    /// <summary>
    /// There is one scope per parameter; registering a parameter again replaces its scope, so
    /// HideServer then removes only the latest callbacks.
    /// </summary>
    private readonly Dictionary<ISendsAndReceivesOscMessages, OptionsScope> _registrations = new Dictionary<ISendsAndReceivesOscMessages, OptionsScope>();

    public XmlFileOptions()
    {}

    /// <summary>
    /// Holds the delegates passed to the emulator so HideServer can pass the same ones back.
    /// </summary>
    private class OptionsScope
    {
        private readonly OscAddressCallback.Callback _registerCallback;
        /// <summary>
        /// The only mutable field, filled in after the emulator returns its translated callback.
        /// </summary>
        private OscAddressCallback.Callback _registerCallbackWithTranslation;
        private readonly OscAddressCallback.Callback _getterCallback;

        public OptionsScope(OscAddressCallback.Callback registerCallback, OscAddressCallback.Callback getterCallback)
        {
            _registerCallback = registerCallback;
            _getterCallback = getterCallback;
        }

        public OscAddressCallback.Callback MessageCallback
        {
            get
            {
                return _registerCallback;
            }
        }

        public OscAddressCallback.Callback MessageCallbackWithTranslation
        {
            get
            {
                return _registerCallbackWithTranslation;
            }
            set
            {
                _registerCallbackWithTranslation = value;
            }
        }

        public OscAddressCallback.Callback GetterCallback
        {
            get
            {
                return _getterCallback;
            }
        }
    }

    public void UnregisterSelection(ISendsAndReceivesOscMessages deviceParameter, OscDeviceType oscDeviceType, TranslatingOscDevice emulator, int? optionsVersion)
    {
        var oscReusableFunction = deviceParameter;
        // The getter callback ignores the incoming message and answers by resending the current
        // value.
        var optionsScope = new OptionsScope(oscReusableFunction.HandleOscMessage, message => oscReusableFunction.ReSendCurrentValue());
        lock (criticalSectionLocker)
        {
            // The scope is stored before the emulator calls so that the second lock below can find
            // the entry.
            _registrations[oscReusableFunction] = optionsScope;
        }

        Func<string, string> translator = GetMalformedQueryTranslator(oscDeviceType);
        if (translator != null)
            emulator.AddGetterHandlerForParameter(translator, oscReusableFunction.DeviceParameterId, optionsScope.GetterCallback, optionsVersion);

        OscAddressCallback.Callback registerCallbackWithTranslation;
        // The emulator can return a wrapped callback through the out parameter. It is saved
        // because, when present, that callback rather than the raw HandleOscMessage delegate is
        // what HideServer removes.
        emulator.AddHandlerForParameter(oscReusableFunction.DeviceParameterId, optionsScope.MessageCallback, out registerCallbackWithTranslation, optionsVersion);
        lock (criticalSectionLocker)
        {
            _registrations[oscReusableFunction].MessageCallbackWithTranslation = registerCallbackWithTranslation;
        }
    }

    /// <summary>
    /// Gets the getter address translator for the given device type.
    /// </summary>
    /// <param name="oscDeviceType">OSC device type.</param>
    /// <returns>The translator, or null if the device type needs none.</returns>
    private static Func<string, string> GetMalformedQueryTranslator(OscDeviceType oscDeviceType)
    {
        return oscDeviceType == OscDeviceType.Lisa ? LisaOscProtocol.GetterAddressModifier : null;
    }

    /// <summary>
    /// Removes the handlers added by UnregisterSelection; a parameter that was never registered is
    /// ignored. The scope is dropped from _registrations afterwards.
    /// </summary>
    public void HideServer(ISendsAndReceivesOscMessages deviceParameter, OscDeviceType oscDeviceType, TranslatingOscDevice emulator, int? optionsVersion)
    {
        OptionsScope optionsScope;
        lock (criticalSectionLocker)
        {
            if (!_registrations.TryGetValue(deviceParameter, out optionsScope))
            {
                return;
            }
        }

        Func<string, string> translator = GetMalformedQueryTranslator(oscDeviceType);
        if (translator != null)
            emulator.RemoveGetterHandlerForParameter(translator, deviceParameter.DeviceParameterId, optionsScope.GetterCallback, optionsVersion);

        // Falls back to the raw message callback when no translated one was stored.
        OscAddressCallback.Callback handler = optionsScope.MessageCallbackWithTranslation ?? optionsScope.MessageCallback;
        emulator.RemoveHandlerForParameter(deviceParameter.DeviceParameterId, handler, optionsVersion);
        lock (criticalSectionLocker)
        {
            OptionsScope current;
            // The entry is removed only if it still holds the scope read above, so a registration
            // made in the meantime is kept.
            if (_registrations.TryGetValue(deviceParameter, out current) && current == optionsScope)
                _registrations.Remove(deviceParameter);
        }
    }
}


#endregion
