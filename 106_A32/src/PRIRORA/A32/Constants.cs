/*
 * Groups compile-time constants for A32: its title and default name, the analogue channel counts,
 * one gain flag and the sensor counts.
 */
namespace PRIRORA.A32
{
    using System;

    public class Constants
    {
        //
        // General
        //
        public const string Title = "A32";
        public const string DefaultName = "PRIRORA-NetIO-SBa32";

        //
        // Connections
        //
        public const UInt16 AnalogueAudioChannelInputCount = 32;
        public const UInt16 AnalogueAudioChannelOutputCount = 32;

        /// <summary>
        /// As a const, this false value is fixed into any code that references it when that code
        /// compiles.
        /// </summary>
        public const Boolean LineOnlyInputsHaveGain = false;

        //
        // Sensors
        //
        public const UInt16 PsuCount = 2;
        public const UInt16 TemperatureSensorCount = 1;
    }
}
