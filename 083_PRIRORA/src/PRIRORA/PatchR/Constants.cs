using System;

namespace PRIRORA.PatchR
{
  /// <summary>
  /// Fixed hardware facts for the interface. AnalogueAudioChannelInputsWithMicCount must stay equal
  /// to the length of AnalogueAudioChannelInputsWithMic, which is 4 (inputs 9 to 12), and those
  /// input numbers must stay within the 16 analogue inputs.
  /// </summary>
  public class Constants
  {
    /// <summary>
    /// Public const values are copied into every assembly that uses them at compile time, so a
    /// change here only takes effect there after those assemblies are rebuilt.
    /// </summary>
    public const string Title = "PatchR";
    /// <summary>
    /// Default device name.
    /// </summary>
    public const string DefaultName = "PRIRORA-NetIO-PatchR";

    /// <summary>
    /// Number of analogue audio channel inputs
    /// </summary>
    public const ushort AnalogueAudioChannelInputCount = 16;

    /// <summary>
    /// Number of analogue audio channel outputs
    /// </summary>
    public const ushort AnalogueAudioChannelOutputCount = 16;

    /// <summary>
    /// Number of analogue audio channel inputs that have microphone support
    /// </summary>
    public const ushort AnalogueAudioChannelInputsWithMicCount = 4;

    /// <summary>
    /// Input 0 number that is mic preamp compatible.
    /// </summary>
    public const ushort AnalogueAudioChannelInputWithMic0 = 9;

    /// <summary>
    /// Input 1 number that is mic preamp compatible.
    /// </summary>
    public const ushort AnalogueAudioChannelInputWithMic1 = 10;

    /// <summary>
    /// Input 2 number that is mic preamp compatible.
    /// </summary>
    public const ushort AnalogueAudioChannelInputWithMic2 = 11;

    /// <summary>
    /// Input 3 number that is mic preamp compatible.
    /// </summary>
    public const ushort AnalogueAudioChannelInputWithMic3 = 12;

    /// <summary>
    /// Array of mic preamp compatible inputs.
    /// </summary>
    public static readonly ushort[] AnalogueAudioChannelInputsWithMic = new ushort[] {
     AnalogueAudioChannelInputWithMic0, 
     AnalogueAudioChannelInputWithMic1, 
     AnalogueAudioChannelInputWithMic2, 
     AnalogueAudioChannelInputWithMic3 };

    /// <summary>
    /// Number of digital audio channel inputs
    /// </summary>
    public const ushort DigitalAudioChannelInputCount = 16;

    /// <summary>
    /// Number of digital audio channel outputs
    /// </summary>
    public const ushort DigitalAudioChannelOutputCount = 16;

    /// <summary>
    /// Number of GPI inputs
    /// </summary>

    public const ushort GpiInputCount = 4;

    /// <summary>
    /// Number of GPI outputs
    /// </summary>
    public const ushort GpiOutputCount = 4;

    /// <summary>
    /// Number of PSU units
    /// </summary>
    public const ushort PsuCount = 2;

    /// <summary>
    /// Number of temperature sensors
    /// </summary>
    public const ushort TemperatureSensorCount = 1;

  }
}
