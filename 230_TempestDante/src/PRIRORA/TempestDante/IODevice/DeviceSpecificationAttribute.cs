using System;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    ///     An attribute used to mark classes that hold configuration information for a Dante device.
    /// </summary>
    /// <remarks>
    ///     <para>
    ///         There should be one instance of this attribute for each Dante device.
    ///     </para>
    /// </remarks>
    public class DeviceSpecificationAttribute : Attribute
    {
        private readonly ushort m_audioInputCount;
        private readonly ushort m_audioOutputCount;
        private readonly ushort m_gpiInputCount;
        private readonly ushort m_gpiOutputCount;
        private readonly ushort m_rensaviaInputCount;
        private readonly ushort m_rensaviaOutputCount;

        /// <summary>
        ///     Creates an instance of this attribute.
        /// </summary>
        /// <param name="audioInputCount">
        ///     Audio input count.
        /// </param>
        /// <param name="audioOutputCount">
        ///     Audio output count.
        /// </param>
        /// <param name="gpiInputCount">
        ///    GPI input count.
        /// </param>
        /// <param name="gpiOutputCount">
        ///     GPI output count.
        /// </param>
        /// <param name="rensaviaInputCount">
        ///    RENSAVIA input count.
        /// </param>
        /// <param name="rensaviaOutputCount">
        ///     RENSAVIA output count.
        /// </param>
        public DeviceSpecificationAttribute(ushort audioInputCount = 0, ushort audioOutputCount = 0,
            ushort gpiInputCount = 0, ushort gpiOutputCount = 0,
            ushort rensaviaInputCount = 0, ushort rensaviaOutputCount = 0)
        {
            m_audioInputCount = audioInputCount;
            m_audioOutputCount = audioOutputCount;
            m_gpiInputCount = gpiInputCount;
            m_gpiOutputCount = gpiOutputCount;
            m_rensaviaInputCount = rensaviaInputCount;
            m_rensaviaOutputCount = rensaviaOutputCount;
        }

        /// <summary>
        ///     Indicates that a device implements the console's own ConMon protocol.
        /// </summary>
        public bool ImplementsRenraTroProtocol { get; set; }

        /// <summary>
        ///     Indicates that a device implements the BrineLin ConMon protocol.
        /// </summary>
        public bool ImplementsBrineLinConMonProtocol { get; set; }

        /// <summary>
        ///     Indicates that a device implements the Zenbenia ConMon protocol.
        /// </summary>
        public bool ImplementsZenbeniaConMonProtocol { get; set; }

        /// <summary>
        ///     Gets the audio input count.
        /// </summary>
        public ushort AudioInputCount
        {
            get { return m_audioInputCount; }
        }

        /// <summary>
        ///     Gets the audio output count.
        /// </summary>
        public ushort AudioOutputCount
        {
            get { return m_audioOutputCount; }
        }

        /// <summary>
        ///     Reports whether the device has any audio IO.
        /// </summary>
        public bool AnyAudioIO
        {
            // True when either direction has at least one audio channel; both must be zero for
            // false.
            get { return (this.AudioInputCount != 0) || (this.AudioOutputCount != 0); }
        }

        /// <summary>
        ///     Gets the GPI input count.
        /// </summary>
        public ushort GpiInputCount
        {
            get { return m_gpiInputCount; }
        }

        /// <summary>
        ///     Gets the GPI output count.
        /// </summary>
        public ushort GpiOutputCount
        {
            get { return m_gpiOutputCount; }
        }

        /// <summary>
        ///     Reports whether the device has any GPI IO.
        /// </summary>
        public bool AnyGpiIO
        {
            get { return (this.GpiInputCount != 0) || (this.GpiOutputCount != 0); }
        }

        /// <summary>
        ///     Gets the RENSAVIA input count.
        /// </summary>
        public ushort RensaviaInputCount
        {
            get { return m_rensaviaInputCount; }
        }

        /// <summary>
        ///     Gets the RENSAVIA output count.
        /// </summary>
        public ushort RensaviaOutputCount
        {
            get { return m_rensaviaOutputCount; }
        }

        /// <summary>
        ///     Reports whether the device has any RENSAVIA IO.
        /// </summary>
        public bool AnyRensaviaIO
        {
            get { return (this.RensaviaInputCount != 0) || (this.RensaviaOutputCount != 0); }
        }

        /// <summary>
        ///     Gets the temperature sensor count.
        /// </summary>
        public ushort TemperatureSensorCount { get; set; }

        /// <summary>
        ///     Gets the number of Power Supply Units (PSUs) on the device.
        /// </summary>
        public ushort PsuCount { get; set; }

        /// <summary>
        ///     Gets the number of fans on the device.
        /// </summary>
        public ushort FanCount { get; set; }

        /// <summary>
        ///     Gets a property's value using a valueGetter from a type that implements this attribute.
        /// </summary>
        /// <typeparam name="TValue">
        ///     The type of value returned by valueGetter.
        /// </typeparam>
        /// <param name="obj">
        ///     Any object that might implement this attribute.
        /// </param>
        /// <param name="valueGetter">
        ///     A function that gets the value of a particular property of the attribute.
        /// </param>
        /// <returns>
        ///     The value computed by valueGetter from an attribute found on obj, or a default value.
        /// </returns>
        public static TValue GetValue<TValue>(object obj, Func<DeviceSpecificationAttribute, TValue> valueGetter)
        {
            // When obj carries no DeviceSpecificationAttribute, the result is default(TValue):
            // zero for the counts and false for the flags.
            return AttributeHelpers.GetValueFromAttribute<DeviceSpecificationAttribute, TValue>(obj, valueGetter,
                default(TValue));
        }
    }
}
