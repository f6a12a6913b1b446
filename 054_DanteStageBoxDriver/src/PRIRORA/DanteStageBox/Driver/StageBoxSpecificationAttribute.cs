using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

// ReSharper disable once CheckNamespace

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    /// The Stageb box specification attribute.
    /// </summary>
    public class StageBoxSpecificationAttribute : DeviceSpecificationAttribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="StageBoxSpecificationAttribute"/> class.
        /// </summary>
        public StageBoxSpecificationAttribute(ushort audioInputCount = 0, ushort audioOutputCount = 0, ushort gpiInputCount = 0, ushort gpiOutputCount = 0)
            : base(
                audioInputCount: audioInputCount,
                audioOutputCount: audioOutputCount,
                gpiInputCount: gpiInputCount,
                gpiOutputCount: gpiOutputCount,
                rensaviaInputCount: 0,
                rensaviaOutputCount: 0)
        {
            // Manual descriptor settings
            TemperatureSensorCount = 7;
            // Fixed hardware counts are set here rather than passed in, so every unit using this
            // attribute reports seven sensors, two fans and two supplies.
            FanCount = 2;
            PsuCount = 2;

            // RENSAVIA counts are pinned to zero in the base call above; this flag turns on the
            // monitoring-protocol parameter builders.
            ImplementsRenraTroProtocol = true;
        }
    }
}
