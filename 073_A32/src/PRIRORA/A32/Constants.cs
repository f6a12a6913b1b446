/*
 * Compile-time constants for the A32: its title, default name, 32 analogue inputs and outputs, two
 * power supplies and one temperature sensor.
 */
using System;

namespace PRIRORA.A32
{
  public static class Constants
  {
    public const String Title = "A32";
    public const String DefaultName = "PRIRORA-NetIO-SBa32";

    public const UInt16 AnalogueAudioChannelInputCount = 32;
    public const UInt16 AnalogueAudioChannelOutputCount = 32;

    public const Boolean LineOnlyInputsHaveGain = false;

    public const UInt16 PsuCount = 2;
    public const UInt16 TemperatureSensorCount = 1;
  }
}
