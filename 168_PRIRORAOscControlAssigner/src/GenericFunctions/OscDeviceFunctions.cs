using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.OSC;
using PRIRORA.OscControl;
using PRIRORA.OscControl.Assigner.Functions;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;

namespace PRIRORA.OscControl.Assigner.GenericFunctions
{
    /// <summary>
    /// Class encapsulates functions that are specific to an <see cref="OscDevice"/>.
    /// </summary>
    /// <remarks>
    /// There are two sets of functions: those for the current device, which are selected via
    /// a dial from the list of registered Osc devices, and those specific to each device.
    /// The functions for the current device are registered in the constructor but the device-
    /// specific functions are only registered when required.
    /// </remarks>
    class OscDeviceFunctions : Singleton<OscDeviceFunctions>
    {
        #region Constant Definitions

        #region Shared Name Strings

        /// <summary>
        /// These names are shared by the per-device functions and the straight-through functions;
        /// MapFunctions looks up the per-device function by the straight-through function's name,
        /// so each pair must use the same constant.
        /// </summary>
        internal const string NameFunctionName = "OscDeviceName";
        internal const string IpAddressFunctionName = "OscDeviceIpAddress";
        internal const string IncomingPortFunctionName = "OscDeviceIncomingPort";
        internal const string HostRxPortFunctionName = "OscDeviceHostRxPort";
        internal const string RealParametersFunctionName = "OscDeviceRealParameters";
        internal const string SwitchParametersFunctionName = "OscDeviceSwitchParameters";
        internal const string ParameterEchoFunctionName = "OscParameterEcho";
        internal const string DeviceEnabledFunctionName = "OscDeviceEnabled";

        #endregion

        #endregion

        #region StraightThroughPairs

        /// <summary>
        /// One straight-through function per per-device function. Each is rebound to the selected
        /// device's function whenever the selection changes, so adding a per-device function needs
        /// a matching entry here and a build call in EnsureFunctionsAreBuilt.
        /// </summary>
        private readonly StraightThroughFunction[] m_straightThroughPairs =
        {
            // Straight through mapping to the currently selected device's name.
            new StraightThroughFunction
            (
                // Using the FunctionId type rather than the AssignerFunction classes so that functions can be
                // initialised here without the need to declare all of them prior to registering them with
                // AssignerFunctionManager.
                new FunctionId(NameFunctionName, AssignerRegularity.PerConsole),
                new ControlId("DeviceNameStraightThrough", AssignerRegularity.PerConsole)
            ),
            // Straight through mapping to the currently selected device's IP address.
            new StraightThroughFunction
            (
                new FunctionId(IpAddressFunctionName, AssignerRegularity.PerConsole),
                new ControlId("IpAddressStraightThrough", AssignerRegularity.PerConsole)
            ),
            // Straight through mapping to the currently selected device's incoming port.
            new StraightThroughFunction
            (
                new FunctionId(IncomingPortFunctionName, AssignerRegularity.PerConsole),
                new ControlId("IncomingPortStraightThrough", AssignerRegularity.PerConsole)
            ),
            // Straight through mapping to the currently selected device's LISA host RX port.
            new StraightThroughFunction
            (
                new FunctionId(HostRxPortFunctionName, AssignerRegularity.PerConsole),
                new ControlId("HostRxPortStraightThrough", AssignerRegularity.PerConsole)
            ),
            // Straight through mapping to the currently selected device's real parameters.
            new StraightThroughFunction
            (
                new FunctionId(RealParametersFunctionName, AssignerRegularity.PerConsole),
                new ControlId("RealParametersStraightThrough", AssignerRegularity.PerConsole)
            ),
            // Straight through mapping to the currently selected device's switch parameters.
            new StraightThroughFunction
            (
                new FunctionId(SwitchParametersFunctionName, AssignerRegularity.PerConsole),
                new ControlId("SwitchParametersStraightThrough", AssignerRegularity.PerConsole)
            ),
            // Straight through mapping to the currently selected device's parameter echo function.
            new StraightThroughFunction
            (
                new FunctionId(ParameterEchoFunctionName, AssignerRegularity.PerConsole),
                new ControlId("EchoParametersStraightThrough", AssignerRegularity.PerConsole)
            ),
            // Straight through mapping to the currently selected device's enabled status
            new StraightThroughFunction
            (
                new FunctionId(DeviceEnabledFunctionName, AssignerRegularity.PerConsole),
                new ControlId("DeviceEnabledStraightThrough", AssignerRegularity.PerConsole)
            ),
        };

        #endregion

        #region Synchronised Members

        /// <summary>
        /// Keyed by name plus PerOscDevice regular, so each device gets its own entry per function
        /// name. Guarded by m_lock together with the set of built device indices.
        /// </summary>
        private readonly Dictionary<FunctionId, AssignerFunction> m_functionsByNameAndRegular =
            new Dictionary<FunctionId, AssignerFunction>();
        private readonly object m_lock = new object();

        /// <summary>
        /// Records which device IDs already have their functions built, so a second call to
        /// EnsureFunctionsAreBuilt for the same ID does nothing.
        /// </summary>
        private readonly HashSet<int> m_deviceIndicesOfBuiltFunctions = new HashSet<int>();

        #endregion

        /// <summary>
        /// Initiialises the generic functions that are not specific to any OSC device.
        /// </summary>
        public OscDeviceFunctions()
        {
            // The selection function lives only through its event subscription; the selected index
            // it raises is used directly as the device ID for the function lookup.
            var mappingFunction = new SelectedOscDeviceAssignerFunction(new FunctionId("OscDeviceSelection",
                AssignerRegularity.PerConsole));
            mappingFunction.SelectionChanged += SelectionChangedHandler;
        }

        /// <summary>
        /// Handler for when the currently selected device changes.
        /// </summary>
        /// <param name="sender">the event sender.</param>
        /// <param name="args">the assigner function value.</param>
        void SelectionChangedHandler(object sender, IntValueEventArgs args)
        {
            MapFunctions(args.IntValue);
        }

        #region Function Instantiation

        /// <summary>
        /// Makes sure the functions for a specific <see cref="OscDevice"/> are built.
        /// </summary>
        /// <param name="deviceId">the device registrar ID of the device.</param>
        public void EnsureFunctionsAreBuilt(int deviceId)
        {
            lock (m_lock)
            {
                // The check and the build run under one lock, so two threads cannot both build the
                // same device's functions.
                if (m_deviceIndicesOfBuiltFunctions.Contains(deviceId))
                {
                    // This check avoids lots of unnecessary work being done (and messages being sent to the control).
                    return;
                }

                // The Build methods take no lock themselves and overwrite any existing entry, so
                // they must only be called from here, with m_lock held.
                BuildNameFunction(deviceId);
                BuildIpAddressFunction(deviceId);
                BuildPortFunction(HostRxPortFunctionName, deviceId);
                BuildPortFunction(IncomingPortFunctionName, deviceId);
                BuildParametersFunction(RealParametersFunctionName, deviceId);
                BuildParametersFunction(SwitchParametersFunctionName, deviceId);
                BuildParameterEchoFunction(deviceId);
                BuildDeviceEnabledFunction(deviceId);

                // Marked as built only after every function exists. If a build throws, the ID
                // stays unmarked and the next call rebuilds everything for that device.
                m_deviceIndicesOfBuiltFunctions.Add(deviceId);
            }
        }

        /// <summary>
        /// Maps the per-device <see cref="OscDevice"/> functions to those of the currently selected device.
        /// </summary>
        /// <param name="selectedDeviceIndex">the index of the currently selected device in the list of all devices.</param>
        void MapFunctions(int selectedDeviceIndex)
        {
            // Update the mapping for the straight through functions.
            foreach (var straightThrough in m_straightThroughPairs)
            {
                // The selected index must already have its functions built through
                // EnsureFunctionsAreBuilt; otherwise the straight-through function is assigned an
                // ID that nothing is registered under.
                straightThrough.AssignToFunction(GetFunctionId(straightThrough.FunctionId.Name, selectedDeviceIndex));
            }
        }

        #endregion

        #region Device Name Function

        /// <summary>
        /// Builds a name function for a given device, if it has not already been built.
        /// </summary>
        /// <param name="deviceId">the ID of the device to build.</param>
        void BuildNameFunction(int deviceId)
        {
            var functionId = GetFunctionId(NameFunctionName, deviceId);
            m_functionsByNameAndRegular[functionId] = new OscDeviceNameFunction(functionId);
        }

        /// <summary>
        /// Gets a name function for a specific <see cref="OscDevice"/>.
        /// </summary>
        /// <param name="deviceId">the device registrar ID of the device.</param>
        /// <returns>the name function for the device.</returns>
        public OscDeviceNameFunction GetNameFunction(int deviceId)
        {
            var functionId = GetFunctionId(NameFunctionName, deviceId);
            lock (m_lock)
            {
                // Missing entries and wrong types both fail the assertion and return null, so
                // callers must handle null when assertions do not stop execution.
                if (m_functionsByNameAndRegular.TryGetValue(functionId, out var nameFunction))
                {
                    if (!(nameFunction is OscDeviceNameFunction oscDeviceNameFunction))
                    {
                        PriroraAssert.Fail("Incorrect function type.");
                        return null;
                    }

                    return oscDeviceNameFunction;
                }

                PriroraAssert.Fail($"Could not find a name function for device ID {deviceId}");
                return null;
            }
        }

        #endregion

        #region Device IP Address Function

        /// <summary>
        /// Builds an IP address function for a given device, if it has not already been built.
        /// </summary>
        /// <param name="deviceId">the ID of the device to build.</param>
        void BuildIpAddressFunction(int deviceId)
        {
            var functionId = GetFunctionId(IpAddressFunctionName, deviceId);
            m_functionsByNameAndRegular[functionId] = new OscDeviceIpAddressFunction(functionId);
        }

        /// <summary>
        /// Gets an IP address function for a specific <see cref="OscDevice"/>.
        /// </summary>
        /// <param name="deviceId">the device registrar ID of the device.</param>
        /// <returns>the IP address function for the device.</returns>
        public OscDeviceIpAddressFunction GetIpAddressFunction(int deviceId)
        {
            var functionId = GetFunctionId(IpAddressFunctionName, deviceId);
            lock (m_lock)
            {
                if (m_functionsByNameAndRegular.TryGetValue(functionId, out var ipAddressFunction))
                {
                    if (!(ipAddressFunction is OscDeviceIpAddressFunction oscIpAddressFunction))
                    {
                        PriroraAssert.Fail("Incorrect function type.");
                        return null;
                    }

                    return oscIpAddressFunction;
                }

                PriroraAssert.Fail($"Could not find an IP address function for device ID {deviceId}");
                return null;
            }
        }

        #endregion

        #region OSC Port Functions

        /// <summary>
        /// Builds a UDP port function for a given device, if it has not already been built.
        /// </summary>
        /// <param name="functionName">the function name to use for the new function.</param>
        /// <param name="deviceId">the ID of the device to build.</param>
        void BuildPortFunction(string functionName, int deviceId)
        {
            var functionId = GetFunctionId(functionName, deviceId);
            m_functionsByNameAndRegular[functionId] = new UdpPortAssignerFunction(functionId);
        }

        /// <summary>
        /// Gets a UDP port function for a specific <see cref="OscDevice"/>.
        /// </summary>
        /// <param name="functionName">the function name.</param>
        /// <param name="deviceId">the device registrar ID of the device.</param>
        /// <returns>the UDP port function for the device.</returns>
        public UdpPortAssignerFunction GetPortFunction(string functionName, int deviceId)
        {
            var functionId = GetFunctionId(functionName, deviceId);
            lock (m_lock)
            {
                // One getter serves both port functions; pass HostRxPortFunctionName or
                // IncomingPortFunctionName. Any other name finds no entry and returns null.
                if (m_functionsByNameAndRegular.TryGetValue(functionId, out var portfunction))
                {
                    if (!(portfunction is UdpPortAssignerFunction udpPortFunction))
                    {
                        PriroraAssert.Fail("Incorrect function type.");
                        return null;
                    }

                    return udpPortFunction;
                }

                PriroraAssert.Fail($"Could not find a UDP port function for device ID {deviceId}");
                return null;
            }
        }

        #endregion
        
        #region OSC Parameters Functions

        /// <summary>
        /// Builds a parameters function for a given device, if it has not already been built.
        /// </summary>
        /// <param name="functionName">the function name to use for the new function.</param>
        /// <param name="deviceId">the ID of the device to build.</param>
        void BuildParametersFunction(string functionName, int deviceId)
        {
            // Create and register the function.
            var functionId = GetFunctionId(functionName, deviceId);
            m_functionsByNameAndRegular[functionId] = new OscParameterAssignerFunction(functionId);
        }

        /// <summary>
        /// Gets a parameters function for a specific <see cref="OscDevice"/>.
        /// </summary>
        /// <param name="functionName">the function name.</param>
        /// <param name="deviceId">the device registrar ID of the device.</param>
        /// <returns>the parameters function for the device.</returns>
        public OscParameterAssignerFunction GetParametersFunction(string functionName, int deviceId)
        {
            var functionId = GetFunctionId(functionName, deviceId);
            lock (m_lock)
            {
                // One getter serves both parameter functions; pass RealParametersFunctionName or
                // SwitchParametersFunctionName.
                if (m_functionsByNameAndRegular.TryGetValue(functionId, out var parametersFunction))
                {
                    if (!(parametersFunction is OscParameterAssignerFunction oscParametersFunction))
                    {
                        PriroraAssert.Fail("Incorrect function type.");
                        return null;
                    }

                    return oscParametersFunction;
                }

                PriroraAssert.Fail($"Could not find a parameters function for device ID {deviceId}");
                return null;
            }
        }

        #endregion

        #region Parameter Echo Functions

        /// <summary>
        /// Builds a parameter echo function for a given device, if it has not already been built.
        /// </summary>
        /// <param name="deviceId">the ID of the device to build.</param>
        void BuildParameterEchoFunction(int deviceId)
        {
            var functionId = GetFunctionId(ParameterEchoFunctionName, deviceId);
            m_functionsByNameAndRegular[functionId] = new ParameterEchoFunction(functionId);
        }

        /// <summary>
        /// Gets a parameter echo function for a specific <see cref="OscDevice"/>.
        /// </summary>
        /// <param name="deviceId">the device registrar ID of the device.</param>
        /// <returns>the parameter echo function for the device.</returns>
        public ParameterEchoFunction GetParameterEchoFunction(int deviceId)
        {
            var functionId = GetFunctionId(ParameterEchoFunctionName, deviceId);
            lock (m_lock)
            {
                if (m_functionsByNameAndRegular.TryGetValue(functionId, out var parameterEchoFunction))
                {
                    if (!(parameterEchoFunction is ParameterEchoFunction oscparameterEchoFunction))
                    {
                        PriroraAssert.Fail("Incorrect function type.");
                        return null;
                    }

                    return oscparameterEchoFunction;
                }

                PriroraAssert.Fail($"Could not find a parameter echo function for device ID {deviceId}");
                return null;
            }
        }

        #endregion
        
        #region DeviceEnabled assigner function

        /// <summary>
        /// Builds a device enabled function for a given device, if it has not already been built.
        /// </summary>
        /// <param name="deviceId">the ID of the device to build.</param>
        void BuildDeviceEnabledFunction(int deviceId)
        {
            var functionId = GetFunctionId(DeviceEnabledFunctionName, deviceId);
            // OscDeviceEnabledFunction's constructor shown takes three arguments (ID, legends,
            // handler); this call passes only the ID.
            m_functionsByNameAndRegular[functionId] = new OscDeviceEnabledFunction(functionId);
        }

        /// <summary>
        /// Gets a device enabled function for a specific <see cref="OscDevice"/>.
        /// </summary>
        /// <param name="deviceId">the device registrar ID of the device.</param>
        /// <returns>the device enabled function for the device.</returns>
        public OscDeviceEnabledFunction GetDeviceEnabledFunction(int deviceId)
        {
            var functionId = GetFunctionId(DeviceEnabledFunctionName, deviceId);
            lock (m_lock)
            {
                if (m_functionsByNameAndRegular.TryGetValue(functionId, out var deviceEnabledFunction))
                {
                    if (!(deviceEnabledFunction is OscDeviceEnabledFunction osDeviceEnabledFunction))
                    {
                        PriroraAssert.Fail("Incorrect function type.");
                        return null;
                    }

                    return osDeviceEnabledFunction;
                }

                PriroraAssert.Fail($"Could not find a device enabled function for device ID {deviceId}");
                return null;
            }
        }

        #endregion

        #region Utility Functions

        /// <summary>
        /// Gets a function ID for an <see cref="OscDevice"/>. This is not the name in the AdminSoft file.
        /// </summary>
        /// <param name="name">the function name.</param>
        /// <param name="deviceId">the device registrar ID of the device.</param>
        /// <returns>the function ID.</returns>
        FunctionId GetFunctionId(string name, int deviceId)
        {
            // Every per-device ID is built with the PerOscDevice regular, so the same name with a
            // different device ID is a separate function. The device ID is asserted to be a valid
            // regular but is still used if the assertion does not stop execution.
            PriroraAssert.Assert(AssignerRegularityHelper.IsRegularValid(AssignerRegularity.PerOscDevice, deviceId),
                "deviceId is not a valid regular");
            return new FunctionId(name, AssignerRegularity.PerOscDevice, deviceId);
        }

        #endregion
    }
}
