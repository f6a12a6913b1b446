/*
 * Supplies a fixed table mapping Pyramix-specific DawControlMessage values to DawMessageCodeInfo
 * codes and passes it to the McuMidiCodeDictionary base constructor. The table is built once as a
 * static field and shared by every instance.
 */
using System.Collections.Generic;
using PRIRORA.DawControl;

namespace PRIRORA.DawControl
{
    /// <summary>
    /// Provides one-way mapping of MIDI messages to DAW controller intents for Pyramix based on Mackie MCU, extended with additional controls:
    /// </summary>
    public class PyramixMidiCodeDictionaryAdditions : McuMidiCodeDictionary
    {
        /// <summary>
        /// The static table is initialized before any instance constructor runs, so it is ready
        /// when passed to base even though it is declared below the constructor.
        /// </summary>
        public PyramixMidiCodeDictionaryAdditions() :base(_PyramixMidiCodeAdditions)
        {
        }

        /// <summary>
        /// Six entries use int.MaxValue as their code, far outside the 0x28–0x55 range of the other
        /// sixteen; ShowAuxGroups gives its code in decimal, 41, which is 0x29. A duplicate key in
        /// this initializer would throw an ArgumentException during static initialization, so the
        /// first use of the class would fail.
        /// </summary>
        private static readonly Dictionary<DawControlMessage, DawMessageCodeInfo> _PyramixMidiCodeAdditions = new Dictionary<DawControlMessage, DawMessageCodeInfo>
        {
            { DawControlMessage.AssignSend, new DawMessageCodeInfo(2147483647) },
            { DawControlMessage.AssignInst, new DawMessageCodeInfo(2147483647) },
            { DawControlMessage.AssignEQ, new DawMessageCodeInfo(2147483647) },
            { DawControlMessage.AssignTrack, new DawMessageCodeInfo(2147483647) },
            { DawControlMessage.AssignPlugin, new DawMessageCodeInfo(2147483647) },
            { DawControlMessage.Marker, new DawMessageCodeInfo(2147483647) },            

            { DawControlMessage.ViewMidiTracks, new DawMessageCodeInfo(0x3e, false) },
            { DawControlMessage.ViewInputs, new DawMessageCodeInfo(0x3f, false) },
            { DawControlMessage.ViewAudioTracks, new DawMessageCodeInfo(0x40, false) },
            { DawControlMessage.ViewAudioInst, new DawMessageCodeInfo(0x41, false) },
            { DawControlMessage.ViewAux, new DawMessageCodeInfo(0x42, false) },
            { DawControlMessage.ViewBusses, new DawMessageCodeInfo(0x43, false) },
            { DawControlMessage.ViewOutputs, new DawMessageCodeInfo(0x44, false) },
            { DawControlMessage.ViewUser, new DawMessageCodeInfo(0x45, false) },
            { DawControlMessage.ShowEqStriptools, new DawMessageCodeInfo(0x4f, true) },
            { DawControlMessage.ShowAuxGroups, new DawMessageCodeInfo(41, false) },
            { DawControlMessage.ShowAuxBusses, new DawMessageCodeInfo(0x2d, false) },
            { DawControlMessage.ShowMixGroups, new DawMessageCodeInfo(0x2c, true) },
            { DawControlMessage.ShowMixBusses, new DawMessageCodeInfo(0x28, true) },
            { DawControlMessage.ShowDynStriptools, new DawMessageCodeInfo(0x54, true) },
            { DawControlMessage.ShowMicPreSection, new DawMessageCodeInfo(0x55, true) },
            { DawControlMessage.AmTrim, new DawMessageCodeInfo(0x4c, true) },
        };
    }
}
