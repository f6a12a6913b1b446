/*
 * Keeps the editable settings of one OSC device slot, identified by DeviceIndex, and keeps them in
 * step with shared per-index assigner functions and a TranslatingOscDevice. The constructor fills
 * values from its arguments or from the protocol defaults, subscribes to the functions for that
 * index and pushes the initial values to their displays. Each ValueChanged handler stores the new
 * value and raises a change event. It then either makes the first build attempt or forwards the
 * value to the device that is already built. TryBuildDevice reuses or creates the device,
 * registers it and lets the protocol preconfigure addresses. TearDown undoes the subscriptions and
 * the registration.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.OSC;
using PRIRORA.OscControl.Assigner.Functions;
using PRIRORA.OscControl.Assigner.GenericFunctions;
using PRIRORA.UtilsLib;

namespace PRIRORA.OscControl.Assigner
{
    public class OscDeviceSettings
    {
        /// <summary>
        /// Given to the device as its channel number placeholder in both build paths of
        /// TryBuildDevice.
        /// </summary>
        public const string ChannelPlaceHolder = "*";

        /// <summary>
        /// Used in place of a null port before the ushort cast in TryBuildDevice. It is one above
        /// the largest UDP port, so in an unchecked context the cast wraps it to 0.
        /// </summary>
        private const int UnsetPort = 65536;

        private readonly OscDeviceFunctions m_oscDeviceFunctions;

        /// <summary>
        /// Set once TryBuildDevice gets past its guard. The handlers read it to choose between a
        /// first build attempt and forwarding the value to Device.
        /// </summary>
        private bool m_deviceBuilt;

        private readonly OscDeviceNameFunction m_nameFunction;
        private readonly OscDeviceIpAddressFunction m_ipAddressFunction;
        private readonly UdpPortAssignerFunction m_incomingPortFunction;
        private readonly UdpPortAssignerFunction m_hostRxPortFunction;
        private readonly ParameterEchoFunction m_parameterEchoFunction;
        private readonly OscDeviceEnabledFunction m_deviceEnabledFunction;

        /// <summary>
        /// Supplies default values, readonly flags, the echo behaviour, the device type and the
        /// address preconfiguration for this device.
        /// </summary>
        protected readonly IOscProtocol m_oscProtocol;

        public OscDeviceSettings(
            int deviceIndex,
            int deviceDisplayIndex,
            string deviceName, 
            IOscProtocol oscProtocol, 
            int? incomingPort = null, 
            int? hostRxPort = null,
            bool echoParameters = true,
            bool enabled = false,
            string ipAddress = null)
        {
            DeviceIndex = deviceIndex;
            DeviceDisplayIndex = deviceDisplayIndex;

            Name = deviceName ?? oscProtocol.DefaultName;
            IncomingPort = incomingPort ?? oscProtocol.DefaultIncomingPort;
            HostRxPort = hostRxPort ?? oscProtocol.DefaultHostRxPort;
            IpAddress = ipAddress ?? string.Empty;

            // Must be assigned before TrySetEchoParametersState, which reads
            // ParameterEchoBehaviour. At that point m_parameterEchoFunction and Device are still
            // null, so that method's null checks skip the display and device updates; the display
            // is refreshed further down instead.
            m_oscProtocol = oscProtocol;
            
            Enabled = enabled;
            TrySetEchoParametersState(echoParameters);

            // The function holder is shared across all settings instances. EnsureFunctionsAreBuilt
            // must run for this index before the getters below look up its functions.
            m_oscDeviceFunctions = Singleton<OscDeviceFunctions>.Instance;
            m_oscDeviceFunctions.EnsureFunctionsAreBuilt(DeviceIndex);

            m_nameFunction = m_oscDeviceFunctions.GetNameFunction(DeviceIndex);
            m_ipAddressFunction = m_oscDeviceFunctions.GetIpAddressFunction(DeviceIndex);
            m_incomingPortFunction = m_oscDeviceFunctions.GetPortFunction(OscDeviceFunctions.IncomingPortFunctionName, DeviceIndex);
            m_hostRxPortFunction = m_oscDeviceFunctions.GetPortFunction(OscDeviceFunctions.HostRxPortFunctionName, DeviceIndex);
            m_parameterEchoFunction = m_oscDeviceFunctions.GetParameterEchoFunction(DeviceIndex);
            m_deviceEnabledFunction = m_oscDeviceFunctions.GetDeviceEnabledFunction(DeviceIndex);

            // These subscriptions tie the shared functions to this instance until TearDown removes
            // them.
            m_nameFunction.ValueChanged += NameFunctionHandler;
            m_ipAddressFunction.ValueChanged += IpAddressFunctionHandler;
            m_incomingPortFunction.ValueChanged += IncomingPortFunctionHandler;
            m_hostRxPortFunction.ValueChanged += HostRxPortFunctionHandler;
            m_parameterEchoFunction.ValueChanged += ParameterEchoFunctionInputHandler;
            m_deviceEnabledFunction.ValueChanged += DeviceEnabledFunctionHandler;

            // Null values are shown as an empty text or as port 0. The stored properties stay
            // null.
            m_nameFunction.SendToDisplays(new TextValueEventArgs(Name ?? string.Empty));
            m_ipAddressFunction.SendToDisplays(new TextValueEventArgs(IpAddress ?? string.Empty));
            m_incomingPortFunction.SendToDisplays(new IntValueEventArgs(IncomingPort ?? 0));
            m_hostRxPortFunction.SendToDisplays(new IntValueEventArgs(HostRxPort ?? 0));

            m_parameterEchoFunction.UpdateDisplays(ShouldEchoParameters);
            m_deviceEnabledFunction.UpdateDisplays(Enabled);

            // Marks the port and name inputs invalid wherever the protocol makes them readonly.
            ConfigureInputOutputValidity();
        }

        public event EventHandler NameChanged;
        public event EventHandler IpAddressChanged;
        public event EventHandler IncomingPortChanged;
        public event EventHandler HostRxPortChanged;
        public event EventHandler DeviceEnabledChanged;

        public int DeviceIndex { get; }
        public int DeviceDisplayIndex { get; }

        /// <summary>
        /// Null until TryBuildDevice runs, which is why the handlers and UpdateLocalIpAddress use
        /// null checks.
        /// </summary>
        protected internal TranslatingOscDevice Device { get; set; }

        public OscDeviceType DeviceType => m_oscProtocol.DeviceType;

        public string Name { get; private set; }
        public string IpAddress { get; private set; }
        public int? IncomingPort { get; private set; }
        public int? HostRxPort { get; private set; }
        public bool ShouldEchoParameters { get; private set; }
        public bool Enabled { get; private set; }

        /// <summary>
        /// Does nothing before the device is built. TryBuildDevice reads the manager's local
        /// address itself when it builds.
        /// </summary>
        public void UpdateLocalIpAddress(IPAddress ipAddress)
        {
            Device?.SetLocalIpAddress(ipAddress);
        }

        private void TrySetEchoParametersState(bool requestedValue)
        {
            bool newState;
            // The protocol can force echo on or off. Only Optional honours the requested value, so
            // a request of false under Always still yields true.
            switch (m_oscProtocol.ParameterEchoBehaviour)
            {
                // echo is locked to on
                case ParameterEchoBehaviour.Always:
                    newState = true;
                    break;
                // echo is locked to off
                case ParameterEchoBehaviour.Never:
                    newState = false;
                    break;
                // can echo be enabled/disabled
                case ParameterEchoBehaviour.Optional:
                    newState = requestedValue;
                    break;
                default:
                    PriroraAssert.Fail("Could not determine the parameter echo behaviour");
                    return;
            }

            // Returns early when nothing changes, which skips the device and display updates.
            // ShouldEchoParameters starts false, so a constructor request of false ends here.
            if (ShouldEchoParameters == newState)
            {
                return;
            }

            ShouldEchoParameters = newState;
            if (Device != null)
            {
                Device.EchoParameters = ShouldEchoParameters;
            }

            m_parameterEchoFunction?.UpdateDisplays(ShouldEchoParameters);
        }

        private void ConfigureInputOutputValidity()
        {
            m_incomingPortFunction.SetInputValidity(BoolToInputValidity(!m_oscProtocol.IncomingPortIsReadonly), true);
            m_hostRxPortFunction.SetInputValidity(BoolToInputValidity(!m_oscProtocol.HostRxPortIsReadonly), true);
            m_nameFunction.SetInputValidity(BoolToInputValidity(!m_oscProtocol.DeviceNameIsReadonly), true);
        }

        private InputValidity BoolToInputValidity(bool value)
        {
            return value ? InputValidity.InputValid : InputValidity.InputInvalid;
        }

        /// <summary>
        /// Raises NameChanged before touching the device. Any first value change from any function
        /// builds the device even if other values are still null, because TryBuildDevice
        /// substitutes UnsetPort for missing ports.
        /// </summary>
        private void NameFunctionHandler(object sender, TextValueEventArgs eventArgs)
        {
            Name = eventArgs.TxtValue;
            NameChanged?.Invoke(this, EventArgs.Empty);
            if (!m_deviceBuilt)
            {
                TryBuildDevice();
            }
            else if (Device != null)
            {
                Device.Name = Name;
            }
        }

        /// <summary>
        /// Unlike the name handler, this one updates the device first and raises IpAddressChanged
        /// only afterwards.
        /// </summary>
        private void IpAddressFunctionHandler(object sender, TextValueEventArgs eventArgs)
        {
            IpAddress = eventArgs.TxtValue;

            if (!m_deviceBuilt)
            {
                TryBuildDevice();
            }
            else if (IpAddress != null)
            {
                Device?.TrySetIpAddress(IpAddress);
            }

            IpAddressChanged?.Invoke(this, EventArgs.Empty);
        }

        private void IncomingPortFunctionHandler(object sender, UdpPortEventArgs eventArgs)
        {
            IncomingPort = eventArgs.Port;
            IncomingPortChanged?.Invoke(this, EventArgs.Empty);

            if (!m_deviceBuilt)
            {
                TryBuildDevice();
            }
            else
            {
                Device?.SetIncomingPort(eventArgs.Port);
            }
        }

        private void HostRxPortFunctionHandler(object sender, UdpPortEventArgs eventArgs)
        {
            HostRxPort = eventArgs.Port;
            HostRxPortChanged?.Invoke(this, EventArgs.Empty);

            if (!m_deviceBuilt)
            {
                TryBuildDevice();
            }
            else
            {
                Device?.SetHostRxPort(eventArgs.Port);
            }
        }

        /// <summary>
        /// On and Off set echo directly and Press inverts the current state. Any other switch value
        /// is ignored without changes.
        /// </summary>
        private void ParameterEchoFunctionInputHandler(object sender, SwitchValueEventArgs args)
        {
            bool echoValue;

            switch (args.SwitchValue)
            {
                case SwitchEventType.On:
                    echoValue = true;
                    break;
                case SwitchEventType.Off:
                    echoValue = false;
                    break;
                case SwitchEventType.Press:
                    echoValue = !ShouldEchoParameters;
                    break;
                default:
                    return;
            }

            TrySetEchoParametersState(echoValue);
        }

        private void DeviceEnabledFunctionHandler(object sender, SwitchValueEventArgs args)
        {
            // Starts from the current state so that Press can invert it, for example Enabled true
            // becomes false.
            var state = Enabled;

            switch (args.SwitchValue)
            {
                case SwitchEventType.On:
                    state = true;
                    break;
                case SwitchEventType.Off:
                    state = false;
                    break;
                case SwitchEventType.Press:
                    state = !state;
                    break;
                default:
                    return;
            }

            // The state is stored and displayed even before a device exists. TryBuildDevice
            // applies it later through SetEnabled.
            Enabled = state;
            m_deviceEnabledFunction.UpdateDisplays(state);
            Device?.SetEnabled(state);
            DeviceEnabledChanged?.Invoke(this, EventArgs.Empty);
        }
        
        /// <summary>
        /// Picks the settings type from the data type and parameter type. If the device is not
        /// built yet, the settings are dropped. TryBuildDevice calls the protocol preconfiguration
        /// only after Device is set, so calls made from there do reach the device.
        /// </summary>
        internal void AddParameterSettings(DeviceParameterId deviceParameterId, OscDataType dataType, string oscAddress, float min, float max, string aliasAddress = null)
        {
            // Delta parameters get plain settings with no bounds and no alias, whatever the data
            // type, min or max.
            if (deviceParameterId.UsesDeltas)
            {
                Device?.AddParameterSettings(new OscParameterSettings(deviceParameterId, oscAddress, null));
                return;
            }

            OscParameterSettings oscParameterSettings;

            switch (dataType)
            {
                case OscDataType.FloatData:
                    // The validator captures min and max. With min 0 and max 1, an argument of 0.5
                    // passes and 1.2 fails.
                    oscParameterSettings = new BoundedParameterSettings<double, float>(
                        deviceParameterId,
                        oscAddress,
                        min,
                        max,
                        arg => arg >= min && arg <= max,
                        ValueTranslation.GetFloatTranslator(deviceParameterId.ParameterType),
                        aliasAddress);
                    break;
                case OscDataType.IntegerData:
                    switch (deviceParameterId.ParameterType)
                    {
                        case ParameterType.ToggleSwitch:
                        case ParameterType.PushSwitch:
                        case ParameterType.BoundedIntegerStraightThroughParameter:
                            // Convert.ToInt32 rounds to the nearest integer, with halves going to
                            // even. So min 0.4 becomes 0, max 127.6 becomes 128, and 2.5 becomes
                            // 2.
                            var intMin = Convert.ToInt32(min);
                            var intMax = Convert.ToInt32(max);
                            oscParameterSettings = new BoundedParameterSettings<double, int>(
                                deviceParameterId,
                                oscAddress,
                                intMin,
                                intMax,
                                arg => arg >= intMin && arg <= intMax,
                                ValueTranslation.GetIntegerTranslator(deviceParameterId.ParameterType),
                                aliasAddress);
                            break;
                        default:

                            // Other integer parameter types get plain settings with no range
                            // check.
                            oscParameterSettings = new OscParameterSettings(deviceParameterId, oscAddress, aliasAddress);
                            break;
                    }
                    break;
                case OscDataType.StringData:
                    oscParameterSettings = new StringParameterSettings(deviceParameterId, oscAddress, aliasAddress);
                    break;
                default:
                    oscParameterSettings = new OscParameterSettings(deviceParameterId, oscAddress, aliasAddress);
                    break;
            }

            Device?.AddParameterSettings(oscParameterSettings);
        }

        public bool TryBuildDevice(bool registerDeviceForMessageHandling = true)
        {
            // A second call asserts and returns false. This is the only path that returns false.
            if (m_deviceBuilt)
            {
                PriroraAssert.Fail("Device has already been built.");
                return false;
            }

            var name = Name;
            var incomingPort = IncomingPort ?? UnsetPort;
            var hostRxPort = HostRxPort ?? UnsetPort;
            // A device already registered at this index is reused if it is a TranslatingOscDevice.
            // It then receives this instance's address, ports, placeholder and echo state.
            // Otherwise a new device is created.
            if (OscDevices.Instance.TryGetOscDevice(DeviceIndex, out var device) 
                && device is TranslatingOscDevice translatingDevice)
            {
                Device = translatingDevice;
                Device.TrySetIpAddress(IpAddress);
                Device.SetIncomingPort((ushort)incomingPort);
                Device.SetHostRxPort((ushort)hostRxPort);
                Device.ChannelNumberPlaceholder = ChannelPlaceHolder;
                Device.EchoParameters = ShouldEchoParameters;
            }
            else
            {
                Device = new TranslatingOscDevice(name, IpAddress,
                        (ushort)incomingPort,
                        (ushort)hostRxPort,
                        ChannelPlaceHolder)
                {
                    EchoParameters = ShouldEchoParameters
                };
            }
            
            // The flag is set before registration and protocol preconfiguration. Handlers fired
            // during those steps then forward their values instead of calling TryBuildDevice again
            // and hitting its guard.
            m_deviceBuilt = true;

            var localIpAddress = Singleton<OscDeviceSettingsManager>.Instance.LocalIpAddress;
            if (localIpAddress != null)
            {
                Device.SetLocalIpAddress(localIpAddress);
            }

            // The device is registered under this index, optionally for message handling, and then
            // gets the enable state that was stored while no device existed.
            OscDevices.Instance.RegisterDevice(Device, registerDeviceForMessageHandling, DeviceIndex);
            Device.SetEnabled(Enabled);

            m_oscProtocol.PreconfigureOscAddressSettings(this);

            // Gives subclasses a hook after preconfiguration and before the registration handler
            // learns of the new device.
            HandleDeviceBuilt();

            Singleton<OscDeviceRegistrationHandler>.Instance.HandleDeviceAdded(Device, m_oscProtocol.DeviceType);

            return true;
        }

        protected virtual void HandleDeviceBuilt() { }

        /// <summary>
        /// Unsubscribes so the shared functions stop calling this instance. The device is
        /// disconnected and deregistered only if this instance built one and a device is still
        /// registered at the index. m_deviceBuilt is not reset.
        /// </summary>
        internal virtual void TearDown()
        {
            m_nameFunction.ValueChanged -= NameFunctionHandler;
            m_ipAddressFunction.ValueChanged -= IpAddressFunctionHandler;
            m_incomingPortFunction.ValueChanged -= IncomingPortFunctionHandler;
            m_hostRxPortFunction.ValueChanged -= HostRxPortFunctionHandler;
            m_parameterEchoFunction.ValueChanged -= ParameterEchoFunctionInputHandler;
            m_deviceEnabledFunction.ValueChanged -= DeviceEnabledFunctionHandler;

            if (Device != null && OscDevices.Instance.TryGetOscDevice(DeviceIndex, out var registeredDevice))
            {
                registeredDevice.Disconnect();
                OscDevices.Instance.DeregisterDeviceAtIndex(DeviceIndex);
            }
        }

        /// <summary>
        /// Takes a snapshot of the current values. Unset ports are passed as null rather than as 0
        /// or UnsetPort.
        /// </summary>
        public virtual OscDeviceData GetOscDeviceData()
        {
            return new OscDeviceData(
                Name, 
                IpAddress, 
                IncomingPort, 
                HostRxPort,
                ShouldEchoParameters,
                Enabled,
                null,
                m_oscProtocol.DeviceType,
                DeviceIndex,
                DeviceDisplayIndex);
        }
    }
}
