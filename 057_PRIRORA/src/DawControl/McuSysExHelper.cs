/*
 * Builds and parses MCU SysEx messages and holds their byte constants. The parsing methods expect
 * data without the leading 0xF0: bytes 0–2 must match the header's manufacturer bytes, byte 3 is
 * the device ID, byte 4 is the message type, and the payload starts at byte 5. Outgoing messages
 * start with the full header from CreateMessage and are completed by FinishMessage.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DawControl
{
    internal class McuSysExHelper
    {
        public const byte MackieControlDeviceId = 0x14;
        public const byte MackieControlXtDeviceId = 0x15;
        public const byte InvalidMessageType = 0xFF;
        public const byte HostConnectionQuery = 0x01;
        public const byte HostConnectionConfirmation = 0x03;
        public const byte VersionReply = 0x14;
        public const byte DeviceQuery = 0x00;
        public const byte GoOffline = 0x0F;
        public const byte HostConnectionReply = 0x02;
        public const byte VersionRequest = 0x13;
        public const byte FadersToMinimum = 0x61;
        public const byte AllLedsOff = 0x62;
        public const byte Reset = 0x63;
        public const byte TransportButtonClick = 0x0A;
        public const byte LcdBacklightSaver = 0x0B;
        public const byte TouchlessMovableFaders = 0x0C;
        public const byte FaderTouchSensitivity = 0x0E;
        public const byte UpdateLcd = 0x12;
        public const byte UpdateTimecodeDisplay = 0x10;
        public const byte UpdateAssignmentDisplay = 0x11;
        public const byte ChannelMeterMode = 0x20;
        public const byte GlobalLcdMeterMode = 0x21;
        private const byte SysExEnd = 0xF7;
        public const byte DeviceIdIndex = 0x03;
        public const byte MessageTypeIndex = 0x04;
        public const byte DataIndex = 0x05;
        public const byte HostConnectionError = 0x04;

        /// <summary>
        /// The full header, including the 0xF0 start byte; CreateMessage copies it, so the shared
        /// list stays unchanged.
        /// </summary>
        private static readonly List<byte> SysExHeader = new List<byte> { 0xF0, 0x00, 0x00, 0x66 };
        private static readonly List<byte> SerialNumberPrefix = new List<byte> { 0x31, 0x32, 0x33, 0x34, 0x35, 0x36 };

        private static readonly List<byte> Challenge = new List<byte> { 0x01, 0x02, 0x03, 0x04 };
        public static readonly List<byte> VersionString = new List<byte> { 0x76, 0x31, 0x2E, 0x30, 0x30 }; // v1.00

        public static readonly byte[] SysExHeaderBytes = McuSysExHelper.SysExHeader.ToArray();

        public static byte GetDeviceId(bool isMainUnit)
        {
            if (isMainUnit)
            {
                return McuSysExHelper.MackieControlDeviceId;
            }
            else
            {
                return McuSysExHelper.MackieControlXtDeviceId;
            }
        }

        public static bool HasManufacturerId(byte[] data)
        {
            // Compares against header bytes 1–3 and skips 0xF0. Data shorter than three bytes
            // throws, whereas IsValidMessage checks the length first.
            return data[0] == McuSysExHelper.SysExHeaderBytes[1] && data[1] == McuSysExHelper.SysExHeaderBytes[2] && data[2] == McuSysExHelper.SysExHeaderBytes[3];
        }

        public static bool IsValidMessage(byte[] data, bool isMainUnit)
        {
            // Requires at least six bytes, so at least one payload byte, and a device ID equal to
            // 0x14 for the main unit or 0x15 otherwise.
            return data.Length > 5 && HasManufacturerId(data) && data[3] == GetDeviceId(isMainUnit);
        }

        public static byte[] GetMessageData(byte[] data)
        {
            // Five bytes or fewer gives an empty array. Otherwise everything from byte 5 to the
            // end is copied, including a trailing 0xF7 if the caller left it in.
            if (data.Length >= 5)
            {
                byte[] messageData = new byte[data.Length - 5];

                Array.Copy(data, 5, messageData, 0, messageData.Length);

                return messageData;
            }
            return Array.Empty<byte>();
        }

        public static byte GetMessageType(byte[] data)
        {
            if (data.Length > 4)
            {
                return data[4];
            }

            // Fewer than five bytes gives 0xFF, which IsConnectionMessageType rejects.
            return McuSysExHelper.InvalidMessageType;
        }

        public static List<byte> CreateMessage(bool isMainUnit, byte messageType)
        {
            // Six bytes: the header, then the device ID and the type. Callers append payload bytes
            // to the returned list.
            return new List<byte>(McuSysExHelper.SysExHeader)
            {
                GetDeviceId(isMainUnit),messageType
            };
        }

        public static byte[] FinishMessage(List<byte> message)
        {
            // Appends 0xF7 to the caller's own list, so calling this twice on one list adds a
            // second end byte.
            message.Add(McuSysExHelper.SysExEnd);
            return message.ToArray();
        }

        public static bool IsConnectionMessageType(byte messageType)
        {
            // Matches the values of HostConnectionReply, DeviceQuery and GoOffline.
            return messageType == 0x02 || messageType == 0x00 || messageType == 15;
        }

        public static List<byte> CreateSerialNumber(int index)
        {
            List<byte> serialNumber = new List<byte>();

            serialNumber.AddRange(McuSysExHelper.SerialNumberPrefix);

            // Adds 0x30 to index and keeps the low eight bits, so index 2 gives 0x32 and the
            // result is the six-byte prefix plus one byte.
            serialNumber.Add((byte)(((index + 0x30) & 0xFF)));

            return serialNumber;
        }

        public static List<byte> GetChallenge()
        {
            // Returns the shared static list, not a copy, so changing it changes every later
            // call's result.
            return Challenge;
        }

        public static byte[] ComputeChallengeResponse(byte[] challenge)
        {
            byte[] result = new byte[4];

            // Needs at least four bytes; only the first four are read.
            int l1 = challenge[0], l2 = challenge[1], l3 = challenge[2], l4 = challenge[3];

            // Intermediate values can be negative or above 127, and masking with 0x7F keeps every
            // result byte in 0–127, the range of a SysEx data byte.
            result[0] = (byte)(0x7F & ((l1 + (l2 ^ 0xA) - l4)));
            result[1] = (byte)(0x7F & ((l3 >> 4) ^ (l1 + l4)));
            result[2] = (byte)(0x7F & ((l4 - (l3 << 2)) ^ (l1 | l2)));
            result[3] = (byte)(0x7F & ((l2 - l3) + (0xF0 ^ (l4 << 4))));

            return result;
        }
    }
}
