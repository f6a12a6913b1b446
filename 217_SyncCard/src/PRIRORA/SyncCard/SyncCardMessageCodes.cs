/*
 * Defines the sync card packet layout and the numeric codes for messages sent to and received from
 * the card. It also checks incoming messages. A received type byte is first looked up in
 * messageBytes. Its payload length is then checked against the per-type limits in maxBytes and
 * minBytes. All three collections list the same 20 received codes, so any new received code must
 * be added to all three. Otherwise the dictionary lookups fail for it.
 */
using System.Collections.Generic;

namespace PRIRORA.SyncCard
{
    public static class SyncCardMessageCodes
    {
        //******************************************************************************
        //* COMMANDS DEFINITION SECTION 
        //******************************************************************************
        public const int SyncCardMsgHeaderLength = 3;
        /// <summary>
        /// Largest packet in bytes, counting the three header bytes and the payload.
        /// </summary>
        public const int MaxPacketSize = 256;
        /// <summary>
        /// 256 - 3 - 1 = 252, so a payload leaves one byte of the packet unused by header and data.
        /// The result still fits the byte type used for per-message limits.
        /// </summary>
        public const byte MaxDataCount = (MaxPacketSize - SyncCardMsgHeaderLength - 1);

        //* DEFINE MESSAGE INDECES 
        public const int StxByteIndex = 0;		    //* This is the byte index of the STX in our commdand set 
        /// <summary>
        /// With STX at 0, type at 1 and length at 2, the payload starts at index 3, which equals
        /// SyncCardMsgHeaderLength.
        /// </summary>
        public const int DataTypeIndex = 1;	            //* This is the index of the msg type field in our commmand set byte structure.
        /// <summary>
        /// The byte at this index holds the payload length, not the whole packet length. A 4-byte
        /// GpioData payload makes a 7-byte packet.
        /// </summary>
        public const int PayloadLengthIndex = 2;		//* This is the byte index that should hold the message payload length 

        //******************************************************************************
        //* MESSAGES SENT TO SYNC CARD 
        //******************************************************************************
        public const byte GenericMasterCommand = 0x00;
        /// <summary>
        /// Commands sent to the card occupy codes 0x00 to 0x09. None of these are in messageBytes,
        /// so receiving them fails ValidRxMessageType.
        /// </summary>
        public const byte GenericRS422Command = 0x01;
        public const byte GenericMidiCommand = 0x02;
        public const byte GpioOpData = 0x03;
        public const byte DirectRS422Command = 0x04;
        public const byte DirectMidiCommand = 0x05;
        public const byte WriteEEPROMData = 0x06;
        public const byte ResetErrorFlag = 0x07;
        public const byte ResetEEPROM = 0x08;
        public const byte QuarterFrameMessage = 0x09;


        /// <summary>
        /// Request codes 0x20 to 0x2B follow the same order as the received codes 0x80 to 0x8B.
        /// </summary>
        public const byte RequestMainStatus = 0x20;
        public const byte RequestConfigData = 0x21;
        public const byte RequestGpiInData = 0x22;
        public const byte RequestTCReadPos = 0x23;
        public const byte RequestTCGenPos = 0x24;
        public const byte RequestRS422Pos = 0x25;
        public const byte RequestRS422Name = 0x26;
        public const byte RequestErrorMessage = 0x27;
        public const byte RequestGenTrackArm = 0x28;
        public const byte RequestRS422TrackArm = 0x29;
        public const byte RequestMidiTrackArm = 0x2A;
        public const byte RequestGeneralStatus = 0x2B;
        /// <summary>
        /// The core-status request sits apart at 0x70, next to the program-download commands.
        /// </summary>
        public const byte RequestCoreStatus = 0x70;

        /// <summary>
        /// Codes 0x71 to 0x75 switch the card between its main program and firmware download, carry
        /// the download data and reset the card.
        /// </summary>
        public const byte EnableMainProgram = 0x71;
        public const byte EnableProgDownload = 0x72;
        public const byte DownloadProgData = 0x73;
        public const byte FinishProgDownload = 0x74;
        public const byte ResetCard = 0x75;

        //******************************************************************************
        //* MESSAGES RECEIVED FROM THE SYNC CARD 
        //******************************************************************************
        public const byte CurrentMainStatus = 0x80;
        /// <summary>
        /// Every received code has the top bit set, in the range 0x80 to 0xFF. This keeps them
        /// apart from the outgoing command and request codes.
        /// </summary>
        public const byte ConfigData = 0x81;
        public const byte GpioData = 0x82;
        public const byte TCReaderPosData = 0x83;   // Also used for Gen and QF
        public const byte TCGenPosData = 0x84;      // Also used for Gen and QF
        public const byte RS422MachinePosData = 0x85;
        public const byte RS422MachineIdName = 0x86;
        public const byte LastErrorMessage = 0x87;
        public const byte GenTrackArmData = 0x88;
        public const byte RS422TrackArmData = 0x89;
        public const byte MidiTrackArmData = 0x8a;
        public const byte GeneralStatusData = 0x8b;
        public const byte VideoData = 0x8c;
        public const byte NewRawMidiRxData = 0x8d;

        /// <summary>
        /// Codes 0x90 to 0x93 carry per-frame data, raw serial bytes and MIDI quarter-frame data.
        /// </summary>
        public const byte OncePerFrameData = 0x90;
        public const byte RawRS422RxData = 0x91;
        public const byte RawMidiRxData = 0x92;
        public const byte QuarterFrameData = 0x93;


        /// <summary>
        /// Core status arrives as 0xF0, and its limits match CurrentMainStatus at exactly 5 bytes.
        /// </summary>
        public const byte CurrentCoreStatus = 0xf0;
        
        /// <summary>
        /// SystemCommand is accepted as a received type with a one-byte payload.
        /// </summary>
        public const byte SystemCommand = 0xFF;

        /// <summary>
        /// Matches the fixed 4-byte payload that maxBytes and minBytes give for GpioData.
        /// </summary>
        public const byte GpiDataLength = 4;

        /// <summary>
        /// Set of every type code accepted from the card. ValidRxMessageType tests membership here.
        /// Only a type found here can be safely passed to the dictionary-based methods below.
        /// </summary>
        static private readonly HashSet<byte> messageBytes = new HashSet<byte>
                                                            {
                                                                            CurrentMainStatus,
                                                                            ConfigData,
                                                                            GpioData,
                                                                            TCReaderPosData,
                                                                            TCGenPosData,
                                                                            RS422MachinePosData,
                                                                            RS422MachineIdName,
                                                                            LastErrorMessage,
                                                                            GenTrackArmData,
                                                                            RS422TrackArmData,
                                                                            MidiTrackArmData,
                                                                            GeneralStatusData,
                                                                            VideoData,
                                                                            NewRawMidiRxData,
                                                                            OncePerFrameData,
                                                                            RawRS422RxData,
                                                                            RawMidiRxData,
                                                                            QuarterFrameData,
                                                                            CurrentCoreStatus,
                                                                            SystemCommand,
                                                            };

        /// <summary>
        /// Upper payload length for each received type. Variable-length types use MaxDataCount,
        /// which is 252, and fixed-length types repeat their exact size here and in minBytes.
        /// </summary>
        static private readonly Dictionary<byte, byte> maxBytes = new Dictionary<byte, byte>
                                                                             {
                                                                            {CurrentMainStatus,   (byte) 5},
                                                                            {ConfigData,          (byte) 9},
                                                                            {GpioData,            (byte) 4},
                                                                            {TCReaderPosData,     (byte) 4},
                                                                            {TCGenPosData,        (byte) 4},
                                                                            {RS422MachinePosData, (byte) 4},
                                                                            {RS422MachineIdName,  (byte) 8},
                                                                            {LastErrorMessage,    (byte) MaxDataCount},
                                                                            {GenTrackArmData,     (byte) MaxDataCount},
                                                                            {RS422TrackArmData,   (byte) MaxDataCount},
                                                                            {MidiTrackArmData,    (byte) MaxDataCount},
                                                                            {GeneralStatusData,   (byte) 1},
                                                                            {VideoData,           (byte) 6},
                                                                            {NewRawMidiRxData,    (byte) MaxDataCount},
                                                                            {OncePerFrameData,    (byte) 8},
                                                                            {RawRS422RxData,      (byte) MaxDataCount},
                                                                            {RawMidiRxData,       (byte) MaxDataCount},
                                                                            {QuarterFrameData,    (byte) 0x01},
                                                                            {CurrentCoreStatus,   (byte) 0x05},
                                                                            {SystemCommand,       (byte) 0x01}

                                                            };

        /// <summary>
        /// Lower payload length for each received type. Variable-length types require at least 1
        /// byte, so an empty payload fails validation for every type.
        /// </summary>
        static private readonly Dictionary<byte, byte> minBytes = new Dictionary<byte, byte>
                                                                             {
                                                                            {CurrentMainStatus,   (byte) 5},
                                                                            {ConfigData,          (byte) 9},
                                                                            {GpioData,            (byte) 4},
                                                                            {TCReaderPosData,     (byte) 4},
                                                                            {TCGenPosData,        (byte) 4},
                                                                            {RS422MachinePosData, (byte) 4},
                                                                            {RS422MachineIdName,  (byte) 8},
                                                                            {LastErrorMessage,    (byte) 1},
                                                                            {GenTrackArmData,     (byte) 1},
                                                                            {RS422TrackArmData,   (byte) 1},
                                                                            {MidiTrackArmData,    (byte) 1},
                                                                            {GeneralStatusData,   (byte) 1},
                                                                            {VideoData,           (byte) 6},
                                                                            {NewRawMidiRxData,    (byte) 1},
                                                                            {OncePerFrameData,    (byte) 8},
                                                                            {RawRS422RxData,      (byte) 1},
                                                                            {RawMidiRxData,       (byte) 1},
                                                                            {QuarterFrameData,    (byte) 0x01},
                                                                            {CurrentCoreStatus,   (byte) 0x05},
                                                                            {SystemCommand,       (byte) 0x01}

                                                            };

        /// <summary>
        /// Checks a type code against messageBytes in constant time, and returns false for any code
        /// it does not list, including all outgoing codes.
        /// </summary>
        public static bool ValidRxMessageType(byte messageType)
        {
            return messageBytes.Contains(messageType);
        }

        /// <summary>
        /// Accepts a count within the inclusive range minBytes to maxBytes for the type. For
        /// example, RS422MachineIdName accepts only 8, so 7 fails. LastErrorMessage accepts 1 to
        /// 252, so both 0 and 253 fail. An unknown datatype throws KeyNotFoundException, so
        /// ValidRxMessageType should be checked first.
        /// </summary>
        public static bool ValidRxMessageDataCount(byte datatype, byte dataCount)
        {
            // A count above the type's maximum fails here before the minimum is looked up.
            if (dataCount > maxBytes[datatype])
            {
                // too long
                return false;
            }
            // A count below the minimum fails, including a zero-length payload for every type.
            if (dataCount < minBytes[datatype])
            {
                // too short
                return false;
            }
            // Reaching here means minBytes <= dataCount <= maxBytes for this type.
            return true;
        }

        /// <summary>
        /// Returns true when the minimum and maximum are equal. ConfigData is 9 and 9, so it is
        /// fixed-length. RawMidiRxData is 1 and 252, so it is not. This throws for a type not in
        /// the dictionaries.
        /// </summary>
        public static bool FixedLengthMessage(byte datatype)
        {
            return (maxBytes[datatype] == minBytes[datatype]);
        }

        /// <summary>
        /// Returns the stored upper limit directly, which is 252 for variable-length types. This
        /// throws KeyNotFoundException for an unlisted type.
        /// </summary>
        public static byte MaxBytesInMessage(byte dataType)
        {
            return maxBytes[dataType];
        }

        /// <summary>
        /// Returns the stored lower limit, which is 1 for variable-length types. An unlisted type
        /// throws, as with MaxBytesInMessage.
        /// </summary>
        public static byte MinBytesInMessage(byte dataType)
        {
            return minBytes[dataType];
        }
    }
}
