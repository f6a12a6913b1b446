using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;

namespace PRIRORA.MidiUtilsLib.MidiV2
{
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
