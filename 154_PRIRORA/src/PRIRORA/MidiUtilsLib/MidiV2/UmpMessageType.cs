using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;

namespace PRIRORA.MidiUtilsLib.MidiV2
{
    /// <summary>
    /// Note: In most use cases you should _not_ be dealing with UMP message types directly - instead, these are used
    /// by the <see cref="UmpMidiParser"/>, which should be used to handle raw data from the source as per the MIDI 2
    /// specification.
    ///
    /// Per the MIDI 2 formatting specification, this enumerates the possible indices of the UMP 4-bit "message type" parameter in the
    /// most significant 4-bits of the first byte of a UMP message. Each enumeration <i>value</i> represents the specification wording,
    /// e.g. <see cref="SystemRealTimeAndSystemCommonMessage"/> for 0x1.
    /// </summary>
    [PublicAPI]
    public enum UmpMessageType
    {
        /// <summary>
        /// Declaration order matters: the casts from the 4-bit type nibble rely on values 0 through
        /// 15.
        /// </summary>
        UtilityMessage,
        SystemRealTimeAndSystemCommonMessage,
        MidiV1ChannelVoiceMessage,
        DataMessageIncludingSystemExclusive,
        MidiV2ChannelVoiceMessage,
        DataMessage,

        Reserved1,
        Reserved2,
        Reserved3,
        Reserved4,
        Reserved5,
        Reserved6,
        Reserved7,
        Reserved8,
        Reserved9,
        Reserved10
    }

    /// <summary>
    /// Static helper class that provides functionality surrounding the <see cref="UmpMessageType"/> enum.
    /// </summary>
    [PublicAPI]
    public static class UmpMessageTypeEx
    {
        #region Public Properties
        /// <summary>
        /// Clever reflection trick... kinda quick to run as well.
        /// </summary>
        public static readonly HashSet<UmpMessageType> AllUmpMessageTypes =
            new HashSet<UmpMessageType>(Enum.GetValues(typeof(UmpMessageType)).Cast<UmpMessageType>());

        /// <summary>
        /// These are the StD ins relevant to the current type of data we are handling.
        /// </summary>
        public static readonly HashSet<UmpMessageType> SupportedUmpMessageTypes = new HashSet<UmpMessageType> {
            UmpMessageType.UtilityMessage,
            UmpMessageType.SystemRealTimeAndSystemCommonMessage,
            UmpMessageType.MidiV1ChannelVoiceMessage,
            UmpMessageType.DataMessageIncludingSystemExclusive,
            UmpMessageType.MidiV2ChannelVoiceMessage,
            UmpMessageType.DataMessage
        };
        
        /// <summary>
        /// These are the StD ins relevant to the current type of data we are handling.
        /// </summary>
        public static readonly HashSet<UmpMessageType> SupportedUmpMidiV1MessageTypes = new HashSet<UmpMessageType> {
            UmpMessageType.SystemRealTimeAndSystemCommonMessage,
            UmpMessageType.MidiV1ChannelVoiceMessage,
            UmpMessageType.DataMessageIncludingSystemExclusive
        };
        
        /// <summary>
        /// These are the message types reserved by the specification.
        /// </summary>
        public static readonly HashSet<UmpMessageType> ReservedUmpMessageTypes = new HashSet<UmpMessageType> {
            UmpMessageType.Reserved1,
            UmpMessageType.Reserved2,
            UmpMessageType.Reserved3,
            UmpMessageType.Reserved4,
            UmpMessageType.Reserved5,
            UmpMessageType.Reserved6,
            UmpMessageType.Reserved7,
            UmpMessageType.Reserved8,
            UmpMessageType.Reserved9,
            UmpMessageType.Reserved10
        };
        
        /// <summary>
        /// Associates each UMP message type with the number of 32-bit words that must be processed to determine
        /// the message's full payload.
        /// </summary>
        public static Dictionary<UmpMessageType, int> UmpWordLengthByMessageType => 
            UmpMessageTypeEx.UmpByteLengthByMessageType.ToDictionary(entry => entry.Key, entry => entry.Value / 4);
        #endregion
        #region Static Fields

        /// <summary>
        /// Every enum value has an entry, so the lookup by a decoded nibble never misses. All
        /// lengths are multiples of 4.
        /// </summary>
        private static readonly Dictionary<UmpMessageType, int> UmpByteLengthByMessageType = new Dictionary<UmpMessageType, int> {
            { UmpMessageType.UtilityMessage, 4 },
            { UmpMessageType.SystemRealTimeAndSystemCommonMessage, 4 },
            { UmpMessageType.MidiV1ChannelVoiceMessage, 4 },
            { UmpMessageType.DataMessageIncludingSystemExclusive, 8 },
            { UmpMessageType.MidiV2ChannelVoiceMessage, 8 },
            { UmpMessageType.DataMessage, 16 },
            { UmpMessageType.Reserved1, 4 },
            { UmpMessageType.Reserved2, 4 },
            { UmpMessageType.Reserved3, 8 },
            { UmpMessageType.Reserved4, 8 },
            { UmpMessageType.Reserved5, 8 },
            { UmpMessageType.Reserved6, 12 },
            { UmpMessageType.Reserved7, 12 },
            { UmpMessageType.Reserved8, 16 },
            { UmpMessageType.Reserved9, 16 },
            { UmpMessageType.Reserved10, 16 }
        };
        #endregion
    }
}
