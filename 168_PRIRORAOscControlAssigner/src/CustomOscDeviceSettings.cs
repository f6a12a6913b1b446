/*
 * Holds user-defined OSC parameter data for one device, split into real-valued and switch
 * parameters, and mirrors it onto the underlying device's parameter settings. The constructor
 * subscribes to two per-device assigner functions. When either receives input, the matching
 * dictionary is replaced wholesale: the old device settings are removed, the new ones that have
 * addresses are added, the full list is sent back to displays, and labels and colours are
 * published through a static event. After the base class builds the device, stored parameters are
 * applied again, and TearDown unsubscribes and removes them. GetOscDeviceData returns both sets
 * together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes.OSC;
using PRIRORA.OscControl.Assigner.GenericFunctions;
using PRIRORA.UtilsLib;

namespace PRIRORA.OscControl.Assigner
{
    public class CustomOscDeviceSettings : OscDeviceSettings
    {
        /// <summary>
        /// Only the starting size of the two dictionaries; they grow as needed.
        /// </summary>
        private const int InitialParameterCapacity = 8;

        /// <summary>
        /// Keys are built from the type and id with a false flag, so a later entry with the same
        /// type and id replaces an earlier one during a re-add.
        /// </summary>
        private readonly Dictionary<DeviceParameterId, OscDeviceParameterData> m_realParameterSettingsById;
        private readonly Dictionary<DeviceParameterId, OscDeviceParameterData> m_switchParameterSettingsById;

        private readonly OscParameterAssignerFunction m_oscRealParametersFunction;
        private readonly OscParameterAssignerFunction m_oscSwitchParametersFunction;

        /// <summary>
        /// Raised after each replacement of either dictionary, including replacement with an empty
        /// array, but not for null input.
        /// </summary>
        public event EventHandler ParameterDataChanged;
        /// <summary>
        /// Static, so subscribers hear changes from every instance; the sender and the DeviceIndex
        /// in the arguments identify which device changed.
        /// </summary>
        public static event EventHandler<OscGenericParameterSettingsEventArgs> ParameterSettingsChanged;

        public CustomOscDeviceSettings(int deviceIndex,
            int deviceDisplayIndex,
            string deviceName,
            IOscProtocol oscProtocol,
            int? incomingPort = null,
            int? hostRxPort = null,
            bool echoParameters = true,
            bool enabled = false,
            string ipAddress = null,
            OscDeviceParameterData[] parameterData = null) : base(deviceIndex,
            deviceDisplayIndex,
            deviceName,
            oscProtocol,
            incomingPort,
            hostRxPort,
            echoParameters,
            enabled,
            ipAddress)
        {
            // Precondition: the protocol must allow custom addresses, because each parameter
            // carries its own address.
            PriroraAssert.Assert(oscProtocol.CustomAddressesAllowed, "Custom addresses are not allowed");

            m_realParameterSettingsById = new Dictionary<DeviceParameterId, OscDeviceParameterData>(InitialParameterCapacity);
            m_switchParameterSettingsById = new Dictionary<DeviceParameterId, OscDeviceParameterData>(InitialParameterCapacity);

            // The functions are looked up by name and DeviceIndex, which is available only after
            // the base constructor has run.
            m_oscRealParametersFunction = OscDeviceFunctions.Instance.GetParametersFunction("OscDeviceRealParameters", DeviceIndex);
            m_oscSwitchParametersFunction = OscDeviceFunctions.Instance.GetParametersFunction("OscDeviceSwitchParameters", DeviceIndex);
            m_oscRealParametersFunction.InputReceived += RealParameterSettingInputHandler;
            m_oscSwitchParametersFunction.InputReceived += SwitchParameterSettingInputHandler;

            // A null parameterData gives null arrays, which the handlers treat as no change, so
            // both dictionaries stay empty and displays receive an empty list.
            var realParameters = parameterData?.Where(n => n.ParameterType == ParameterType.Real).ToArray();
            HandleRealParameterSettings(realParameters);

            var switchParameters = parameterData?.Where(n => n.ParameterType == ParameterType.ToggleSwitch || n.ParameterType == ParameterType.PushSwitch).ToArray();
            HandleSwitchParameterSettings(switchParameters);
        }

        private void RealParameterSettingInputHandler(object sender, OscParameterValueEventArgs args)
        {
            HandleRealParameterSettings(args.ParameterData);
        }

        private void SwitchParameterSettingInputHandler(object sender, OscParameterValueEventArgs args)
        {
            HandleSwitchParameterSettings(args.ParameterData);
        }

        /// <summary>
        /// The order is store, then send to displays, then publish labels. With null input only the
        /// send happens, and it repeats the current contents.
        /// </summary>
        private void HandleRealParameterSettings(OscDeviceParameterData[] parameterData)
        {
            ReAddParameterSettingsToDevice(m_realParameterSettingsById, parameterData);
            m_oscRealParametersFunction.SendToDisplays(new OscParameterValueEventArgs(m_realParameterSettingsById.Values.ToArray()));
            
            HandleColoursAndLabelsChanged(parameterData);
        }

        private void HandleSwitchParameterSettings(OscDeviceParameterData[] parameterData)
        {
            ReAddParameterSettingsToDevice(m_switchParameterSettingsById, parameterData);
            m_oscSwitchParametersFunction.SendToDisplays(new OscParameterValueEventArgs(m_switchParameterSettingsById.Values.ToArray()));
            
            HandleColoursAndLabelsChanged(parameterData);
        }

        private void HandleColoursAndLabelsChanged(OscDeviceParameterData[] parameterData)
        {
            if (parameterData != null)
            {
                // Every entry is published, including those without an address. ToDictionary
                // throws ArgumentException if two entries share a type and id, after the
                // dictionary has already been updated.
                ParameterSettingsChanged?.Invoke(this, new OscGenericParameterSettingsEventArgs(DeviceIndex,
                    parameterData.ToDictionary(n =>
                            new DeviceParameterId(n.ParameterType, n.Id, false),
                        n => new GenericParameterSettings(n.Label, n.Colour))));
            }
        }

        /// <summary>
        /// Replaces the whole set rather than merging it: the old settings are removed from the
        /// device before the dictionary is cleared, so entries missing from the new array
        /// disappear. Null leaves everything untouched and raises no event.
        /// </summary>
        private void ReAddParameterSettingsToDevice(Dictionary<DeviceParameterId, OscDeviceParameterData> parameters, OscDeviceParameterData[] newParameters)
        {
            if (newParameters == null)
            {
                return;
            }

            foreach (var existingParameter in parameters)
            {
                RemoveParameterSettings(existingParameter.Key);
            }
            parameters.Clear();

            foreach (var parameter in newParameters)
            {
                var deviceParameterId = new DeviceParameterId(parameter.ParameterType, parameter.Id, false);

                parameters[deviceParameterId] = parameter;

                // Entries without an address are still stored, saved and sent to displays, but
                // they are not applied to the device.
                if (!string.IsNullOrEmpty(parameter.Address))
                {
                    AddParameterSettings(deviceParameterId, parameter.DataType, parameter.Address, parameter.Min, parameter.Max);
                }
            }

            ParameterDataChanged?.Invoke(this, EventArgs.Empty);
        }

        private void AddUserParameterSettingsToDevice()
        {
            foreach (var parameterPair in m_realParameterSettingsById.Concat(m_switchParameterSettingsById))
            {
                var parameterData = parameterPair.Value;
                if (!string.IsNullOrEmpty(parameterData.Address))
                {
                    AddParameterSettings(parameterPair.Key, parameterData.DataType, parameterData.Address, parameterData.Min, parameterData.Max);
                }
            }
        }

        /// <summary>
        /// Reapplies every stored parameter that has an address, so a freshly built device gets the
        /// current user settings.
        /// </summary>
        protected override void HandleDeviceBuilt()
        {
            AddUserParameterSettingsToDevice();
        }

        internal override void TearDown()
        {
            // Unsubscribing first stops late input from re-adding settings while teardown runs.
            m_oscRealParametersFunction.InputReceived -= RealParameterSettingInputHandler;
            m_oscSwitchParametersFunction.InputReceived -= SwitchParameterSettingInputHandler;

            // Settings are removed from the device only when one exists; the dictionaries keep
            // their data.
            if (Device != null)
            {
                foreach (var parameterId in m_realParameterSettingsById.Keys)
                {
                    RemoveParameterSettings(parameterId);
                }

                foreach (var parameterId in m_switchParameterSettingsById.Keys)
                {
                    RemoveParameterSettings(parameterId);
                }
            }

            base.TearDown();
        }

        public override OscDeviceData GetOscDeviceData()
        {
            // Real parameters come first, then switches. The constructor filters by ParameterType,
            // so this order does not matter when the array is passed back in.
            var parameters = m_realParameterSettingsById.Values.Concat(m_switchParameterSettingsById.Values).ToArray();
            return new OscDeviceData(Name, IpAddress, IncomingPort, HostRxPort, ShouldEchoParameters, Enabled, parameters, m_oscProtocol.DeviceType, DeviceIndex, DeviceDisplayIndex);
        }

        private void RemoveParameterSettings(DeviceParameterId deviceParameterId)
        {
            // Does nothing while no device exists.
            Device?.RemoveParameterSettings(deviceParameterId);
        }
    }
}
