/*
 * Static helpers that map OSC device types, parameter types and assigner regularities to
 * DeviceParameterId values, function indexes and logical endpoints, and that keep a per device
 * type table of sensitivity multipliers. Core devices are resolved from MenuOptions settings for a
 * device index. Every other type goes through CustomOscParameterIdHelper with an AssignerPath
 * whose endpoint comes from GetTypeFromRegularity. Sensitivities are written by
 * SetParameterSensitivity and read by TryGetSensitivity, which falls back to 1.0.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.NetworkTypes.OSC;
using PRIRORA.OscControl;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.OscControl.Assigner;
using PRIRORA.NetworkTypes;
using System.Linq;

namespace AudioServer;

static class DeploymentQueue
{
    private static readonly SeverityTraceSource Trace = new SeverityTraceSource("OscParameterIdHelper");
    /// <summary>
    /// The outer key is the device type and the inner key is the parameter id; an inner table is
    /// created on the first id set for a type.
    /// </summary>
    private static readonly Dictionary<OscDeviceType, Dictionary<DeviceParameterId, double>> scaleValue = new Dictionary<OscDeviceType, Dictionary<DeviceParameterId, double>>();

    internal static DeviceParameterId GetParameterTemplateIdFromEndpointFieldsData(OscDeviceType assignerType, ParameterType parameterType, int parameterIndex, int deviceIndex, AssignerRegularity assignerRegularity, out string label, out LedColourType ledColour)
    {
        // These defaults are what callers get on the lookup-miss path, where the result is null.
        label = string.Empty;
        ledColour = LedColourType.Default;
        // For Core the regularity is not used and an id is always returned; deviceIndex matters
        // only on this path.
        if (assignerType == OscDeviceType.Core)
        {
            return GetParameterIdFromControlProperties(parameterType, parameterIndex, deviceIndex, out label, out ledColour);
        }

        AssignerOscParameterSettings oscParameterSettings = CustomOscParameterIdHelper.FindIndexForEndpoint(new AssignerPath(assignerType, GetTypeFromRegularity(assignerType, assignerRegularity), parameterType, parameterIndex));

        if (oscParameterSettings != null)
        {
            label = oscParameterSettings.Legend;
            ledColour = oscParameterSettings.Colour;
            return oscParameterSettings.ParameterId;
        }

        Trace.TraceEvent(TraceEventType.Information, 0, "Could not find a DeviceParameterId for " + assignerType.ToString() + " " + parameterType.ToString() + " " + parameterIndex.ToString());
        // Callers get null, with an empty label and the default colour, when no custom setting
        // matches.
        return null;
    }

    private static DeviceParameterId GetParameterIdFromControlProperties(ParameterType parameterType, int parameterIndex, int deviceIndex, out string label, out LedColourType ledColour)
    {
        // The id is built from the arguments alone, so it is returned even when no settings exist;
        // only the label and colour depend on the lookup.
        DeviceParameterId parameterId = new DeviceParameterId(parameterType, parameterIndex, false);
        GenericParameterSettings parameterSettings = MenuOptions.GetParameterSettings(deviceIndex, parameterId);

        if (parameterSettings == null)
        {
            ledColour = LedColourType.Default;
            label = string.Empty;
            return parameterId;
        }

        ledColour = parameterSettings.Colour;
        label = parameterSettings.Label;
        return parameterId;
    }

    public static int GetFunctionIndexFromParameterId(OscDeviceType assignerType, DeviceParameterId parameterId)
    {
        int functionIndex;
        bool found = CustomOscParameterIdHelper.TryFindFunctionIndex(new AssignerOscParameterSettings(assignerType, parameterId, string.Empty, default(LedColourType)), out functionIndex);
        if (found)
        {
            return functionIndex;
        }

        // On a miss the assertion is raised, and if it returns, -1 is the result, so callers must
        // check for a negative index.
        PriroraAssert.Fail(string.Format("Couldn't find function index for {0} {1}", assignerType, parameterId));
        return -1;
    }

    internal static AssignerLogicalEndpoint GetTypeFromRegularity(OscDeviceType assignerType, AssignerRegularity assignerRegularity)
    {
        // Working copy that may be replaced by the master regularity and then passed through
        // FromDry.
        AssignerRegularity assignerMasterId = assignerRegularity;

        switch (assignerType)
        {
            case OscDeviceType.IEM:
                return AssignerLogicalEndpoint.IEM;

            case OscDeviceType.Custom:
                return AssignerLogicalEndpoint.OSC;

            case OscDeviceType.Core:
                return AssignerLogicalEndpoint.Core;

            case OscDeviceType.Assigner:
            {
                // Select is tested on the regularity as passed in, before any master or dry
                // conversion.
                if (assignerMasterId.Equals(AssignerRegularity.Select))
                    return AssignerLogicalEndpoint.ItemName;

                // A non-master regularity is first reduced to its master. After FromDry, only
                // ChStrip gives ChStrip, and every other result gives MixBus.
                if (!AssignerRegularityHelper.IsMasterRegularity(assignerRegularity))
                    assignerMasterId = AssignerRegularityHelper.GetMasterRegularity(assignerRegularity);

                assignerMasterId = AssignerRegularityHelper.FromDry(assignerMasterId);
                if (assignerMasterId.Equals(AssignerRegularity.ChStrip))
                    return AssignerLogicalEndpoint.ChStrip;

                return AssignerLogicalEndpoint.MixBus;
            }
            case OscDeviceType.AudioAlign:
            {
                if (assignerMasterId.Equals(AssignerRegularity.Select))
                {
                    return AssignerLogicalEndpoint.AlignItemName;
                }

                if (!AssignerRegularityHelper.IsMasterRegularity(assignerRegularity))
                {
                    assignerMasterId = AssignerRegularityHelper.GetMasterRegularity(assignerRegularity);
                }

                assignerMasterId = AssignerRegularityHelper.FromDry(assignerMasterId);

                // For AudioAlign, ChStrip and Output8 both map to Outputs. Anything else, and any
                // device type not listed, maps to None.
                if (assignerMasterId.Equals(AssignerRegularity.ChStrip) ||
                    assignerMasterId.Equals(AssignerRegularity.Output8))
                    return AssignerLogicalEndpoint.Outputs;

                return AssignerLogicalEndpoint.None;
            }
            default:
                return AssignerLogicalEndpoint.None;
        }
    }

    internal static void SetParameterSensitivity(OscDeviceType oscDeviceType, DeviceParameterId parameterId, double sensitivityMultiplier)
    {
        // Existing entries are overwritten, so the last multiplier set for a type and id wins.
        if (scaleValue.ContainsKey(oscDeviceType))
        {
            scaleValue[oscDeviceType][parameterId] = sensitivityMultiplier;
        }
        else
        {
            scaleValue[oscDeviceType] = new Dictionary<DeviceParameterId, double> { { parameterId, sensitivityMultiplier } };
        }
    }

    internal static bool TryGetSensitivity(OscDeviceType oscDeviceType, DeviceParameterId parameterId, out double value)
    {
        // A null id would make the inner dictionary lookup throw if that lookup is reached.
        PriroraAssert.Assert(parameterId != null, "id is null");
        value = 1.0;
        Dictionary<DeviceParameterId, double> sensitivities;

        if (scaleValue.TryGetValue(oscDeviceType, out sensitivities) && sensitivities.TryGetValue(parameterId, out value))
        {
            return true;
        }

        // The value is reset because a miss in the inner TryGetValue sets it to 0. Callers
        // therefore get 1.0 on any failure; for example, an unknown type or id scales by 1.0.
        value = 1.0;
        Trace.TraceEvent(TraceEventType.Warning, 0, string.Format("Could not find a hi-res travel multiplier for {0} {1}", oscDeviceType, parameterId));
        return false;
    }

}
