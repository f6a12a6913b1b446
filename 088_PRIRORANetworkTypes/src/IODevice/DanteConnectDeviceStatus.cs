using System.Text;

namespace PRIRORA.NetworkTypes.IODevice {
    /// <summary>
    /// Not a data contract; the properties are writable, so an instance can change after it is
    /// placed in event args.
    /// </summary>
    public sealed class DanteConnectDeviceStatus{

        public DanteConnectDeviceStatus(int danteConnectPort, DanteConnectDeviceType danteConnectDeviceType, SampleRate danteSampleRate ) {
            DanteConnectPort = danteConnectPort;
            DanteConnectDeviceType = danteConnectDeviceType;
            DanteSampleRate = danteSampleRate;
        }

        /// <summary>
        /// Gets or sets the Dante connect port.
        /// </summary>
        /// <value>
        /// The Dante connect port.
        /// </value>
        public int DanteConnectPort { get; set; }

        /// <summary>
        /// Gets or sets the type of the Dante connect device.
        /// </summary>
        /// <value>
        /// The type of the Dante connect device.
        /// </value>
        public DanteConnectDeviceType DanteConnectDeviceType { get; set; }

        /// <summary>
        /// Gets or sets the Dante sample rate.
        /// </summary>
        /// <value>
        /// The Dante sample rate.
        /// </value>
        public SampleRate DanteSampleRate { get; set; }

        /// <summary>
        /// Formats the device type and sample rate with their enum names.
        /// </summary>
        public override string ToString() {
            return
                new StringBuilder("DanteConnectDeviceStatus ")
                    .Append("[Dante Connect port: ").Append(DanteConnectPort).Append("]")
                    .Append("[Dante Connect Device Type: ").Append(DanteConnectDeviceType).Append("]")
                    .Append("[Dante Sample Rate: ").Append(DanteSampleRate).Append("]")
                    .ToString();
        }
    }
}
