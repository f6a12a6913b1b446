using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// This dictionary is a set of subfilter cross fade times for all cues in the
    /// current cuelist for the set crossfade subfilter values command and when
    /// received for dialog selections.
    /// Dictionary of:
    ///     AssignerRegularity
    /// To
    ///     Dictionary of:
    ///         AutoSection
    ///     To
    ///         Dictionary of:
    ///             Unique Id (Serialize key not serializable)
    ///         To
    ///             SlimlineCrossfadeSettings
    /// </summary>
    [ProtoContract]
    [DataContract]
    public class SlimlineCrossfadeFilterValueEventArgs:
        ValueEventArgs
    {
        // assigner regularity->autosection->cueid->settings
        [DataMember]
        [ProtoMember(1)]
        private Dictionary<AssignerRegularity,
            Dictionary<AutoSection,
                Dictionary<int, SlimlineCrossfadeSettings>>> m_settings;

        /// <summary>
        /// Get/Set the subfilter cross fade settings dictionary
        /// </summary>
        public Dictionary<AssignerRegularity,
            Dictionary<AutoSection, Dictionary<int, SlimlineCrossfadeSettings>>>
            Settings
        {
            // Returns the live dictionary, so callers edit the message contents directly.
            get { return m_settings; }
        }

        public SlimlineCrossfadeFilterValueEventArgs()
        {
            // Starts with an empty outer dictionary, so Settings is never null after this
            // constructor.
            m_settings = new Dictionary<AssignerRegularity,
                    Dictionary<AutoSection, Dictionary<int, SlimlineCrossfadeSettings>>>();
        } // SlimlineSubCrossfadeFilterValueEventArgs=>

        /// <summary>
        /// Required CTor
        /// </summary>
        /// <param name="settings">The cross fade settings dictionary</param>
        public SlimlineCrossfadeFilterValueEventArgs(
            Dictionary<AssignerRegularity,
                    Dictionary<AutoSection, Dictionary<int, SlimlineCrossfadeSettings>>>
                settings)
        {
            // Keeps the caller's reference without copying, and stores null if null is passed.
            m_settings = settings;
        } // SlimlineCrossfadeFilterValueEventArgs">
    } // SlimlineSubCrossfadeFilterValueEventArgs>
} // NetworkTypes namespace>
