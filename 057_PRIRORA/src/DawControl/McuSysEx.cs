/*
 * Builds and parses MCU-style SysEx messages. The parsers take data without the leading 0xF0, so
 * the manufacturer bytes sit at indexes 0 to 2, the device id at 3, the message type at 4 and the
 * payload from 5 on. The builders start from the full header, including 0xF0, and finish with
 * Terminate. The class also supplies fixed identity bytes and a four-byte challenge response.
 */
using System;
using System.Collections.Generic;

namespace DawControl
{
    class McuSysEx
    {
        public const byte mainDeviceId = 0x14;
        public const byte extenderDeviceId = 0x15;
        public const byte noMessage = 0xff;
        private const byte sysExEnd = 0xf7;
        public const byte hostConnectionQuery = 0x01;
        public const byte hostConnectionConfirmation = 0x03;
        public const byte hostConnectionError = 0x04;
        public const byte versionReply = 0x14;
        public const byte deviceQuery = 0x00;
        public const byte goOffline = 0x0f;
        public const byte hostConnectionReply = 0x02;
        public const byte versionRequest = 0x13;
        public const byte fadersToMinimum = 0x61;
        public const byte allLedsOff = 0x62;
        public const byte reset = 0x63;
        public const byte transportButtonClick = 0x0a;
        public const byte lcdBacklightSaver = 0x0b;
        public const byte touchlessMovableFaders = 0x0c;
        public const byte faderTouchSensitivity = 0x0e;
        public const byte lcdText = 0x12;
        public const byte timeCodeDisplay = 0x10;
        public const byte assignmentDisplay = 0x11;
        public const byte channelMeterMode = 0x20;
        public const byte globalLcdMeterMode = 0x21;
        public const byte deviceIdIndex = 3;
        public const byte messageTypeIndex = 4;
        public const byte payloadIndex = 5;

        static readonly List<byte> sysExHeader = new List<byte> { 0xf0, 0x00, 0x00, 0x66 };

        // "123456"
        static readonly List<byte> serialNumberPrefix = new List<byte> { 0x31, 0x32, 0x33, 0x34, 0x35, 0x36 };

        static readonly List<byte> challengeCode = new List<byte> { 0x01, 0x02, 0x03, 0x04 };

        // "v1.00"
        public static readonly List<byte> versionString = new List<byte> { 0x76, 0x31, 0x2E, 0x30, 0x30 };

        public static readonly byte[] headerBytes = sysExHeader.ToArray();

        public static byte SubVersion(bool extended)
        {
            return extended ? mainDeviceId : extenderDeviceId;
        }

        public static bool HasManufacturerHeader(byte[] data)
        {
            // Compares data[0..2] with header bytes 1 to 3, skipping 0xF0. Data shorter than three
            // bytes throws IndexOutOfRangeException.
            return (data[0] == headerBytes[1] && data[1] == headerBytes[2] && data[2] == headerBytes[3]);
        }

        public static bool IsDeviceMessage(byte[] data, bool extended)
        {
            // Requires at least six bytes, so a message with a matching header and device id but
            // no byte after the type is rejected.
            return data.Length > 5 && HasManufacturerHeader(data) && data[3] == SubVersion(extended);
        }

        public static byte[] GetPayload(byte[] data)
        {
            // Exactly five bytes gives an empty copy. Shorter data returns the shared empty array
            // instead of a negative-length allocation.
            if(data.Length >= 5) {
                byte[] ret = new byte[data.Length - 5];
                Array.Copy(data, 5, ret, 0, ret.Length);
                return ret;
            }
            return Array.Empty<byte>();
        }

        public static byte GetMessageType(byte[] data)
        {
            // Data shorter than five bytes yields 0xFF, the same value as noMessage.
            return data.Length > 4 ? data[4] : (byte)0xFF;
        }

        public static List<byte> CreateHeader(bool extended, byte subtype)
        {
            // Copies sysExHeader so the static list is never extended. The result holds six bytes:
            // the four header bytes, the device id and the subtype.
            List<byte> ret = (new List<byte>(sysExHeader));
            ret.Add(SubVersion(extended)); // Select which device id to use based on whether extended mode is enabled.
            ret.Add(subtype);

            return ret;
        }


        public static byte[] Terminate(List<byte> data)
        {
            // Appends 0xF7 to the caller's own list before copying it out.
            data.Add(sysExEnd);
            return data.ToArray();
        }

        public static bool IsConnectionMessage(byte type)
        {
            // Only these three types count as connection messages; noMessage (0xFF) is not one of
            // them.
            return type == hostConnectionReply || type == deviceQuery || type == goOffline;
        }

        public static List<byte> SerialNumber(int id)
        {
            List<byte> ret = new List<byte>();
            ret.AddRange(serialNumberPrefix);
            // Adds the id as an ASCII digit: id 3 gives 3 + 48 = 51 (0x33). Ids outside 0 to 9
            // give other byte values.
            ret.Add((byte)((id + '0') & 0xff));
            return ret;
        }

        public static List<byte> ChallengeCode()
        {
            // Returns the static list instance itself rather than a copy.
            return challengeCode;
        }


        public static byte[] ComputeChallengeResponse(byte[] challengeData)
        {
            // Needs at least four challenge bytes. The intermediate values are ints, and the 0x7f
            // mask turns each result, negative ones too, into a 7-bit SysEx data byte. With
            // challenge bytes 1, 2, 3 and 4, the first result is 1 + (2 ^ 0x0a) - 4 = 1 + 8 - 4 =
            // 5.
            var response = new byte[4];
            var l1 = challengeData[0];
            var l2 = challengeData[1];
            var l3 = challengeData[2];
            var l4 = challengeData[3];

            System.Console.WriteLine(String.Format("challenge: l1={0} l2={1} l3={2} l4={3}", l1, l2, l3, l4));

            response[0] = (byte)(0x7f & (l1 + (l2 ^ 0x0a) - l4));
            response[1] = (byte)(0x7f & ((l3 >> 4) ^ (l1 + l4)));
            response[2] = (byte)(0x7f & ((l4 - (l3 << 2)) ^ (l1 | l2)));
            response[3] = (byte)(0x7f & ((l2 - l3) + (0xF0 ^ (l4 << 4))));

            System.Console.WriteLine(String.Format(" response: r1={0} r2={1} r3={2} r4={3}", response[0], response[1], response[2], response[3]));

            return response;
        }

    }
}
