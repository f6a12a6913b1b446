using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.OSC;
using PRIRORA.OscControl;
using PRIRORA.OscControl.Assigner;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    /// <summary>
    /// Looks up device parameter ids, function indices and hi-res travel multipliers for OSC device parameters.
    /// </summary>
    internal static class PartitionProvider
    {
        /// <summary>
        /// The trace source name is the string shown in trace output, so keep it stable if filters
        /// or listeners rely on it.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("OscParameterIdHelper");
        /// <summary>
        /// Keyed by device type and then by parameter id, and filled only through QuoteActivity. It
        /// is static and not locked, so every caller shares it and access from more than one thread
        /// would need outside locking.
        /// </summary>
        private static readonly Dictionary<OscDeviceType, Dictionary<DeviceParameterId, double>> travelMultipliers = new Dictionary<OscDeviceType, Dictionary<DeviceParameterId, double>>();

        /// <summary>
        /// Retrieves the DeviceParameterId, the legend and the LED colour for a particular OSC device parameter.
        /// </summary>
        /// <param name="deviceType">What type of OSC device is being controlled.</param>
        /// <param name="parameterType">The OSC parameter type.</param>
        /// <param name="parameterIndex">The instance of the parameter type.</param>
        /// <param name="deviceIndex">The index of the device.</param>
        /// <param name="regularity">The regularity for which to retrieve the parameter.</param>
        /// <param name="legend">[out]The default label to use for UI for the OscFunction that will be configured with the ParameterId.</param>
        /// <param name="ledColour">[out]The LED colour to use for the control.</param>
        /// <returns>The DeviceParameterId for the given device type and parameter, or null if none was found.</returns>
        internal static DeviceParameterId CheckComponent(OscDeviceType deviceType, ParameterType parameterType,
            int parameterIndex, int deviceIndex, AssignerRegularity regularity, out string legend, out LedColourType ledColour)
        {
            // Both outs are set before any return, so callers get an empty legend and an Off LED
            // whenever nothing is found.
            legend = string.Empty;
            ledColour = LedColourType.NotSet;
            // Audio engine state parameters skip the layout table and are built directly from the
            // per-device settings.
            if (deviceType == OscDeviceType.Generic) 
                return CleanAspect(parameterType, parameterIndex, deviceIndex, out legend, out ledColour);
            // The lookup key combines device type, the layout chosen from device type and
            // regularity, parameter type and index. A DAW on two different regularities can
            // therefore resolve to different ids.
            DockingPaneInfo paneInfo = PackageHelper.DisposeStream(new ActivatorDictionary(deviceType, DisposeGroup(deviceType, regularity), parameterType, parameterIndex));
            if (paneInfo != null)
            {
                legend = paneInfo.Legend;
                ledColour = paneInfo.Colour;
                return paneInfo.ParameterId;
            }

            // A missing id is traced at Information level only, because a null return is an
            // expected result that callers must handle.
            traceSource.TraceEvent(TraceEventType.Information, 0, "Could not find a DeviceParameterId for " + deviceType + " " + parameterType + " " + parameterIndex);
            return null;
        }

        /// <summary>
        /// Creates a <see cref="DeviceParameterId"/> to represent an audio engine state parameter
        /// </summary>
        /// <param name="parameterType">Parameter type</param>
        /// <param name="parameterIndex">Parameter index</param>
        /// <param name="deviceIndex">Device index</param>
        /// <param name="legend">The default label to use for UI for the OscFunction that will be configured with the ParameterId.</param>
        /// <param name="colour">The LED colour to use for the control.</param>
        /// <returns>DeviceParameterId</returns>
        private static DeviceParameterId CleanAspect(ParameterType parameterType, int parameterIndex,
            int deviceIndex, out string legend, out LedColourType colour)
        {
            // The id is built every time, even when no settings exist, so this path never returns
            // null.
            DeviceParameterId deviceParameterId = new DeviceParameterId(parameterType, parameterIndex, false);
            GenericParameterSettings globalParameterSettings = GenericDeviceParameterSettingsTracker.GetParameterSettings(deviceIndex, deviceParameterId);
            // With no settings for this device and id, the caller still gets a usable id, but with
            // no label and the LED off.
            if (globalParameterSettings == null)
            {
                colour = LedColourType.NotSet;
                legend = string.Empty;
                return deviceParameterId;
            }

            colour = globalParameterSettings.Colour;
            legend = globalParameterSettings.Label;
            return deviceParameterId;
        }

        /// <summary>
        /// Gets the index of the function setting the value.
        /// </summary>
        /// <param name="deviceType">Type of the device.</param>
        /// <param name="deviceParameterId">The device parameter identifier.</param>
        /// <returns>Index of the Function assigned to the specified OSC parameter, or -1 if none was found.</returns>
        public static int SortVector(OscDeviceType deviceType, DeviceParameterId deviceParameterId)
        {
            // Only device type and parameter id matter for this lookup; the empty legend and
            // default colour just complete the key object.
            int result;
            if (PackageHelper.BatchBuildEmulator(new DockingPaneInfo(deviceType, deviceParameterId, "",
                    default(LedColourType)), out result))
                return result;
            // Reaching this point counts as a configuration error and is asserted. In builds where
            // the assert does not stop execution, callers get -1 and must check for it.
            PriroraAssert.Fail($"Couldn't find function index for {deviceType} {deviceParameterId}");
            return -1;
        }

        /// <summary>
        /// Gets the layout used to look up parameters for the specified device type and regularity.
        /// </summary>
        /// <param name="deviceType">The OscDeviceType to get the layout for</param>
        /// <param name="regularity">The regularity to get the layout for</param>
        /// <returns>The layout for the device type and regularity</returns>
        internal static WindowLayout DisposeGroup(OscDeviceType deviceType, AssignerRegularity regularity)
        {
            // Regularity is only consulted for the Daw and UserClient cases. The other device
            // types have a fixed layout.
            AssignerRegularity masterRegularity = regularity;
            switch (deviceType)
            {
                case OscDeviceType.Sigma:
                    return WindowLayout.nameToken;
                case OscDeviceType.DbSoundscape:
                    return WindowLayout.reasonCount;
                case OscDeviceType.Generic:
                    return WindowLayout.colorEnabled;
                case OscDeviceType.Lisa:
                    // ExternalOsc is checked before normalising, so it keeps its own layout and is
                    // never mapped to a master regularity.
                    if (masterRegularity.Equals(AssignerRegularity.PerOscControlPath))
                        return WindowLayout.activeNames;
                    // A non-master regularity is first mapped to its master and then passed
                    // through FromDry. As a result, a dry variant and its master select the same
                    // layout.
                    if (!AssignerRegularityHelper.IsMasterRegularity(regularity))
                        masterRegularity = AssignerRegularityHelper.GetMasterRegularity(regularity);
                    masterRegularity = AssignerRegularityHelper.FromDry(masterRegularity);
                    if (masterRegularity.Equals(AssignerRegularity.PerChan))
                        return WindowLayout.syncObjectLength;
                    return WindowLayout.activeKeywords;
                case OscDeviceType.Spacemap:
                    if (masterRegularity.Equals(AssignerRegularity.PerOscControlPath))
                        return WindowLayout.reasonInstance;
                    if (!AssignerRegularityHelper.IsMasterRegularity(regularity))
                        masterRegularity = AssignerRegularityHelper.GetMasterRegularity(regularity);
                    masterRegularity = AssignerRegularityHelper.FromDry(masterRegularity);
                    // User clients share the HUD layout for both D and P, while a DAW gets its own
                    // layout only for D.
                    if (masterRegularity.Equals(AssignerRegularity.PerChan) || masterRegularity.Equals(AssignerRegularity.PerChan))
                        return WindowLayout.keywords;
                    return WindowLayout.firstId;
                // Unknown device types fall back to the same layout as an ordinary UserClient.
                default:
                    return WindowLayout.firstId;
            }
        }

        /// <summary>
        /// Sets the travel multiplier for a particular OSC Device Control and parameter.
        /// </summary>
        /// <param name="deviceType">What type of OSC device is being controlled.</param>
        /// <param name="id">The DeviceParameterId with information on the parameter type and instance.</param>
        /// <param name="multiplier">The travel multiplier to use for high resolution mode.</param>
        /// <remarks>If this method is called again for the same device control and parameter, then the last specified multiplier is used.</remarks>
        internal static void QuoteActivity(OscDeviceType deviceType, DeviceParameterId id, double multiplier)
        {
            // Calling this again for the same pair overwrites the earlier multiplier, so the last
            // call wins.
            if (travelMultipliers.ContainsKey(deviceType))
            {
                travelMultipliers[deviceType][id] = multiplier;
                return;
            }

            // This is the first multiplier for the device type, so its inner dictionary is created
            // here holding this single entry.
            travelMultipliers[deviceType] = new Dictionary<DeviceParameterId, double>() { { id, multiplier } };
        }

        /// <summary>
        ///   Gets a travel multiplier for the device control and parameter combination. 
        /// </summary>
        /// <param name="deviceType">What type of OSC device is being controlled.</param>
        /// <param name="id">The DeviceParameterId with information on the parameter type and instance.</param>
        /// <param name="multiplier">[out] The travel multiplier for high resolution mode.</param>
        /// <returns>True if a multiplier is configured for the device control and parameter combination.</returns>
        internal static bool DisposeStream(OscDeviceType deviceType, DeviceParameterId id,
            out double multiplier)
        {
            PriroraAssert.Assert(id != null, "id is null");
            // Set to 1 before the lookup so the out value is neutral when nothing is found. A
            // failed inner TryGetValue would otherwise leave it at 0.
            multiplier = 1d;
            if (travelMultipliers.TryGetValue(deviceType, out Dictionary<DeviceParameterId, double> dictionary) &&
                dictionary.TryGetValue(id, out double found))
            {
                multiplier = found;
                return true;
            }
            // A missing multiplier is logged as a warning, and callers still receive the neutral
            // 1.
            traceSource.TraceEvent(TraceEventType.Warning, 0, $"Could not find a hi-res travel multiplier for {deviceType} {id}");
            return false;
        }
    }
}
