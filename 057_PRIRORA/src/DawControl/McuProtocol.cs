using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;

namespace DawControl
{
    /// <summary>
    /// Contains all the constants and any helper functions for handling the DAW's MCU protocol messages.
    /// </summary>
    internal class McuProtocol
    {
        public const byte DeviceReply = 20;
        public const byte DeviceReplyAlternate = 21;
        public const byte UnknownError = 255;
        private const byte SysExEnd = 247;
        public const byte ConnectionQuery = 1;
        public const byte ConnectionConfirmation = 3;
        public const byte ConnectionError = 4;
        public const byte VersionReply = 20;
        public const byte DeviceQuery = 0;
        public const byte GoOffline = 15;
        public const byte ConnectionReply = 2;
        public const byte VersionRequest = 19;
        public const byte AllFadersToMinimum = 97;
        public const byte AllLedsOff = 98;
        public const byte Reset = 99;
        public const byte TransportClick = 10;
        public const byte LcdBacklightSaver = 11;
        public const byte TouchlessMovableFaders = 12;
        public const byte FaderTouchSensitivity = 14;
        public const byte LcdText = 18;
        public const byte TimeCodeDisplay = 16;
        public const byte AssignmentDisplay = 17;
        public const byte ChannelMeterMode = 32;
        public const byte GlobalLcdMeterMode = 33;
        public const byte ResponseTypeIndex = 3;
        public const byte MessageTypeIndex = 4;
        public const byte MessageBodyIndex = 5;

        // First bytes of all MCU protocol messages.
        private static readonly List<byte> SysExHeader = new List<byte> { 0xF0, 0x00, 0x00, 0x66 };

        // Leading bytes of the serial number.
        private static readonly List<byte> SerialNumberPrefix = new List<byte> { 0x31, 0x32, 0x33, 0x34, 0x35, 0x36 };

        // Fixed challenge bytes.
        private static readonly List<byte> Challenge = new List<byte> { 1, 2, 3, 4 };

        // Version string "v1.00".
        public static readonly List<byte> Version = new List<byte> { 118, 49, 46, 48, 48 };

        // The message header as an array.
        public static readonly byte[] SysExHeaderBytes = SysExHeader.ToArray();

        // The reply type of the MCU device query reply depends on whether or not the
        // control room mode is on and on the DAW type.
        public static byte GetReplyType(bool controlRoomMode, DawType daw)
        {
            return controlRoomMode || daw == DawType.Nuendo ? DeviceReply : DeviceReplyAlternate;
        }

        // Tests whether a message starts with the 3-byte manufacturer ID of the header.
        public static Boolean HasManufacturerId(byte[] message)
        {
            return message[0] == SysExHeaderBytes[1] && message[1] == SysExHeaderBytes[2] && message[2] == SysExHeaderBytes[3];
        }

        // Given a device response, daw type, and whether or not in control room mode,
        // checks for a valid response.
        public static bool IsValidDeviceReply(byte[] message, bool controlRoomMode, DawType daw)
        {
            return message.Length > 5
            && HasManufacturerId(message)
            && message[3] == GetReplyType(controlRoomMode, daw);
        }

        // Given a DAW message, strip out the message header and type so we're left with the body.
        public static byte[] GetMessageBody(byte[] message)
        {
            if (message.Length >= 5)
            {
                var memory = new byte[message.Length - 5];
                Array.Copy(message, 5, memory, 0, memory.Length);

                return memory;
            }

            return Array.Empty<byte>();
        }

        // Given a DAW message, returns the message type (the byte after the header),
        // or UnknownError if the message is too short.
        public static byte GetMessageType(byte[] message)
        {
            return message.Length > 4
                ? message[4]
                : UnknownError;
        }

        // Creates the header and reply type of a device query reply, followed by the given byte.
        public static List<byte> BuildDeviceReply(bool controlRoomMode, DawType daw, byte value)
        {
            return new List<byte>(SysExHeader)
            {
                GetReplyType(controlRoomMode, daw),
                value
            };
        }

        // Appends the end of system exclusive byte and returns the whole message.
        public static byte[] Terminate(List<byte> message)
        {
            message.Add(SysExEnd);
            return message.ToArray();
        }

        // Tests whether the message type belongs to the connection handshake.
        public static bool IsHandshakeMessage(byte messageType)
        {
            return messageType == ConnectionReply || messageType == DeviceQuery || messageType == GoOffline;
        }

        // Builds the serial number from the fixed prefix followed by the DAW ID as an ASCII digit.
        public static List<byte> BuildSerialNumber(int dawId)
        {
            List<byte> memory = new List<byte>();
            memory.AddRange(SerialNumberPrefix);
            memory.Add((byte)((dawId + 48) & 0xff));

            return memory;
        }

        // Returns the challenge bytes.
        public static List<byte> GetChallenge()
        {
            return Challenge;
        }

        // Given a connection challenge message from the Console, gives a reply that Console
        // will accept.
        public static byte[] GetChallengeResponse(byte[] challenge)
        {
            var result = new byte[4];

            // 4-byte challenge, 4-byte reply
            var l1 = challenge[0];
            var l2 = challenge[1];
            var l3 = challenge[2];
            var l4 = challenge[3];

            Console.WriteLine($"challenge: l1={l1} l2={l2} l3={l3} l4={l4}");

            result[0] = (byte)(0x7f & (l1 + (l2 ^ 0x0A) - l4));
            result[1] = (byte)(0x7f & ((l3 >> 4) ^ (l1 + l4)));
            result[2] = (byte)(0x7f & ((l4 - (l3 << 2)) ^ (l1 | l2)));
            result[3] = (byte)(0x7f & ((l2 - l3) + (0xF0 ^ (l4 << 4))));

            Console.WriteLine($" response: r1={result[0]} r2={result[1]} r3={result[2]} r4={result[3]}");

            return result;
        }
    }
}
