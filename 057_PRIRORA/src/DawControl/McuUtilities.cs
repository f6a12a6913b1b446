#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;

#endregion Using Directives

#pragma warning disable SA1401 // Fields must be private

namespace DawControl
{
    /// <summary>
    /// Low-level MCU protocol structures and utility methods
    /// </summary>
    internal class McuUtilities
    {

        #region Constants

        /// <summary>
        /// The device ID of a main unit
        /// </summary>
        public const byte MainUnitDeviceId = 20;

        /// <summary>
        /// The device ID of an extender unit
        /// </summary>
        public const byte ExtenderDeviceId = 21;

        /// <summary>
        /// The byte which identifies the message as a Device Query broadcast
        /// </summary>
        public const byte DeviceQueryBroadcast = 0xFF;

        /// <summary>
        /// The byte which closes a system-exclusive message
        /// </summary>
        private const byte SysExEnd = 0xF7;

        /// <summary>
        /// The byte which identifies the message as an S1 challenge
        /// </summary>
        public const byte HostConnectionQuery = 0x01;

        /// <summary>
        /// The byte which identifies the message as an S3 response
        /// </summary>
        public const byte HostConnectionConfirmation = 0x03;

        /// <summary>
        /// The byte which identifies the message as an S4 response
        /// </summary>
        public const byte HostConnectionError = 0x04;
        public const byte VersionReply = 20;
        public const byte DeviceQuery = 0;
        public const byte GoOffline = 15;
        public const byte HostConnectionReply = 2;
        public const byte VersionRequest = 19;
        public const byte AllFadersToMinimum = 0x61;
        public const byte AllLedsOff = 0x62;
        public const byte Reset = 0x63;
        public const byte TransportButtonClick = 10;
        public const byte LcdBacklightSaver = 11;
        public const byte TouchlessMovableFaders = 12;
        public const byte FaderTouchSensitivity = 14;
        public const byte LcdText = 18;
        public const byte TimecodeDisplay = 16;
        public const byte AssignmentDisplay = 17;
        public const byte ChannelMeterMode = 32;
        public const byte GlobalLcdMeterMode = 33;
        public const byte DeviceIdIndex = 3;
        public const byte MessageTypeIndex = 4;
        public const byte PayloadOffset = 5;
        #endregion Constants

        #region Fields

        /// <summary>
        /// The system-exclusive header common to all MCU messages.
        /// </summary>
        private static readonly List<byte> sysExHeader = new List<byte>(){ 0xF0, 0x00, 0x00, 0x66};

        /// <summary>
        /// The serial number sent in response to the DAW's query device message.
        /// </summary>
        private static readonly List<byte> serialNumber = new List<byte> {0x31, 0x32, 0x33, 0x34, 0x35, 0x36};

        /// <summary>
        /// The challenge parameters.
        /// </summary>
        private static readonly List<byte> challengeBytes = new List<byte> {0x01, 0x02, 0x03, 0x04};

        /// <summary>
        /// The version reply text "v1.00".
        /// </summary>
        public static readonly List<byte> VersionReplyText = new List<byte> {0x76, 0x31, 0x2E, 0x30, 0x30};

        #endregion Fields
        public static readonly byte[] SysExHeaderBytes = sysExHeader.ToArray();

        /// <summary>
        /// Calculate what the deviceID should be if authentic.
        /// </summary>
        /// <param name="isCmDaw">whether conection is with CM DAW.</param>
        /// <param name="dawType">The DAW type.</param>
        /// <returns>The device ID.</returns>
        public static byte GetDeviceId(bool isCmDaw, DawType dawType)
        {
            if (!isCmDaw)
            {
                return dawType != DawType.McuLogicPro ? ExtenderDeviceId : MainUnitDeviceId;
            }

            return MainUnitDeviceId;
        }

        /// <summary>
        /// Determine if the initial portion of the message header is intact.
        /// </summary>
        /// <param name="message">The raw message.</param>
        /// <returns>true if valid, otherwise false.</returns>
        public static bool IsSysExHeaderValid(byte[] message)
        {
            return message[0] == SysExHeaderBytes[1] &&
                message[1] == SysExHeaderBytes[2] &&
                message[2] == SysExHeaderBytes[3];
        }

        /// <summary>
        /// Pick out valid authenticated response messages
        /// </summary>
        /// <param name="message">the raw message</param>
        /// <param name="isCmDaw">whether conection is with CM DAW.</param>
        /// <param name="dawType">the DAW type</param>
        /// <returns>true if valid, otherwise false</returns>
        public static bool IsAuthenticResponse(byte[] message, bool isCmDaw, DawType dawType)
        {
            return message.Length > 5 && IsSysExHeaderValid(message) && message[3] == GetDeviceId(isCmDaw, dawType);
        }

        /// <summary>
        /// Returns an array of bytes which is the remainder of a system-exclusive message
        /// (the payload)
        /// </summary>
        /// <param name="data">The system-exclusive message</param>
        /// <returns>The message payload</returns>
        public static byte[] GetPayload(byte[] data)
        {
            if (data.Length >= 5)
            {
                var payload = new byte[data.Length - 5];
                System.Array.Copy(data, 5, payload, 0, payload.Length);
                return payload;
            }

            return Array.Empty<byte>();
        }

        /// <summary>
        /// Gets the message type byte
        /// </summary>
        /// <param name="message">The incoming message</param>
        /// <returns>The byte, or Device Query broadcast if it cannot be found</returns>
        public static byte GetMessageType(byte[] message)
        {
            if (message.Length > 4)
            {
                return message[4];
            }

            return DeviceQueryBroadcast;
        }

        /// <summary>
        /// Create the start of a message
        /// </summary>
        /// <param name="isCmDaw">whether conection is with CM DAW.</param>
        /// <param name="dawType">The DAW type</param>
        /// <param name="messageType">The message type</param>
        /// <returns>The message sysex as a byte list</returns>
        public static List<byte> CreateMessage(bool isCmDaw, DawType dawType, byte messageType)
        {
            return new List<byte>(sysExHeader) { GetDeviceId(isCmDaw, dawType), messageType };
        }

        /// <summary>
        /// Append the close message to the message to be sent.
        /// </summary>
        /// <param name="message">The sys-ex message.</param>
        /// <returns>The array sys-ex message with the close message appended.</returns>
        public static byte[] CloseMessage(List<byte> message)
        {
            message.Add(SysExEnd);

            return message.ToArray();
        }

        /// <summary>
        /// Determine if this is a device query, connection reply or go offline message.
        /// </summary>
        /// <param name="messageType">The message byte</param>
        /// <returns>true if valid, false otherwise</returns>
        public static bool IsConnectionMessage(byte messageType)
        {
            return messageType == HostConnectionReply || messageType == DeviceQuery || messageType == GoOffline;
        }

        /// <summary>
        /// Create a response to a Device Query request holding the serial number and the
        /// appropriate device ID.
        /// </summary>
        /// <param name="deviceId">The device ID to use.</param>
        /// <returns>The encoded query response</returns>
        public static List<byte> CreateDeviceQueryResponse(int deviceId)
        {
            var reply = new List<byte>();
            reply.AddRange(serialNumber);

            // Add the device ID, ensure we cannot overflow the byte
            reply.Add((byte)((deviceId + 48) & 0xFF));

            return reply;
        }

        /// <summary>
        /// Gets the list of challenge bytes.
        /// </summary>
        /// <returns>The list of bytes.</returns>
        public static List<byte> GetChallengeBytes()
        {
            return challengeBytes;
        }

        /// <summary>
        /// Calculate the S3 response, from the S1 challenge
        /// </summary>
        /// <param name="challenge">The challenge from the Device Query S1</param>
        /// <returns>The encoded Device Query Response S3</returns>
        public static byte[] CalculateChallengeResponse(byte[] challenge)
        {
            var response = new byte[4];

            int challenge1 = challenge[0];
            int challenge2 = challenge[1];
            int challenge3 = challenge[2];
            int challenge4 = challenge[3];

            System.Console.WriteLine(string.Format("challenge: l1={0} l2={1} l3={2} l4={3}",
                challenge1,
                challenge2,
                challenge3,
                challenge4));

            // Now shift values
            response[0] = (byte)((127 & (challenge1 + ((challenge2 ^ 0x0a) - challenge4))));
            response[1] = (byte)((127 & ((challenge3 >> 4) ^ (challenge1 + challenge4))));
            response[2] = (byte)((127 & ((challenge4 - (challenge3 << 2)) ^ (challenge1 | challenge2))));
            response[3] = (byte)((127 & (challenge2 - challenge3 + (0xF0 ^ (challenge4 << 4)))));

            System.Console.WriteLine(
                string.Format(
                   " response: r1={0} r2={1} r3={2} r4={3}",
                   response[0],
                   response[1],
                   response[2],
                   response[3]));

            return response;
        }
    }
}
