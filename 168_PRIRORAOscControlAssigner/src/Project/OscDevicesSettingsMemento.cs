/*
 * Protobuf contract wrapping one OscDevicesData as member 1 for saving in a project; the
 * parameterless constructor leaves the data null.
 */
using ProtoBuf;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.OSC;

namespace PRIRORA.OscControl.Assigner.Project
{
    [ProtoContract]
    public class OscDevicesSettingsMemento : ProjectMemento
    {
        public OscDevicesSettingsMemento()
        {
        }

        public OscDevicesSettingsMemento(OscDevicesData parameterData)
        {
            m_parameterData = parameterData;
        }

        [ProtoMember(1)]
        private readonly OscDevicesData m_parameterData;

        public OscDevicesData ParameterData => m_parameterData;
    }
}
