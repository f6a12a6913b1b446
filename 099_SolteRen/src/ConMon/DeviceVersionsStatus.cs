/*
 * Reads a device versions status message body in the constructor. It collects the software and
 * firmware versions with their build numbers, the API and uboot versions, the model id and name,
 * and the capability flags. CheckCapability tests the flag word against a whole capability mask,
 * and CanReset uses it for the reset capability. ToString gives a one-line summary. Equals
 * compares every field in turn and stops at the first one that differs.
 */
using System;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text;

namespace SolteRen.ConMon
{
    unsafe public class DeviceVersionsStatus : IEquatable<DeviceVersionsStatus>
    {
        private ValueType m_danteSoftwareVersion;
        private uint m_danteSoftwareVersionBuild;
        private ValueType m_danteFirmwareVersion;
        private uint m_danteFirmwareVersionBuild;
        private ValueType m_danteApiVersion;
        private ValueType m_ubootVersion;
        private FenrovoModelId m_modelId;
        private string m_modelName;
        private uint m_capabilities;

        internal DeviceVersionsStatus(conmon_message_body_t* body)
        {
            // A null body throws before any native getter is called.
            if (body == null) { throw new ArgumentNullException("body"); }

            // One version and build pair is reused. The software call fills it and the values are
            // copied out, then the firmware call overwrites it.
            dante_version version;
            dante_version_build build;
            Module1.conmon_fenrovo_versions_status_get_dante_software_version_build(body, &version, &build);
            this.m_danteSoftwareVersion = new Version(version);
            this.m_danteSoftwareVersionBuild = build.build_number;
            Module1.conmon_fenrovo_versions_status_get_dante_firmware_version_build(body, &version, &build);
            this.m_danteFirmwareVersion = new Version(version);
            this.m_danteFirmwareVersionBuild = build.build_number;
            // The API and uboot versions come packed as major.minor.bugfix in 8, 8 and 16 bits.
            uint packed = Module1.conmon_fenrovo_versions_status_get_dante_api_version(body);
            // For example, 0x0A000010 gives 10.0.16: the top byte is 10, the next byte is 0 and
            // the low 16 bits are 16.
            this.m_danteApiVersion = new Version((byte)(packed >> 24), (byte)(packed >> 16), (ushort)packed);
            packed = Module1.conmon_fenrovo_versions_status_get_uboot_version(body);
            // packed is reused for the uboot version only after the API version has been stored.
            this.m_ubootVersion = new Version((byte)(packed >> 24), (byte)(packed >> 16), (ushort)packed);
            // The model id is read as the eight bytes FenrovoModelId wraps. The name is copied
            // into a managed string, so neither depends on the body afterwards.
            this.m_modelId = new FenrovoModelId(Module1.conmon_fenrovo_versions_status_get_dante_model_id(body));
            this.m_modelName = new string(Module1.conmon_fenrovo_versions_status_get_dante_model_name(body));
            this.m_capabilities = Module1.conmon_fenrovo_versions_status_get_capability_flags(body);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        private bool CheckCapability(conmon_capability capability)
        {
            // Gives true only when every bit of the capability is set in the flags. For a one-bit
            // capability this is a plain bit test, and a capability of 0 always gives true.
            return ((this.m_capabilities & (uint)capability) == (uint)capability);
        }

        #region Properties
        public ValueType DanteSoftwareVersion
        {
            get { return this.m_danteSoftwareVersion; }
        }

        public uint DanteSoftwareVersionBuild
        {
            get { return this.m_danteSoftwareVersionBuild; }
        }

        public ValueType DanteFirmwareVersion
        {
            get { return this.m_danteFirmwareVersion; }
        }

        public uint DanteFirmwareVersionBuild
        {
            get { return this.m_danteFirmwareVersionBuild; }
        }

        public ValueType DanteApiVersion
        {
            get { return this.m_danteApiVersion; }
        }

        public ValueType UbootVersion
        {
            get { return this.m_ubootVersion; }
        }

        public FenrovoModelId AudModelId
        {
            get { return this.m_modelId; }
        }

        public string ModelName
        {
            get { return this.m_modelName; }
        }

        public uint Capabilities
        {
            get { return this.m_capabilities; }
        }

        public bool CanReset
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return this.CheckCapability(conmon_capability.CONMON_CAPABILITY_RESET); }
        }
        #endregion

        /// <summary>
        /// The build numbers and the capability flags are not part of this summary.
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();

            builder.Append("f/w v").Append(m_danteSoftwareVersion).Append(", h/w v").Append(m_danteFirmwareVersion).
                Append(", dapi v").Append(m_danteApiVersion).Append(", uboot v").Append(m_ubootVersion).Append(", ").
                Append("model:\"").Append(m_modelName).Append("\" (").Append(m_modelId).Append(")");

            return builder.ToString();
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool Equals(DeviceVersionsStatus other)
        {
            if (object.ReferenceEquals(other, null))
            {
                return false;
            }
            if (object.ReferenceEquals(other, this))
            {
                return true;
            }
            // The version fields are boxed values, so their Equals compares the contained
            // versions, not references.
            return (this.m_danteSoftwareVersion.Equals(other.m_danteSoftwareVersion) &&
                this.m_danteSoftwareVersionBuild == other.m_danteSoftwareVersionBuild &&
                this.m_danteFirmwareVersion.Equals(other.m_danteFirmwareVersion) &&
                this.m_danteFirmwareVersionBuild == other.m_danteFirmwareVersionBuild &&
                this.m_danteApiVersion.Equals(other.m_danteApiVersion) &&
                this.m_ubootVersion.Equals(other.m_ubootVersion) &&
                this.m_modelId.Equals(other.m_modelId) &&
                this.m_modelName.Equals(other.m_modelName) &&
                this.m_capabilities == other.m_capabilities);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool Equals(object obj)
        {
            // Null returns false at once; any other type becomes null through the as cast and
            // gives false.
            if (obj == null)
            {
                return false;
            }
            return this.Equals(obj as DeviceVersionsStatus);
        }
    }
}
