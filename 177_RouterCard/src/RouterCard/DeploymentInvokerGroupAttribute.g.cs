using System;
using PRIRORA.IODevice;
using PRIRORA.MidiIO;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace RouterCard {
    /// <seealso cref="PRIRORA.MidiIO.InputDriverBase" />
    internal sealed class DeploymentInvokerGroupAttribute : InputDriverBase {
        private readonly DeviceIO deviceIO;
        public DeploymentInvokerGroupAttribute(DeviceIO deviceIO, SeverityTraceSource trace)
            : base((int)deviceIO.NetIO.Index, trace) {
            this.deviceIO = deviceIO;
        }

        /// <summary>
        ///   Gets the <see cref="DeviceIO" /> object used by the <see cref="DeploymentInvokerGroupAttribute" />.
        /// </summary>
        /// <value>
        ///   The <see cref="DeviceIO" /> object used by the <see cref="DeploymentInvokerGroupAttribute" />.
        /// </value>
        public DeviceIO JoinProject {
            get { return deviceIO; }
        }
    }
}
