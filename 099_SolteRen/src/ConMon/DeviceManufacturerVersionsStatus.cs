/*
 * Reads a manufacturer versions status message body in a single pass in the constructor. It
 * collects the vendor, the manufacturer and model names, the model version, the serial id, the
 * software and firmware versions with their build numbers, and the capability flags. The versions
 * are stored boxed as ValueType, so calling Equals on them reaches the boxed value's own Equals.
 * ToString joins most fields into one line. Equals compares the fields one by one; the model
 * version string is shown by ToString but is not compared.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace SolteRen.ConMon
{
    unsafe public class DeviceManufacturerVersionsStatus : IEquatable<DeviceManufacturerVersionsStatus>
    {
        private VendorId m_manufacturerId;
        private string m_manufacturerName;
        private string m_modelName;
        private ValueType m_modelVersion;
        private string m_modelVersionString;
        private DeviceId m_serialId;
        private ValueType m_softwareVersion;
        private uint m_softwareVersionBuild;
        private ValueType m_firmwareVersion;
        private uint m_firmwareVersionBuild;
        private uint m_capabilities;

        internal DeviceManufacturerVersionsStatus(conmon_message_body_t* body)
        {
            // A null body throws before any native getter is called.
            if (body == null) { throw new ArgumentNullException("body"); }

            this.m_manufacturerId = new VendorId(Module1.conmon_fenrovo_manf_versions_status_get_manufacturer(body));
            // Native character pointers are copied into managed strings here, so the object does
            // not depend on the body afterwards.
            this.m_manufacturerName = new string(Module1.conmon_fenrovo_manf_versions_status_get_manufacturer_name(body));
            this.m_modelName = new string(Module1.conmon_fenrovo_manf_versions_status_get_model_name(body));
            // The model version comes packed as major.minor.bugfix in 8, 8 and 16 bits.
            uint packed = Module1.conmon_fenrovo_manf_versions_status_get_model_version(body);
            // For example, 0x01020003 gives major 1, minor 2 and bugfix 3. The casts keep the top
            // byte, the next byte and the low 16 bits.
            this.m_modelVersion = new Version((byte)(packed >> 24), (byte)(packed >> 16), (ushort)packed);
            this.m_modelVersionString = new string(Module1.conmon_fenrovo_manf_versions_status_get_model_version_string(body));
            this.m_serialId = new DeviceId(Module1.conmon_fenrovo_manf_versions_status_get_serial_id(body));
            // One version and build pair is reused. The software call fills it and the values are
            // copied out, then the firmware call overwrites it.
            dante_version version;
            dante_version_build build;
            Module1.conmon_fenrovo_manf_versions_status_get_software_version_build(body, &version, &build);
            this.m_softwareVersion = new Version(version);
            this.m_softwareVersionBuild = build.build_number;
            Module1.conmon_fenrovo_manf_versions_status_get_firmware_version_build(body, &version, &build);
            this.m_firmwareVersion = new Version(version);
            this.m_firmwareVersionBuild = build.build_number;
            this.m_capabilities = Module1.conmon_fenrovo_manf_versions_status_get_capabilities(body);
        }

        #region Properties
        public VendorId ManufacturerId
        {
            get { return this.m_manufacturerId; }
        }

        public string ManufacturerName
        {
            get { return this.m_manufacturerName; }
        }

        public string ModelName
        {
            get { return this.m_modelName; }
        }

        public ValueType ModelVersion
        {
            get { return this.m_modelVersion; }
        }

        public string ModelVersionString
        {
            get { return this.m_modelVersionString; }
        }

        public DeviceId SerialId
        {
            get { return this.m_serialId; }
        }

        public ValueType SoftwareVersion
        {
            get { return this.m_softwareVersion; }
        }

        public uint SoftwareVersionBuild
        {
            get { return this.m_softwareVersionBuild; }
        }

        public ValueType FirmwareVersion
        {
            get { return this.m_firmwareVersion; }
        }

        public uint FirmwareVersionBuild
        {
            get { return this.m_firmwareVersionBuild; }
        }

        public uint Capabilities
        {
            get { return this.m_capabilities; }
        }
        #endregion

        /// <summary>
        /// Builds a one-line summary; the serial id and the capability flags are not part of it.
        /// </summary>
        public override string ToString()
        {
            string build_fragment = "build ";

            StringBuilder builder = new StringBuilder();

            builder.Append("Manf ").Append(m_manufacturerName).Append(" (").Append(m_manufacturerId).Append("), ").
                Append("model \"").Append(m_modelName).Append("\" (").Append(m_modelVersionString).Append(")").
                Append("s/w ").Append(m_softwareVersion).Append(build_fragment).Append(m_softwareVersionBuild).
                Append("f/w ").Append(m_firmwareVersion).Append(build_fragment).Append(m_firmwareVersionBuild);

            return builder.ToString();
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool Equals(DeviceManufacturerVersionsStatus other)
        {
            if (object.ReferenceEquals(other, null))
            {
                return false;
            }
            if (object.ReferenceEquals(other, this))
            {
                return true;
            }

            // The && chain stops at the first field that differs. The names use string ==, an
            // ordinal comparison in which two null strings count as equal.
            return (this.m_manufacturerId.Equals(other.m_manufacturerId) &&
                this.m_manufacturerName == other.m_manufacturerName &&
                this.m_modelName == other.m_modelName &&
                this.m_modelVersion.Equals(other.m_modelVersion) &&
                this.m_serialId.Equals(other.m_serialId) &&
                this.m_softwareVersion.Equals(other.m_softwareVersion) &&
                this.m_softwareVersionBuild == other.m_softwareVersionBuild &&
                this.m_firmwareVersion.Equals(other.m_firmwareVersion) &&
                this.m_firmwareVersionBuild == other.m_firmwareVersionBuild &&
                this.m_capabilities == other.m_capabilities);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool Equals(object obj)
        {
            // Null returns false at once. Any other type becomes null through the as cast and also
            // gives false.
            if (obj == null)
            {
                return false;
            }

            return this.Equals(obj as DeviceManufacturerVersionsStatus);
        }
    }
}
