/*
 * Tracks which Blacklight device type is detected on each port for each redundancy rank, and
 * raises an event when one changes. Hardware status reports arrive as
 * BlacklightDeviceStatusEventArgs. BlacklightDeviceStatus derives a device type from its version
 * numbers, HcType, location and product family, and packs it into an immutable
 * BlacklightDeviceSpecification. The singleton announcer keeps the last type per rank and port and
 * raises DetectedDeviceChanged only when the stored type differs, so repeated reports are dropped.
 * Debug builds can inject a detection through the same path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.UtilsLib;

namespace PRIRORA.Blacklight
{
    /// <summary>
    /// A class that announces what kind of BlacklightDeviceType is found.
    /// </summary>
    public class BlacklightDeviceDetectionAnnouncer
    {
        public const BlacklightDeviceType DefaultBlacklightDeviceType = BlacklightDeviceType.None;

        /// <summary>
        /// One array per RedundancyRank value, each with numberOfBlacklightPorts entries that start
        /// at None. This instance initializer reads a static field, which works because static
        /// initializers finish before any instance is created.
        /// </summary>
        readonly Dictionary< RedundancyRank, BlacklightDeviceType[] >
            blacklightDeviceDetections =
                Enum.GetValues(typeof (RedundancyRank))
                    .Cast< RedundancyRank >()
                    .ToDictionary(
                        rank => rank,
                        rank => Enumerable
                                    .Repeat(
                                        BlacklightDeviceType.None,
                                        numberOfBlacklightPorts)
                                    .ToArray());

        static readonly SeverityTraceSource TraceSource =
            new SeverityTraceSource(
                nameof(BlacklightDeviceDetectionAnnouncer),
                System.Diagnostics.SourceLevels.Information);

        /// <summary>
        /// Builds the single instance on first access to Instance, using Lazy's default thread-safe
        /// mode.
        /// </summary>
        static readonly Lazy< BlacklightDeviceDetectionAnnouncer > Lazy =
            new Lazy< BlacklightDeviceDetectionAnnouncer >();

        /// <summary>
        /// Two entries per per-card maximum, so valid port indexes run from 0 to this count minus
        /// one.
        /// </summary>
        static readonly Int32 numberOfBlacklightPorts =
            AssignerRegularityHelper.Max(AssignerRegularity.PerBlacklightCard) * 2;

        /// <summary>
        /// Each call adds another subscription. A report is then handled once per subscription, and
        /// every pass after the first changes nothing because the stored type already matches.
        /// </summary>
        public void SetHardwareStatusChangeAnnouncer(
            IAnnouncesBlacklightHardwareStatusChanges hardwareStatusChangeAnnouncer)
        {
            PriroraAssert.Assert(hardwareStatusChangeAnnouncer != null);
            hardwareStatusChangeAnnouncer
                .BlacklightDeviceStatusChanged +=
                    OnBlacklightDeviceStatusChanged;
        }

        public static BlacklightDeviceDetectionAnnouncer Instance
        {
            get { return Lazy.Value; }
        }

        /// <summary>
        /// Calls are compiled out of callers built without DEBUG. The injected detection goes
        /// through the same bounds and change checks as a real report. It throws
        /// InvalidOperationException when those checks reject it, for example an out-of-range port
        /// or an unchanged type.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        public void FakeDetectionOfDeviceType(
            RedundancyRank environmentRedundancyRank,
            Int32 blacklightPortIndex,
            BlacklightDeviceType deviceType,
            PhysicalAddress macAddress)
        {
            var deviceSpecification =
                new BlacklightDeviceSpecification(
                        environmentRedundancyRank,
                        blacklightPortIndex,
                        deviceType,
                        macAddress);

            TraceSource.TraceEvent(
                System.Diagnostics.TraceEventType.Warning,
                0,
                "Faking detection: {0}",
                deviceSpecification);

            if (!OnBlacklightDeviceDetected(deviceSpecification))
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Event for when a Blacklight device's status changes.
        /// </summary>
        public event EventHandler< BlacklightDeviceSpecificationEventArgs >
            DetectedDeviceChanged;

        void OnBlacklightDeviceStatusChanged(
            Object sender,
            BlacklightDeviceStatusEventArgs e)
        {
            PriroraAssert.Assert(e != null, "BlacklightDeviceStatusEventArgs e is null.");
            var deviceSpecification = e.BlacklightDeviceStatus.DeviceSpecification;
            // A null specification means the status could not be classified, and such a status is
            // skipped.
            if (deviceSpecification != null)
            {
                // The changed flag is ignored here; only the fake path treats a rejection as an
                // error.
                OnBlacklightDeviceDetected(deviceSpecification);
            }
        }

        /// <summary>
        /// Returns true only when the stored type for the rank and port changed, and then raises
        /// the event. Example: port 3 at None reported as Twin stores Twin and returns true; a
        /// second Twin report returns false and raises nothing.
        /// </summary>
        Boolean OnBlacklightDeviceDetected(
            BlacklightDeviceSpecification blacklightDeviceSpecification)
        {
            // The indexer throws for a rank value outside the enum, since only defined ranks have
            // arrays.
            var blacklightDeviceDetectionArray =
                blacklightDeviceDetections[
                    blacklightDeviceSpecification.EnvironmentRedundancyRank];

            var blacklightPortIndex =
                blacklightDeviceSpecification.BlacklightPortIndex;

            // An out-of-range index is rejected instead of throwing.
            if (blacklightPortIndex < 0 ||
                blacklightPortIndex >= blacklightDeviceDetectionArray.Length)
            {
                return false;
            }

            var deviceType = blacklightDeviceSpecification.DeviceType;

            if (blacklightDeviceDetectionArray[blacklightPortIndex] ==
                deviceType)
            {
                return false;
            }

            // The new type is stored before the event is raised. A handler that causes another
            // report with the same type for this port therefore sees it as unchanged.
            blacklightDeviceDetectionArray[blacklightPortIndex] = deviceType;

            OnBlacklightDeviceDetected(
                new BlacklightDeviceSpecificationEventArgs(blacklightDeviceSpecification));

            return true;
        }

        void OnBlacklightDeviceDetected(
            BlacklightDeviceSpecificationEventArgs blacklightDeviceSpecificationEventArgs)
        {
            // The null-conditional call skips raising when there are no subscribers.
            DetectedDeviceChanged?.Invoke(this,blacklightDeviceSpecificationEventArgs);
        }
    }

    /// <summary>
    /// This class holds name related information that together uniquely identify a Blacklight device.
    /// </summary>
    public sealed class BlacklightDeviceSpecification
    {
        readonly RedundancyRank environmentRedundancyRank;
        readonly Int32 blacklightPortIndex;
        readonly BlacklightDeviceType deviceType;
        readonly PhysicalAddress macAddress;

        /// <summary>
        /// Stores the values without checks; the announcer later rejects a port index outside its
        /// table.
        /// </summary>
        public BlacklightDeviceSpecification(
            RedundancyRank environmentRedundancyRank,
            Int32 blacklightPortIndex,
            BlacklightDeviceType deviceType,
            PhysicalAddress macAddress)
        {
            this.environmentRedundancyRank = environmentRedundancyRank;
            this.blacklightPortIndex = blacklightPortIndex;
            this.deviceType = deviceType;
            this.macAddress = macAddress;
        }

        public RedundancyRank EnvironmentRedundancyRank
        {
            get { return environmentRedundancyRank; }
        }

        public Int32 BlacklightPortIndex
        {
            get { return blacklightPortIndex; }
        }

        public BlacklightDeviceType DeviceType
        {
            get { return deviceType; }
        }

        public PhysicalAddress MacAddress
        {
            get { return macAddress; }
        }

        /// <summary>
        /// Example output: BlacklightDeviceSpecification [Rank: Main][BL port: 3][Twin], followed
        /// by the MAC in brackets.
        /// </summary>
        public override String ToString()
        {
            return new System.Text.StringBuilder("BlacklightDeviceSpecification ")
                .Append("[Rank: ").Append(EnvironmentRedundancyRank).Append("]")
                .Append("[BL port: ").Append(BlacklightPortIndex).Append("]")
                .Append("[").Append(DeviceType).Append("]")
                .Append("[").Append(MacAddress).Append("]")
                .ToString();
        }
    }

   
    /// <summary>
    /// Carries one specification to DetectedDeviceChanged handlers. The value is set once in the
    /// constructor and is not checked for null.
    /// </summary>
    public class BlacklightDeviceSpecificationEventArgs : EventArgs
    {
        BlacklightDeviceSpecification
            blacklightDeviceSpecification;

        public BlacklightDeviceSpecificationEventArgs(
            BlacklightDeviceSpecification
                blacklightDeviceSpecification)
        {
            BlacklightDeviceSpecification = blacklightDeviceSpecification;
        }

        public BlacklightDeviceSpecification
            BlacklightDeviceSpecification
        {
            get { return blacklightDeviceSpecification; }
            private set { blacklightDeviceSpecification = value; }
        }
    }

    /// <summary>
    /// Mutable status of the device on one Blacklight port. DeviceType and DeviceSpecification are
    /// recomputed from it on each read.
    /// </summary>
    public sealed class BlacklightDeviceStatus
    {
        /// <summary>
        /// Threshold that DeviceType compares with LowerVer: lower values mean Single, and values
        /// at or above it go to NxDeviceType.
        /// </summary>
        public const Int32 MinimumDanteVer = 32768;

        RedundancyRank dspCoreRedundancyRank;
        Int32 blacklightPortIndex;
        UInt32 lowerVer;
        UInt32 upperVer;
        HcDeviceType hcDeviceType;
        BlacklightDeviceLocation deviceLocation;
        Boolean deviceHasSrc;
        SampleRateStatus danteSampleRateStatus;
        PhysicalAddress macAddress;

        /// <summary>
        /// Private, so instances come only from BuildForLive and BuildForBroadcast. HcType,
        /// DanteSampleRateStatus and MacAddress keep their defaults until set through properties.
        /// </summary>
        BlacklightDeviceStatus(
            Int32 blacklightPortIndex,
            UInt32 lowerVer,
            UInt32 upperVer,
            RedundancyRank dspCoreRedundancyRank = RedundancyRank.Main,
            BlacklightDeviceLocation deviceLocation = BlacklightDeviceLocation.External,
            Boolean deviceHasSrc = false)
        {
            BlacklightPortIndex = blacklightPortIndex;
            LowerVer = lowerVer;
            UpperVer = upperVer;
            DspCoreRedundancyRank = dspCoreRedundancyRank;
            DeviceLocation = deviceLocation;
            DeviceHasSrc = deviceHasSrc;
        }

        /// <summary>
        /// Live consoles always use the Main rank, an External location and no SRC.
        /// </summary>
        public static BlacklightDeviceStatus BuildForLive(
            Int32 blacklightPortIndex, UInt32 lowerVer, UInt32 upperVer)
        {
            return new BlacklightDeviceStatus(
                blacklightPortIndex, lowerVer, upperVer, RedundancyRank.Main);
        }

        public static BlacklightDeviceStatus
            BuildForBroadcast(Int32 blacklightPortIndex,
                              UInt32 lowerVer,
                              UInt32 upperVer,
                              RedundancyRank dspCoreRedundancyRank,
                              BlacklightDeviceLocation deviceLocation,
                              Boolean deviceHasSrc)
        {
            // Passes every argument through, unlike BuildForLive, which keeps the constructor
            // defaults for location and SRC.
            return new BlacklightDeviceStatus(
                blacklightPortIndex,
                lowerVer,
                upperVer,
                dspCoreRedundancyRank,
                deviceLocation,
                deviceHasSrc);
        }

        public RedundancyRank DspCoreRedundancyRank
        {
            get { return dspCoreRedundancyRank; }
            set { dspCoreRedundancyRank = value; }
        }

        public Int32 BlacklightPortIndex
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
            get { return hcDeviceType; }
            set { hcDeviceType = value; }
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

        public PhysicalAddress MacAddress
        {
            get { return macAddress; }
            set { macAddress = value; }
        }

        /// <summary>
        /// The checks run in a fixed order, and reordering them changes the result. Zero lower
        /// version means None. Any nonzero upper version means Twin, whatever the lower one
        /// is. A lower version below the threshold means Single. Anything else is decided by
        /// HcType. The result is null only for an HcType not listed there.
        /// </summary>
        public BlacklightDeviceType? DeviceType
        {
            get
            {
                // Example: LowerVer 0 with UpperVer 5 gives None, because this test comes before
                // the Twin test.
                if (LowerVer == 0)
                {
                    return BlacklightDeviceType.None;
                }

                if (UpperVer != 0)
                {
                    return BlacklightDeviceType.Twin;
                }

                // Example with UpperVer 0: LowerVer 100 gives Single, while LowerVer 40000 is
                // classified by HcType.
                if (LowerVer < MinimumDanteVer)
                {
                    return BlacklightDeviceType.Single;
                }

                return NxDeviceType();
            }
        }

        /// <summary>
        /// Sets only the three inputs DeviceType reads. Rank, location and SRC stay as they are, so
        /// the forced result can still depend on DeviceLocation.
        /// </summary>
        public void ForceDeviceType(UInt32 lowerVer, UInt32 upperVer, HcDeviceType hcDeviceType)
        {
            LowerVer = lowerVer;
            UpperVer = upperVer;
            HcType = hcDeviceType;
        }

        public BlacklightDeviceSpecification DeviceSpecification
        {
            get
            {
                // Read once, since each DeviceType access recomputes the classification.
                var deviceType = DeviceType;

                if (deviceType == null)
                {
                    return null;
                }

                return new BlacklightDeviceSpecification(
                    DspCoreRedundancyRank, BlacklightPortIndex, deviceType.Value, MacAddress);
            }
        }

        /// <summary>
        /// A null DeviceType prints as n/a, and versions print upper first, then lower, separated
        /// by a bar.
        /// </summary>
        public override String ToString()
        {
            return new System.Text.StringBuilder("BlacklightDeviceStatus ")
                .Append("[DSP core: ").Append(DspCoreRedundancyRank).Append("]")
                .Append("[BL port: ").Append(BlacklightPortIndex).Append("]")
                .Append("[").Append(DeviceType?.ToString() ?? "n/a").Append("]")
                .Append("[").Append(DeviceLocation).Append("]")
                .Append("[SRC: ").Append(DeviceHasSrc).Append("]")
                .Append("[Dante Sample Rate: ").Append(DanteSampleRateStatus.SampleRate).Append("]")
                .Append("[MAC Address: ").Append(MacAddress).Append("]")
                .Append("[ver: ").Append(UpperVer).Append("|").Append(LowerVer).Append("]")
                .ToString();
        }

        /// <summary>
        /// ZenleLin bridge types count only in the broadcast family, and Blacklight or XLight
        /// bridges only in the live family; in the other family each maps to None. Any HcType not
        /// listed returns null, which makes DeviceSpecification null.
        /// </summary>
        BlacklightDeviceType? NxDeviceType()
        {
            switch (HcType)
            {
                case HcDeviceType.None:
                    return BlacklightDeviceType.None;

                case HcDeviceType.ZenleLinBridge:
                    // Any location other than External counts as internal. Example: broadcast
                    // family with an internal location gives HCInternal.
                    return !Options.Options.IsBroadcastFamily
                        ? BlacklightDeviceType.None
                        : DeviceLocation == BlacklightDeviceLocation.External
                            ? BlacklightDeviceType.HCExternal
                            : BlacklightDeviceType.HCInternal;

                case HcDeviceType.ZenleLinBridgeSrc:
                    return !Options.Options.IsBroadcastFamily
                        ? BlacklightDeviceType.None
                        : DeviceLocation == BlacklightDeviceLocation.External
                            ? BlacklightDeviceType.HcSrcExternal
                            : BlacklightDeviceType.HcSrcInternal;


                case HcDeviceType.BlacklightBridge:

                    return Options.Options.IsLiveFamily
                        ? BlacklightDeviceType.BlacklightBridge
                        : BlacklightDeviceType.None;

                case HcDeviceType.XLightBridge:

                    return Options.Options.IsLiveFamily
                        ? BlacklightDeviceType.XLightBridge
                        : BlacklightDeviceType.None;

                default:

                    return null;
            }
        }
    }

    /// <summary>
    /// Pairs a status with the source that reported it. The constructor asserts that the source is
    /// a defined value other than Unknown and that the status is present.
    /// </summary>
    public class BlacklightDeviceStatusEventArgs : EventArgs
    {
        readonly BlacklightDeviceStatusEventSource eventSource;
        readonly BlacklightDeviceStatus blacklightDeviceStatus;

        public BlacklightDeviceStatusEventArgs(
            BlacklightDeviceStatusEventSource eventSource,
            BlacklightDeviceStatus blacklightDeviceStatus)
        {
            // IsDefined catches integer values cast to the enum that match no member.
            PriroraAssert.Assert(
                Enum.IsDefined(typeof(BlacklightDeviceStatusEventSource), eventSource),
                $"eventSource {eventSource} is not defined.");

            PriroraAssert.Assert(eventSource != BlacklightDeviceStatusEventSource.Unknown, "eventSource is Unknown.");

            PriroraAssert.Assert(blacklightDeviceStatus != null, "blacklightDeviceStatus is null.");

            this.eventSource = eventSource;
            this.blacklightDeviceStatus = blacklightDeviceStatus;
        }

        public BlacklightDeviceStatusEventSource EventSource
        {
            get { return eventSource; }
        }

        public BlacklightDeviceStatus BlacklightDeviceStatus
        {
            get { return blacklightDeviceStatus; }
        }
    }
}
