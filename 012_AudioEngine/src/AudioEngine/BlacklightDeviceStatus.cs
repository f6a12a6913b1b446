/*
 * Holds what is known about one Blacklight port on one DSP core and derives a device type from it.
 * The version words, HcType, location and option flags are the inputs. DeviceType checks the
 * version words first and only then looks at HcType. DeviceSpecification and ToString both build
 * on DeviceType, so a null type means no specification and prints as "n/a". All state is in plain
 * fields behind settable properties, so the result reflects whatever values were set last.
 */
using System;
using System.Text;

using PRIRORA.AudioEngineLib;
using PRIRORA.AudioEngineLib.IO;
using PRIRORA.Blacklight;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.Redundancy;

using Options;

namespace AudioEngine
{
    internal sealed class BlacklightDeviceStatus
    {
        /// <summary>
        /// Equal to 32768. DeviceType reports CardVersionLow for any nonzero lower version below
        /// this, so only lower versions of 32768 or more go on to the HcType switch.
        /// </summary>
        public const int blg_NotUsed = 1 << 15;

        /// <summary>
        /// Only the location is set here. The version fields start at zero, so DeviceType reports
        /// Unused until a nonzero LowerVer is assigned.
        /// </summary>
        public BlacklightDeviceStatus()
        {
            deviceLocation = BlacklightDeviceLocation.External;
        }

        public RedundancyRank DspCoreRedundancyRank
        {
            get { return dspCoreRedundancyRank; }
            set { dspCoreRedundancyRank = value; }
        }
        
        public int BlacklightPortIndex
        {
            get { return blacklightPortIndex; }
            set { blacklightPortIndex = value; }
        }

        public UInt32 LowerVer
        {
            get { return lowerVer; }
            set { lowerVer = value; }
        }

        public UInt32 UpperVer
        {
            get { return upperVer; }
            set { upperVer = value; }
        }

        public HcDeviceType HcType
        {
            get { return hcType; }
            set { hcType = value; }
        }

        public BlacklightDeviceLocation DeviceLocation
        {
            get { return deviceLocation; }
            set { deviceLocation = value; }
        }

        public Boolean DeviceHasSrc
        {
            get { return deviceHasSrc; }
            set { deviceHasSrc = value; }
        }

        public SampleRateStatus DanteSampleRateStatus
        {
            get { return danteSampleRateStatus; }
            set { danteSampleRateStatus = value; }
        }

        /// <summary>
        /// The checks run in a fixed order and the first match wins. For example, lowerVer 0 gives
        /// Unused, lowerVer 40000 with upperVer 5 gives SoftCardCollision, and lowerVer 100 with
        /// upperVer 0 gives CardVersionLow. Only lowerVer of 32768 or more with upperVer 0 reaches
        /// the HcType switch.
        /// </summary>
        public BlacklightDeviceType? DeviceType
        {
            get
            {
                if (lowerVer == 0)
                    return BlacklightDeviceType.Unused;

                if (upperVer != 0)
                    return BlacklightDeviceType.SoftCardCollision;

                if (lowerVer < blg_NotUsed)
                    return BlacklightDeviceType.CardVersionLow;

                // Both ZenleLinBridge cases and the BlacklightBridge case fall back to Unused when
                // their option is off. Any HcType with no case of its own, such as
                // BlacklightBridgeSrc, reaches default and yields null.
                switch (HcType)
                {
                    case HcDeviceType.None:
                        return BlacklightDeviceType.Unused;

                    case HcDeviceType.ZenleLinBridge:
                        if (!Options.Options.SupportsZenleLinBridge)
                            return BlacklightDeviceType.Unused;
                        else
                            return deviceLocation == BlacklightDeviceLocation.Internal ? BlacklightDeviceType.InternalZenleLinBridge : BlacklightDeviceType.ExternalZenleLinBridge;

                    case HcDeviceType.ZenleLinBridgeSrc:
                        if (!Options.Options.SupportsZenleLinBridge)
                            return BlacklightDeviceType.Unused;
                        else
                            return deviceLocation == BlacklightDeviceLocation.Internal ? BlacklightDeviceType.InternalZenleLinBridgeSrc : BlacklightDeviceType.ExternalZenleLinBridgeSrc;

                    case HcDeviceType.BlacklightBridge:
                        return Options.Options.SupportsBlacklightBridge ? BlacklightDeviceType.BlacklightIIBridge : BlacklightDeviceType.Unused;

                    default:
                        return null;
                }
            }
        }

        public BlacklightDeviceSpecification DeviceSpecification
        {
            get
            {
                // DeviceType is read once into a local so that the null check and the Value read
                // below use the same result.
                BlacklightDeviceType? deviceType = DeviceType;
                if (deviceType == null)
                    return null;

                return new BlacklightDeviceSpecification(DspCoreRedundancyRank, BlacklightPortIndex, deviceType.Value);
            }
        }

        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder("BlacklightDeviceStatus ")
                .Append("[DSP core: ")        .Append(dspCoreRedundancyRank)   .Append("]")
                .Append("[BL port: ")         .Append(blacklightPortIndex)     .Append("]")
                .Append("[")                  .Append(DeviceType ?? (Object)"n/a")                      .Append("]")
                .Append("[")                  .Append(deviceLocation)          .Append("]")
                .Append("[SRC: ")             .Append(deviceHasSrc)            .Append("]")
                .Append("[Dante Sample Rate: ").Append(DanteSampleRateStatus.SampleRate).Append("]")
                .Append("[ver: ")             .Append(upperVer).Append("|").Append(lowerVer).Append("]");
            return stringBuilder.ToString();
        }

        private RedundancyRank dspCoreRedundancyRank;
        private int blacklightPortIndex;
        private UInt32 lowerVer;
        private UInt32 upperVer;
        private HcDeviceType hcType;
        private BlacklightDeviceLocation deviceLocation;
        private Boolean deviceHasSrc;
        private SampleRateStatus danteSampleRateStatus;
    }
}
