using System;
using System.Collections.Generic;
using System.Linq;

namespace DawControl
{
    /// <summary>
    /// Builds, checks and splits Mackie Control SysEx messages and answers the connection
    /// handshake; all members are static.
    /// </summary>
    internal class McuSysExProtocol
    {
        public const byte MainUnitDeviceId = 0x14;
        public const byte ExtenderDeviceId = 0x15;
        public const byte UnknownCommand = 0xff;
        private const byte SysExEnd = 0xf7;
        public const byte HostConnectionQuery = 0x01;
        public const byte HostConnectionConfirmation = 0x03;
        public const byte HostConnectionError = 0x04;
        public const byte VersionReply = 0x14;
        public const byte DeviceQuery = 0x00;
        public const byte GoOffline = 0x0f;
        public const byte HostConnectionReply = 0x02;
        public const byte VersionRequest = 0x13;
        public const byte FadersToMinimum = 0x61;
        public const byte AllLedsOff = 0x62;
        public const byte Reset = 0x63;
        public const byte TransportButtonClick = 0x0a;
        public const byte LcdBacklightSaver = 0x0b;
        public const byte TouchlessMovableFaders = 0x0c;
        public const byte FaderTouchSensitivity = 0x0e;
        public const byte Lcd = 0x12;
        public const byte TimecodeDisplay = 0x10;
        public const byte AssignmentDisplay = 0x11;
        public const byte ChannelMeterMode = 0x20;
        public const byte GlobalLcdMeterMode = 0x21;
        /// <summary>
        /// Indexes count from after the leading F0, so the manufacturer id sits at 0 to 2, the
        /// device id at 3 and the command at 4.
        /// </summary>
        public const byte DeviceIdIndex = 3;
        public const byte CommandIndex = 4;
        public const byte DataIndex = 5;

        /// <summary>
        /// F0 is kept here so built messages start with it, while incoming data is matched without
        /// it.
        /// </summary>
        private static readonly List<byte> headerBytes = new List<byte> { 0xF0, 0x00, 0x00, 0x66 };
        private static readonly List<byte> syncCodes = new List<byte> { 0x31, 0x32, 0x33, 0x34, 0x35, 0x36 };

        private static readonly List<byte> challengeBytes = new List<byte> { 1, 2, 3, 4 };

        /// <summary>
        /// Version string "v1.00".
        /// </summary>
        public static readonly List<byte> VersionString = new List<byte> { 0x76, 0x31, 0x2E, 0x30, 0x30 };

        /// <summary>
        /// The Mackie SysEx header: F0 00 00 66
        /// </summary>
        public static readonly byte[] Header = headerBytes.ToArray();

        /// <summary>
        /// Returns the device id for the main unit or an extender.
        /// </summary>
        /// <param name="isMainUnit"></param>
        /// <param name="dawType"></param>
        /// <returns></returns>
        public static byte GetDeviceId(bool isMainUnit, PRIRORA.NetworkTypes.DawType dawType) {
            // Synclavier extenders answer on the main unit id 0x14; every other workstation gives
            // extenders 0x15.
            if (!isMainUnit)
                if (dawType != PRIRORA.NetworkTypes.DawType.Synclavier)
                    return 0x15;
                else
                    return 0x14;
            else
                return 0x14;
        }

        /// <summary>
        /// Check if the message, without its leading F0, starts with the Mackie manufacturer id.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static bool HasHeader(byte[] data) {
            // Compares against Header[1..3] because incoming data has no F0; the caller must pass
            // at least three bytes.
            return data[0] == Header[1] && data[1] == Header[2] && data[2] == Header[3];
        }

        /// <summary>
        /// Check if the message carries the Mackie manufacturer id and the expected device id.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="isMainUnit"></param>
        /// <param name="dawType"></param>
        /// <returns></returns>
        public static bool IsMcuMessage(byte[] data, bool isMainUnit, PRIRORA.NetworkTypes.DawType dawType) {
            // Requiring more than five bytes makes sure the header, device id, command and at
            // least one data byte are present before indexing.
            return data.Length > 5 && HasHeader(data) && data[3] == GetDeviceId(isMainUnit, dawType);
        }

        /// <summary>
        /// Remove the manufacturer id, device id and command from the message.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static byte[] GetPayload(byte[] data) {
            // Five bytes cover the manufacturer id, device id and command; a shorter message gives
            // an empty payload rather than a negative array length.
            if (data.Length >= 5) {
                var newData = new byte[data.Length - 5];  // message length minus header
                Array.Copy(data, 5, newData, 0, newData.Length);
                return newData;
            }

            return Array.Empty<byte>();
        }

        /// <summary>
        /// Returns the command byte of the message.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static byte GetCommand(byte[] data) {
            // Returns UnknownCommand (0xff) when the message is too short to hold a command byte.
            if (data.Length > 4)
                return data[4];
            else
                return 0xff;
        }

        /// <summary>
        /// Starts a message with the header, the device id and the command.
        /// </summary>
        /// <param name="isMainUnit"></param>
        /// <param name="dawType"></param>
        /// <param name="command"></param>
        /// <returns></returns>
        public static List<byte> CreateMessage(bool isMainUnit, PRIRORA.NetworkTypes.DawType dawType, byte command) {
            // Copies the shared header list so adding to the result never changes headerBytes.
            return new List<byte>(headerBytes) { GetDeviceId(isMainUnit, dawType), command };
        }

        /// <summary>
        /// Terminates the message with the SysEx end byte.
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public static byte[] EndMessage(List<byte> message) {
            // Adds to the caller's list, so the same list must not be ended twice.
            message.Add(SysExEnd);
            return message.ToArray();
        }

        /// <summary>
        /// Check if the command belongs to the connection handling.
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        public static bool IsConnectionCommand(byte command) {
            // Covers HostConnectionReply, DeviceQuery and GoOffline.
            if (command == 0x02 || command == 0x00 || command == 0x0f)
                return true;

            return false;
        }

        /// <summary>
        /// Builds the serial number for the given unit.
        /// </summary>
        /// <param name="unitIndex"></param>
        /// <returns></returns>
        public static List<byte> CreateSerialNumber(int unitIndex) {
            var serialNumber = new List<byte>();
            serialNumber.AddRange(syncCodes);
            // Adds 0x30 so the unit index becomes an ASCII digit, for example unit 2 gives 0x32;
            // the mask keeps the result within one byte.
            serialNumber.Add((byte)((unitIndex + 0x30) & 0xff));
            return serialNumber;
        }

        /// <summary>
        /// Returns the challenge sent with the connection query.
        /// </summary>
        /// <returns></returns>
        public static List<byte> GetChallenge() {
            // Returns the shared list itself, so a caller that changes it changes the challenge
            // for every later connection.
            return challengeBytes;
        }

        /// <summary>
        /// Computes the response to a connection challenge.
        /// </summary>
        /// <returns></returns>
        public static byte[] ComputeChallengeResponse(byte[] challenge) {
            // The challenge needs at least four bytes; only the first four are read.
            var response = new byte[4];
            int l1 = challenge[0];
            int l2 = challenge[1];
            int l3 = challenge[2];
            int l4 = challenge[3];
            System.Console.WriteLine(string.Format("challenge: l1={0} l2={1} l3={2} l4={3}", l1, l2, l3, l4));
            // The 0x7f mask keeps each byte within 0 to 127, as SysEx data bytes require. With
            // challenge 1,2,3,4 this gives 1 + (2^10) − 4 = 5, so r1 = 5.
            response[0] = (byte)(0x7f & ((l1 + (l2 ^ 10)) - l4));
            response[1] = (byte)(0x7f & ((l3 >> 4) ^ (l1 + l4)));
            response[2] = (byte)(0x7f & ((l4 - (l3 << 2)) ^ (l1 | l2)));
            // With challenge 1,2,3,4: (2 − 3) + (240 ^ 64) = −1 + 176 = 175, and 175 & 0x7f = 47.
            response[3] = (byte)(0x7f & ((l2 - l3) + (240 ^ (l4 << 4))));
            System.Console.WriteLine(string.Format(" response: r1={0} r2={1} r3={2} r4={3}", response[0], response[1], response[2], response[3]));
            return response;
        }
    }
}
