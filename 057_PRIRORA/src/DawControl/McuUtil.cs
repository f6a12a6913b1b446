using System;
using System.Collections.Generic;

namespace DawControl
{
  /// <summary>
  /// Utilities for creating, identifying and parsing MCU SysEx messages.
  /// </summary>
  internal class McuUtil
  {
    // Device id of a main unit
    public const byte McuDeviceId = 0x14;

    // Device id of an extender unit
    public const byte McuExtenderDeviceId = 0x15;

    // Message type used when there is no message
    public const byte NoMessageType = 0xFF;

    // SysEx tail
    private const byte SysExEnd = 0xF7;

    public const byte TypeConnectionQuery = 0x01;
    public const byte TypeConnectionConfirm = 0x03;
    public const byte TypeConnectionError = 0x04;
    public const byte TypeVersionReply = 0x14;

    // Type code for connection status query message
    public const byte TypeDeviceQuery = 0x00;

    // Type code for connection status response message
    public const byte TypeGoOffline = 0x0F;

    public const byte TypeConnectionReply = 0x02;

    public const byte TypeVersionRequest = 0x13;

    public const byte TypeFadersToMinimum = 0x61;
    public const byte TypeAllLedsOff = 0x62;
    public const byte TypeReset = 0x63;

    public const byte TypeTransportClick = 0x0a;
    public const byte TypeBacklightSaver = 0x0b;
    public const byte TypeTouchlessFaders = 0x0c;

    public const byte TypeTouchSensitivity = 0x0e;

    public const byte TypeLcd = 0x12;
    public const byte TypeTimecodeDisplay = 0x10;
    public const byte TypeAssignmentDisplay = 0x11;
    public const byte TypeChannelMeterMode = 0x20;

    public const byte TypeGlobalMeterMode = 0x21;

    // Connection status masks
    public const byte StatusMaskConfirm = 0x3;
    public const byte StatusMaskError = 0x4;
    public const byte StatusMaskOffline = 0x5;

    /// <summary>
    /// The first byte is the SysEx start, followed by the three-byte manufacturer id that
    /// HasMcuHeader compares.
    /// </summary>
    private static readonly List<byte> SysExHeader = new List<byte> {0xF0, 0x00, 0x00, 0x66};
    private static readonly List<byte> SerialNumber = new List<byte> {0x31, 0x32, 0x33, 0x34, 0x35, 0x36};

    private static readonly List<byte> Challenge = new List<byte> {0x01, 0x02, 0x03, 0x04};
    public static readonly List<byte> VersionString = new List<byte> {0x76, 0x31, 0x2E, 0x30, 0x30};
    public static readonly byte[] SysExHeaderArray = McuUtil.SysExHeader.ToArray();

    public static byte DeviceId(bool isMainUnit)
    {
      return isMainUnit ? McuDeviceId : McuExtenderDeviceId;
    }

    // Checks the manufacturer id following the SysEx start byte
    public static bool HasMcuHeader(byte[] data)
    {
      // Incoming data here starts after the SysEx start byte, so data[0] lines up with header
      // index 1. The caller must ensure at least 3 bytes, which IsMcuMessage does through its
      // length check.
      return data[0] == SysExHeaderArray[1] &&
             data[1] == SysExHeaderArray[2] &&
             data[2] == SysExHeaderArray[3];
    }

    // Checks that this is an MCU message for the given device
    public static bool IsMcuMessage(byte[] data, bool isMainUnit)
    {
      // The layout is three id bytes, then the device id at index 3, the message type at index 4
      // and the payload from index 5. More than 5 bytes are required.
      return data.Length > 5 &&
             HasMcuHeader(data) &&
             data[3] == DeviceId(isMainUnit);
    }

    // Extracts the data following the message type from an MCU message
    public static byte[] GetPayload(byte[] data)
    {
      if (data.Length >= 5)
      {
        // For example, an 8-byte message gives a 3-byte payload. Exactly 5 bytes gives an empty
        // payload, and fewer also return an empty array.
        byte[] payload = new byte[data.Length - 5];
        Array.Copy(data, 5, payload, 0, payload.Length);
        return payload;
      }
      else
      {
        return Array.Empty<byte>();
      }
    }

    // Gets MCU message Type
    public static byte GetMessageType(byte[] data)
    {
      return data.Length > 4 ? data[4] : NoMessageType;
    }

    // Creates SysEx header for message
    public static List<byte> CreateHeader(bool isMainUnit, byte messageType)
    {
      return new List<byte>(McuUtil.SysExHeader)
        {DeviceId(isMainUnit), messageType};
    }

    // Completes an MCU SysEx message by adding the SysEx tail
    public static byte[] CreateMessage(List<byte> message)
    {
      // This mutates the caller's list. Calling it twice on the same list appends a second tail.
      message.Add(SysExEnd); // SysEx tail

      return message.ToArray();
    }

    // Checks message type byte against valid connection status message types.
    public static bool IsConnectionMessageType(byte messageType)
    {
      return messageType == TypeConnectionReply || messageType == TypeDeviceQuery || messageType == TypeGoOffline;
    }

    public static List<byte> CreateSerialNumber(int index)
    {
      List<byte> serial = new List<byte>();
      serial.AddRange(SerialNumber);
      // The index is appended as an ASCII digit: 0 gives 0x30 and 5 gives 0x35. Values of 10 and
      // above wrap within a byte instead of forming more digits.
      serial.Add((byte) ((index + 0x30) & 0xFF));

      return serial;
    }

    public static List<byte> GetChallenge()
    {
      // This returns the shared list itself, so callers must not modify it.
      return Challenge;
    }

    // Body of MCU connect challenge algorithm.
    public static byte[] ComputeChallengeResponse(byte[] challenge)
    {
      // The challenge must be at least 4 bytes. Each response byte is masked to 7 bits so it stays
      // valid as SysEx data.
      byte[] response = new byte[4];

      int l1 = challenge[0];
      int l2 = challenge[1];
      int l3 = challenge[2];
      int l4 = challenge[3];

      Console.WriteLine(string.Format("challenge: l1={0} l2={1} l3={2} l4={3}", l1, l2, l3, l4));

      response[0] = (byte) (0x7F & (l1 + (l2 ^ 10) - l4));
      response[1] = (byte) (0x7F & ((l3 >> 4) ^ (l1 + l4)));
      response[2] = (byte) (0x7F & ((l4 - (l3 << 2)) ^ (l1 | l2)));
      response[3] = (byte) (0x7F & ((l2 - l3) + ((240 ^ (l4 << 4)))));

      Console.WriteLine(string.Format(" response: r1={0} r2={1} r3={2} r4={3}",
        response[0], response[1], response[2], response[3]));

      return response;
    }
  }
}
