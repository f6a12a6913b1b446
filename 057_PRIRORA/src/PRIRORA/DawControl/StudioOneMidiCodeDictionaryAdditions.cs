using System.Diagnostics.CodeAnalysis;

namespace PRIRORA.DawControl
{
    /// <summary>
    /// The <see cref="DawControlMessage"/>s that are currently supported by the Studio One code map
    /// This was implemented as a class due to general static dictionary initialisation issues!
    /// </summary>
    public class StudioOneMidiCodeDictionaryAdditions : McuMidiCodeDictionary
    {
        /// <summary>
        /// Passes the Studio One table to the base map; entries here are the only codes this class
        /// adds for Studio One.
        /// </summary>
        public StudioOneMidiCodeDictionaryAdditions()
            : base(StudioOneCodes)
        {
            // Nothing else to do
        }

        /// <summary>
        /// A code of int.MaxValue with a null flag marks a message listed as supported that has no
        /// MIDI code for this host.
        /// </summary>
        [SuppressMessage("ReSharper", "ConvertToConstant.Local")]
        [SuppressMessage("ReSharper", "JoinDeclarationAndInitializer")]
        // ReSharper disable once RedundantNameQualifier
        private static readonly System.Collections.Generic.Dictionary<DawControlMessage, DawMessageCodeInfo> StudioOneCodes = new System.Collections.Generic.Dictionary<DawControlMessage, DawMessageCodeInfo>
        {
            {DawControlMessage.AssignEQ, new DawMessageCodeInfo(int.MaxValue, null)},
            {DawControlMessage.AssignInsertBypass, new DawMessageCodeInfo(0x2C, true)},
            {DawControlMessage.AssignInst, new DawMessageCodeInfo(int.MaxValue, null)},
            {DawControlMessage.ViewAudioTracks, new DawMessageCodeInfo(0x40, false)},
            {DawControlMessage.ViewAudioInst, new DawMessageCodeInfo(0x41, false)},
            {DawControlMessage.ViewFxChannels, new DawMessageCodeInfo(0x42, false)},
            {DawControlMessage.ViewBusses, new DawMessageCodeInfo(0x43, false)},
            {DawControlMessage.ViewOutputs, new DawMessageCodeInfo(0x44, false)},
            {DawControlMessage.ViewRemoteBanks, new DawMessageCodeInfo(0x45, false)},
            {DawControlMessage.AutoPunch, new DawMessageCodeInfo(0x57, true)},
            {DawControlMessage.SoloClear, new DawMessageCodeInfo(0x5A, true)},
            {DawControlMessage.TcScrub, new DawMessageCodeInfo(int.MaxValue, null)},
        };
    }
}
