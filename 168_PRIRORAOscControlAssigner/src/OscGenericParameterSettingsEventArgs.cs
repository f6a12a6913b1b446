/*
 * Event data for the generic parameter settings of one device. GenericParameterSettings pairs a
 * label with an LED colour, and the event arguments map each DeviceParameterId to one of these for
 * a single device index. Both types are set only in their constructors.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.OscControl.Assigner
{
    public class OscGenericParameterSettingsEventArgs : EventArgs
    {
        public OscGenericParameterSettingsEventArgs(
            int deviceIndex,
            Dictionary<DeviceParameterId, GenericParameterSettings> parameterSettingsByParameterId)
        {
            DeviceIndex = deviceIndex;
            ParameterSettingsByParameterId = parameterSettingsByParameterId;
        }

        public int DeviceIndex { get; }

        public Dictionary<DeviceParameterId, GenericParameterSettings> ParameterSettingsByParameterId { get; }
    }

    public class GenericParameterSettings
    {
        public GenericParameterSettings(string label, NetworkTypes.LedColourType colour)
        {
            Label = label;
            Colour = colour;
        }

        public string Label { get; }
        public NetworkTypes.LedColourType Colour { get; }
    }
}
