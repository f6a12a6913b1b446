/*
 * Declares an attribute describing an SB_16_12 device's I/O counts. It adds a Dante module count
 * to the base specification and fixes the sensor, PSU and fan counts. The static GetValue helper
 * lets driver code read one value from the attribute on an object through a selector.
 */
using System;
using SB_16_12.Driver;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib;

namespace PRIRORA.SB_16_12.Driver
{

    public class SB_16_12_SpecificationAttribute : DeviceSpecificationAttribute
    {

        readonly ushort m_danteModuleCount;

        public SB_16_12_SpecificationAttribute(

            ushort audioInputCount = 0,
            ushort audioOutputCount = 0,
            ushort gpiInputCount = 0,
            ushort gpiOutputCount = 0,
            ushort rensaviaInputCount = 0,
            ushort rensaviaOutputCount = 0,
            ushort danteModuleCount = 0

        ) : base(
            audioInputCount,
            audioOutputCount,
            gpiInputCount,
            gpiOutputCount,
            rensaviaInputCount,
            rensaviaOutputCount
        )
        {
            // These three counts are set here whatever the constructor arguments are, so every use
            // of this attribute reports one sensor, two PSUs and one fan.
            TemperatureSensorCount = 1;
            PsuCount = 2;
            FanCount = 1;

            m_danteModuleCount = danteModuleCount;
        }

        public ushort DanteModuleCount
        {
            get { return m_danteModuleCount; }
        }

        /// <summary>
        /// The value is read through valueGetter, and default(TValue) is passed to AttributeHelpers
        /// as the default value; for the ushort callers that is 0.
        /// </summary>
        public static TValue GetValue<TValue>(object obj, Func<SB_16_12_SpecificationAttribute, TValue> valueGetter)
        {
            return AttributeHelpers.GetValueFromAttribute(obj, valueGetter, default(TValue));
        }
    }

}
