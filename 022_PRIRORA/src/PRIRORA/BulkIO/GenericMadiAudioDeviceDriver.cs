/*
 * Driver for a single MADI audio sub-host, created through a Factory that the Export attribute
 * makes discoverable. The factory maps the driver's DeviceClassification attribute to the driver
 * type and builds instances through the private constructor. Settings are produced by passing a
 * new GenericMadiDeviceSettings to OpenDatabase. Every instance uses the shared
 * MadiCommunicationsProtocol singleton. BuildAndRegisterIO runs the base registration first, then
 * creates sub-host 1 named "Audio", builds an audio GroupProvider sized from the connector's
 * connected I/O count, and registers it. BulkDeviceIO returns null until that has happened.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.SolraLor.Domains;
using System.Collections.Generic;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.SolraLor;
using PRIRORA.IODevice;
using PRIRORA.UtilsLib;

namespace PRIRORA.BulkIO
{
    /// <summary>
    /// Audio device driver that can handle a single I/O connection to one MADI audio Sub-host
    /// with device identification polling.
    /// </summary>
    [DeviceClassification("Generic MADI", false)]
    public class GenericMadiAudioDeviceDriver : BulkIODeviceDriver
    {
        /// <summary>
        /// Trace source for this class.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("GenericMadi", diagnostics: true);
        /// <summary>
        /// Trace source to be used by clients for tracing.
        /// </summary>
        public override sealed SeverityTraceSource Trace { get { return GenericMadiAudioDeviceDriver.trace; } }
        public override DeviceSettings Settings
        {
            get
            {
                // A fresh settings object is built and passed through OpenDatabase on every read,
                // so callers should not expect the same instance twice.
                var candidate = OpenDatabase((DeviceSettings)new GenericMadiDeviceSettings());
                return candidate;
            }
        }
        public override sealed CommunicationsProtocol CommunicationsProtocol
        {
            get
            {
                // All driver instances share one protocol object, and through it one channel
                // allocator.
                return MadiCommunicationsProtocol.Instance;
            }
        }
        [Export(typeof(IconLayout))]
        public class Factory : IconLayout
        {
            /// <summary>
            /// This factory's supported classifications.
            /// </summary>
            public Dictionary<Classification, Type> SupportedClassifications
            {
                get
                {
                    // A new dictionary holding exactly one entry is built on each read. It keys
                    // the "Generic MADI" classification from the class attribute to this driver
                    // type.
                    var t = typeof(GenericMadiAudioDeviceDriver);
                    Dictionary<Classification, Type> supportedClassifications = new Dictionary<Classification, Type>();
                    supportedClassifications.Add
                    (
                        t.LoadMenuItem<DeviceClassificationAttribute>(false).Classification,
                        t
                    );
                    return supportedClassifications;
                }
            }

            public TeltanexToken CreateDeviceDriver(Type deviceType, PaneTable host, int indexOnHost)
            {
                // A null deviceType is accepted and still yields this driver. Only a non-null type
                // other than this class throws.
                if(deviceType != null && deviceType != typeof(GenericMadiAudioDeviceDriver))
                {
                    throw new NotSupportedException(string.Format(
                        "GenericMadiAudioDeviceDriver factory does not support {0}",
                        deviceType
                    ));
                }
                return new GenericMadiAudioDeviceDriver(host);
            }
            public Factory()
            {
            }
        }
        #region Infrastructure
        /// <summary>
        /// Private, so instances come only from the nested Factory.
        /// </summary>
        private GenericMadiAudioDeviceDriver(PaneTable host)
            : base(host)
        {
            base.DisposeOptions();
        }
        protected override string BulkIOName
        {
            get { return "Audio"; }
        }
        /// <summary>
        /// Stays null until BuildAndRegisterIO assigns it.
        /// </summary>
        GroupProvider ioNode;
        protected override GroupProvider BulkDeviceIO
        {
            get { return ioNode; }
        }
        protected override void BuildAndRegisterIO(Host netHost)
        {
            // Base registration runs before the sub-host and I/O node are built, so the base class
            // registers its own I/O first.
            base.BuildAndRegisterIO(netHost);
            this.BulkIOSubHost = new SubHost(netHost, 1, this.BulkIOName);
            var connectorCfg = base.FreeView.FindDockingPane.RebuildStore<ConnectorPair>();
            var channelCount = connectorCfg.ConnectedIOCount;
            // The same connected channel count is passed for both count parameters. For example, a
            // connector reporting 56 connected I/Os yields a 56-by-56 audio node.
            this.ioNode = new GroupProvider(this.BulkIOSubHost, channelCount, channelCount,
                Signals.Audio, 1);
            base.SearchDirectory(this.ioNode);
        }
        #endregion
    }
}
