/*
 * Decodes a received vendor payload into event arguments through a single lazily created instance.
 * Byte 0 is the version and byte 1 is the command, and channel fields are read from offset 4
 * onward. Commands 0x01 and 0x02 yield one channel and 0x03 yields sixteen. A payload too short
 * for its layout, or a version reply, returns null, and any other command throws
 * NotSupportedException.
 */
using SolteRen;
using SolteRen.ConMon;
using PRIRORA.DanteZenbeniaVendor.Implementation;
using PRIRORA.DanteZenbeniaVendor.Implementation.Messaging;
using System;
using System.Linq;

namespace PRIRORA.DanteZenbeniaVendor.Implementation
{
    internal class MessageParser
    {
        /// <summary>
        /// Size of the fixed header; channel fields are indexed from this offset.
        /// </summary>
        private readonly int MessageSizeMinimum = 4;

        private MessageParser()
        {
        }

        /// <summary>
        /// Lazy creates the one instance on first use of Instance, also when first reached from
        /// several threads at once.
        /// </summary>
        private static readonly System.Lazy<MessageParser> instance = new System.Lazy<MessageParser>(() => new MessageParser());

        public static MessageParser Instance
        {
            get
            {
                return instance.Value;
            }
        }

        public DeviceMessageEventArgs HandleMessageCommon(RxMessage message, ChannelType channelType, ChannelDirection direction)
        {
            var data = message.Body.Payload.Data;

            // Without two bytes there is no version or command to read, so the message is dropped.
            if (data == null || data.Length < 2)
            {
                return null;
            }

            var version = data[0];
            var command = data[1];
            // The command byte is cast without a range check; values outside the handled cases
            // reach the final else.
            var msgHeader = new MessageHeader(version, (Constants.Command)command);

            if (command == 0x01 || command == 0x02)
            {
                byte channel = 0;
                UInt16 gain = 0;
                bool pad = false;
                bool phantom = false;

                // Version 0 reads the channel from byte 4 and an 8-bit gain from byte 5, and pad
                // and phantom stay false.
                if (version == 0)
                {
                    if (data.Length < MessageSizeMinimum + 2)
                    {
                        return null;
                    }

                    channel = data[MessageSizeMinimum];
                    var gainL = data[MessageSizeMinimum + 1];
                    gain = gainL;
                }
                else if (version == 1 || version == 2)
                {
                    // These are offsets from byte 4. Version 1 reads the channel from byte 4, gain
                    // low and high from 5 and 6, and flags from 7, so it needs 8 bytes. Version 2
                    // reads the channel from header byte 2 and the other fields from 4, 5 and 6,
                    // so it needs 7. Any other version leaves every field zero or false.
                    var aChannel = version == 1 ? 0 : -2;
                    var aGainL = version == 1 ? 1 : 0;
                    var aGainH = version == 1 ? 2 : 1;
                    var aFlags = version == 1 ? 3 : 2;

                    if (data.Length < MessageSizeMinimum + aFlags + 1)
                    {
                        return null;
                    }

                    channel = data[MessageSizeMinimum + aChannel];
                    var gainL = data[MessageSizeMinimum + aGainL];
                    // Little-endian gain: a high byte of 0x81 and a low byte of 0x00 give 0x8100.
                    gain = (UInt16)((data[MessageSizeMinimum + aGainH] << 8) | gainL);
                    var flags = data[MessageSizeMinimum + aFlags];

                    // Bit 0 of the flags byte is pad and bit 1 is phantom.
                    pad = (flags & 0x01) > 0;
                    phantom = (flags & 0x02) > 0;
                }

                var channelMsg = new ChannelMessage(channel, gain, phantom, pad);

                var body = new DeviceMessage(1, new ChannelMessage[] { channelMsg });

                return new DeviceMessageEventArgs(msgHeader, body, message.Head.SourceDeviceId, channelType, direction);
            }
            else if (command == 0x03)
            {
                // Always sixteen entries, whatever the payload length allows.
                var channels = new ChannelMessage[16];

                foreach (var i in Enumerable.Range(0, 16))
                {
                    // j is the two-byte stride used only by version 0, so channel 3's gain is at
                    // byte 4 + 6 = 10.
                    var j = i * 2;
                    UInt16 gain = 0;
                    bool pad = false;
                    bool phantom = false;

                    if (version == 0)
                    {
                        if (data.Length <= MessageSizeMinimum + j)
                        {
                            return null;
                        }

                        var gainL = data[MessageSizeMinimum + j];
                        gain = gainL;
                    }
                    else if (version == 1 || version == 2)
                    {
                        // aGainL is the per-channel record length, and aChannel is the offset of
                        // the gain low byte within a record. For version 1 and channel 2 the
                        // record starts at 4 + 6 = 10, with low, high and flags at 10, 11 and 12.
                        // For version 2 and channel 1 the record starts at 9, with those fields at
                        // 11, 12 and 13.
                        var aGainL = version == 1 ? 3 : 5;
                        var aChannel = version == 1 ? 0 : 2;
                        var aGainH = version == 1 ? 1 : 3;
                        var aFlags = version == 1 ? 2 : 4;

                        // The flags byte is the last one read, so this check covers the whole
                        // record; one short record drops the entire message.
                        if (data.Length <= MessageSizeMinimum + (i * aGainL) + aFlags)
                        {
                            return null;
                        }

                        var gainL = data[MessageSizeMinimum + (i * aGainL) + aChannel];
                        gain = (UInt16)((data[MessageSizeMinimum + (i * aGainL) + aGainH] << 8) | gainL);

                        var flags = data[MessageSizeMinimum + (i * aGainL) + aFlags];

                        pad = (flags & 0x01) > 0;
                        phantom = (flags & 0x02) > 0;
                    }

                    // The channel number is the array index, not a value read from the payload.
                    channels[i] = new ChannelMessage((byte)i, gain, phantom, pad);
                }

                var body = new DeviceMessage(16, channels);

                return new DeviceMessageEventArgs(msgHeader, body, message.Head.SourceDeviceId, channelType, direction);
            }
            else if (command == 0x04)
            {
                // A version reply is bounds-checked and read, but this branch still returns null,
                // so no event is raised for it.
                if (data.Length < MessageSizeMinimum + 3)
                {
                    return null;
                }

                var numberOfAnti = data[MessageSizeMinimum];
                var major = data[MessageSizeMinimum + 1];
                var minor = data[MessageSizeMinimum + 2];

                return null;
            }
            else
            {
                // Any other command, the update commands 0x05 to 0x08 among them, throws rather
                // than returning null.
                throw new NotSupportedException();
            }
        }
    }
}
