/*
 * Defines a device driver that exposes a MADI connection as one bulk audio IO block. A factory
 * creates the driver and keys it by the classification on its DeviceClassification attribute. When
 * the driver builds its IO, it adds an "Audio" sub-host and sizes the IO collection from the
 * MadiConnector service on the host. Until BuildAndRegisterIO has run, BulkDeviceIO returns null.
 */
using PRIRORA.BulkIO;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace PRIRORA.Madi {
    /// <summary>
    /// Defines the driver for the generic madi audio device.
    /// </summary>
    [DeviceClassification("Generic MADI", false)]
    public sealed class GenericMadiAudioDeviceDriver : BulkIODeviceDriver {
        #region Properties

        private static readonly SeverityTraceSource TRACE = new SeverityTraceSource("Madi.GenericMadiAudioDeviceDriver");
        private static readonly SeverityTraceSource INFO_TRACE = new SeverityTraceSource("Madi.GenericMadiAudioDeviceDriver(info)", SourceLevels.Information);
        /// <summary>
        /// Created in BuildAndRegisterIO and returned by BulkDeviceIO; it stays null before that
        /// call.
        /// </summary>
        private DeviceIOCollection _ioTypes;

        /// <summary>
        /// Gets the trace object.
        /// </summary>
        public override SeverityTraceSource Trace {
            get {
                return TRACE;
            }
        }

        /// <summary>
        /// Gets the trace object.
        /// </summary>
        public override SeverityTraceSource InfoTrace {
            get {
                return INFO_TRACE;
            }
        }

        /// <summary>
        /// Gets the device's settings.
        /// </summary>
        public override DeviceSettings Settings {
            get {
                // Each read returns a newly filled settings object, so changes made to one
                // instance are not kept by the driver.
                return FillDeviceSettings(new GenericMadiDeviceSettings());
            }
        }

        /// <summary>
        /// Gets the communications protocol.
        /// </summary>
        public override SolraLor.Connections.CommunicationsProtocol CommunicationsProtocol {
            get { return MadiCommunicationsProtocol.Instance; }
        }

        /// <summary>
        /// Gets the name of the BulkIO.
        /// </summary>
        /// <value>The name of the BulkIO.</value>
        protected override string BulkIOName {
            get { return "Audio"; }
        }

        /// <summary>
        /// Gets the device IO collection.
        /// </summary>
        /// <value>The device IO collection.</value>
        protected override DeviceIOCollection BulkDeviceIO {
            get { return _ioTypes; }
        }

        #endregion

        #region Constructors

        private GenericMadiAudioDeviceDriver(IHostsDevices host)
            : base(host) {
            // Instances are made only through the nested DriverFactory, because this constructor
            // is private.
            FinishInit();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Builds the and register IO.
        /// </summary>
        /// <param name="netHost">The net host.</param>
        protected override void BuildAndRegisterIO(Host netHost) {
            // The base IO is built first, and then the audio sub-host is added on the same
            // netHost.
            base.BuildAndRegisterIO(netHost);

            // Creates the sub-host at index 1 on netHost, named with BulkIOName ("Audio").
            BulkIOSubHost = new SubHost(netHost, 1, BulkIOName);
            // Requires a MadiConnector service on Host; its ConnectedIOCount sets the size of the
            // IO collection.
            ushort count = Host.Services.Get<MadiConnector>().ConnectedIOCount;

            // The same count is passed for both count arguments, so both counts equal the
            // connector's ConnectedIOCount, with audio as the signal type.
            _ioTypes = new DeviceIOCollection(BulkIOSubHost, count, count, Signals.Audio, 1, null, null);

            // The collection is attached to the driver with the flag set to true.
            AttachIO(_ioTypes, true);
        }

        #endregion

        #region Nested Types

        internal class DriverFactory : ICreatesDeviceDrivers {
            #region Contructors

            public DriverFactory() {
            }

            #endregion

            #region ICreatesDeviceDrivers Members

            public Dictionary<Classification, Type> SupportedClassifications {
                get {
                    Type t = typeof(GenericMadiAudioDeviceDriver);
                    // The dictionary is built on every read and holds one entry, which maps this
                    // driver's attribute classification ("Generic MADI") to its type.
                    return new Dictionary<Classification, Type> { { AttributeHelpers.GetAttribute<DeviceClassificationAttribute>(t, false).Classification, t } };
                }
            }
            public DeviceDriverBase CreateDeviceDriver(Type deviceType, IHostsDevices host, int indexOnHost) {
                // A null deviceType is accepted and yields this driver, and so does this driver's
                // own type. Any other type throws NotSupportedException.
                if(deviceType != null && deviceType != typeof(GenericMadiAudioDeviceDriver)) {
                    throw new NotSupportedException(string.Format("GenericMadiAudioDeviceDriver factory does not support {0}", deviceType));
                }
                return new GenericMadiAudioDeviceDriver(host);
            }

            #endregion
        }
        #endregion
    }
}
