using System.Text;
using PRIRORA.AudioEngineLib.IO;
using PRIRORA.Blacklight;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.Redundancy;

namespace AudioEngine
{
    /// <summary>
    /// Describes one device report for a single Blacklight port on one DSP core set; the type is
    /// worked out on demand from the version halves and HcType.
    /// </summary>
    internal sealed class BlacklightDeviceInfo
    {
        // Lower version numbers below this value identify internal devices.
        public const int InternalDeviceIdLimit = 32768;

        /// <summary>
        /// Location starts as External, so a device whose location is never set resolves to the
        /// external bridge variants.
        /// </summary>
        public BlacklightDeviceInfo()
        {
            // Assume first that the device is external unless we ascertain otherwise.
            // basic private property initialization
            this.DeviceLocation = BlacklightDeviceLocation.External;
        }

        ///<summary>
        ///   Gets the bitmask containing the cores that provide access to this device.
        ///</summary>
        ///<returns>
        ///   The DSP core bitmask.
        ///</returns>
        public RedundancyRank DspCoreRedundancyRank { get; set; }

        ///<summary>
        ///   Get or sets the index of the Blacklight port that the device is connected to.
        ///</summary>
        ///<returns>
        ///   The port index.
        ///</returns>
        public int BlacklightPortIndex { get; set; }

        ///<summary>
        ///   Gets the lower half of the device's version number.
        ///</summary>
        ///<returns>
        ///   The lower version number.
        ///</returns>
        public uint LowerVer { get; set; }

        ///<summary>
        ///   Gets the upper half of the device's version number.
        ///</summary>
        ///<returns>
        ///   The upper version number.
        ///</returns>
        public uint UpperVer { get; set; }

        ///<summary>
        ///   Gets the BlacklightDeviceLocation (internal or external).
        ///</summary>
        ///<returns>
        ///  Device is internal or external.
        ///</returns>
        public BlacklightDeviceLocation DeviceLocation { get; set; }

        public HcDeviceType HcType { get; set; }

        /// <summary>
        /// Whether the device has an SRC.
        /// </summary>
        public bool DeviceHasSrc { get; set; }

        public SampleRateStatus DanteSampleRateStatus { get; set; }

        /// <summary>
        /// Resolves the partition we are looking for from the device number sent by DSP.
        /// </summary>
        public BlacklightDeviceType? DeviceType
        {
            // Checks run in order. Zero LowerVer means None even if UpperVer is set; any nonzero
            // UpperVer means External; only then is LowerVer compared with the internal limit.
            get
            {
                if (LowerVer == 0) // lower 16 bits of device ID
                {
                    return BlacklightDeviceType.None;
                }
                if (UpperVer != 0) // upper 16 bits of device ID
                {
                    return BlacklightDeviceType.External;
                }
                // This literal equals InternalDeviceIdLimit, so changing the constant alone does
                // not move this boundary.
                if (LowerVer < 32768)
                {
                    return BlacklightDeviceType.Internal;
                }
                // LowerVer is 32768 or more and UpperVer is zero, for example 40000|0. Only here
                // does HcType matter, and it must be filled in before this getter is read.
                return ResolveHcDeviceType();
            }
        }

        /// <summary>
        /// Resolves the partition we are looking for from the device number sent by DSP, bundled with
        /// the original slot index and DSP core to simplify consumption in the calling code.
        /// Returns a null if the the attempt at resolving the device type failed.
        /// </summary>
        public BlacklightDeviceSpecification DeviceSpecification
        {
            // DeviceType is read once so that the null check and the value passed on come from the
            // same result.
            get
            {
                BlacklightDeviceType? device = DeviceType;
                 if (device == null)
                {
                    // Null here means HcType held a value the resolver does not map.
                    return null;
                }
                return new BlacklightDeviceSpecification(DspCoreRedundancyRank, BlacklightPortIndex,
                                                         device.Value);

            }
        }

        /// <summary>
        ///   Calling this will return a string representation of this instance.
        /// </summary>
        /// <returns>
        ///   A string representation of this instance.
        /// </returns>
        public override string ToString()
        {
            var sb = new StringBuilder("BlacklightDeviceStatus ")
                .Append("[DSP core: ").Append(DspCoreRedundancyRank).Append("]")
                .Append("[BL port: ").Append(BlacklightPortIndex).Append("]")
                .Append("[");

            BlacklightDeviceType? blacklightDeviceType = DeviceType;

            // A null device type is printed as "n/a". DanteSampleRateStatus is dereferenced
            // without a check, so this throws while it is still null.
            return sb.Append(blacklightDeviceType.HasValue ? (object)blacklightDeviceType.GetValueOrDefault() : "n/a").Append("]")
                .Append("[").Append(DeviceLocation).Append("]")
                .Append("[SRC: ").Append(DeviceHasSrc).Append("]")
                .Append("[Dante Sample Rate: ").Append(DanteSampleRateStatus.SampleRate).Append("]")
                .Append("[ver: ").Append(UpperVer).Append("|" ).Append(LowerVer).Append("]")
                .ToString();
        }

        /// <summary>
        /// Returns null for any HcType without a case, and that includes BlacklightBridgeSrc. When
        /// a feature option is off, a supported bridge resolves to None rather than null.
        /// </summary>
        private BlacklightDeviceType? ResolveHcDeviceType()
        {
            switch( HcType )
            {
            case HcDeviceType.None: // No device attached.
                return BlacklightDeviceType.None;

            case HcDeviceType.ZenleLinBridge: // Dante device without SRC.
                if (!Options.Options.SupportsZenleLinBridge)
                {
                    return BlacklightDeviceType.None;
                }
                return DeviceLocation == BlacklightDeviceLocation.Internal
                    ? BlacklightDeviceType.DanteDeviceBridgeInternalNoSrc
                    : BlacklightDeviceType.DanteDeviceBridgeExternalNoSrc;

            case HcDeviceType.ZenleLinBridgeSrc: // Dante device with SRC.
                if (!Options.Options.SupportsZenleLinBridge)
                {
                    return BlacklightDeviceType.None;
                }
                return DeviceLocation == BlacklightDeviceLocation.Internal
                    ? BlacklightDeviceType.DanteDeviceBridgeInternalSrc
                    : BlacklightDeviceType.DanteDeviceBridgeExternalSrc;

            case HcDeviceType.BlacklightBridge: // Blacklight bridge.
                return Options.Options.SupportsBridgeDevices ? BlacklightDeviceType.BlacklightDeviceBridge : BlacklightDeviceType.None;

            case HcDeviceType.XLightBridge: // X-Light bridge.
                return Options.Options.SupportsBridgeDevices ? BlacklightDeviceType.XLightDeviceBridge : BlacklightDeviceType.None;

            default: // Something bad happened.
                return null;
            }
        }
    }
}
