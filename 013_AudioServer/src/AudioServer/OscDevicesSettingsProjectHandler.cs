using System;
using System.Collections.Generic;
using ProtoBuf.Meta;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.OSC;
using PRIRORA.OscControl.Assigner;
using PRIRORA.OscControl.Assigner.Project;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    /// <summary>
    /// Responsible for de/serialising the OSC device settings in the project.
    /// </summary>
    internal class OscDevicesSettingsProjectHandler : Singleton<OscDevicesSettingsProjectHandler>
    {
        /// <summary>
        /// Catch system devices and write to project item.
        /// </summary>
        private OscDevicesSettingsProjectItem _OscDevicesSettingsProjectItem;

        /// <summary>
        /// Initializes a new instance of the <see cref="OscDevicesSettingsProjectHandler"/> class.
        /// </summary>
        public OscDevicesSettingsProjectHandler()
        {
            RegisterProjectItem();
        }

        /// <summary>
        /// Sets up to serialise/deserialise ourselves.
        /// </summary>
        private void RegisterProjectItem()
        {
            var project = Singleton<Project>.Instance.Client;

            // The project item reaches the settings manager only through these three callbacks:
            // read the settings, test the changed flag, clear it.
            _OscDevicesSettingsProjectItem = new OscDevicesSettingsProjectItem(
                    GetDevicesSettings,
                        HasDataChanged,
                            ClearDataChangedFlag
                                );


            // Registered with LZ4 as the default scheme; GetSerializationScheme also returns LZ4
            // for every protocol version.
            project.AddProjectItem(_OscDevicesSettingsProjectItem, MementoSerializationScheme.DataContractLz4, false);
            // The protobuf model must know the memento subtype, or project data for it could not
            // be read or written through ProjectMemento.
            project.AddProtoBufSerialization(_OscDevicesSettingsProjectItem, OscDevicesSettingsProjectHandler.CreateSchema());
            // The memento type is listed as a known type so the data-contract serializer can
            // handle it.
            project.AddDataContractLz4Serialization(_OscDevicesSettingsProjectItem, new List<Type> { typeof(OscDevicesSettingsMemento) }, null);
            project.RegisterItemSerializationSchemeCallback(_OscDevicesSettingsProjectItem, GetSerializationScheme);

            // Raised when project data is loaded into the item; the settings manager rebuilds its
            // devices from it.
            _OscDevicesSettingsProjectItem.DataChanged += OscDevicesSettingsProjectItem_OnDataChanged;
        }

        /// <summary>
        /// Handle the event where an Osc device has been added/removed.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The OscDevices event arguments.</param>
        private void OscDevicesSettingsProjectItem_OnDataChanged(object sender, OscDevicesDataEventArgs e)
        {
            OscDeviceSettingsManager.Instance.BuildOscDevicesSettingsFromData(e.OscDevicesData);
        }

        /// <summary>
        /// Get the OSC device settings data.
        /// </summary>
        /// <returns>The device data.</returns>
        private OscDevicesData GetDevicesSettings()
        {
            return OscDeviceSettingsManager.Instance.GetDevicesSettings();
        }

        /// <summary>
        /// Indicates whether the OSC device data has changed.
        /// </summary>
        /// <returns>True if the device data has changed.</returns>
        private bool HasDataChanged()
        {
            return OscDeviceSettingsManager.Instance.ParameterDataChanged;
        }

        /// <summary>
        /// Reset the data changed flag.
        /// </summary>
        private void ClearDataChangedFlag()
        {
            OscDeviceSettingsManager.Instance.ClearParameterDataChangedFlag();
        }

        /// <summary>
        /// Returns the type model used for serialising/deserialising the OSC settings faster.
        /// </summary>
        /// <returns><see cref="RuntimeTypeModel"/>.</returns>
        private static RuntimeTypeModel CreateSchema()
        {
            var model = TypeModel.Create();

            // Tag 100 is the field number that marks this subtype inside a ProjectMemento stream;
            // changing it would stop existing project files from reading back.
            model[typeof(ProjectMemento)].AddSubType(100, typeof(OscDevicesSettingsMemento));

            return model;
        }

        /// <summary>
        /// Returns the serialisation scheme.
        /// </summary>
        /// <param name="version">Protocol version.</param>
        /// <returns>The serialisation scheme for OSC settings.</returns>
        private MementoSerializationScheme GetSerializationScheme(int version)
        {
            // The version is ignored; every protocol version uses LZ4.
            return MementoSerializationScheme.DataContractLz4;
        }
    }
}
