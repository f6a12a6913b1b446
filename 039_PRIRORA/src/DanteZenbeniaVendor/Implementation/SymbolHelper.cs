/*
 * Turns a received message's payload into DeviceMessageEventArgs for level traffic. Payload byte 0
 * gives the message type, which fixes the byte layout, and byte 1 gives the command: a single
 * level, a block of 16 levels, or a heartbeat. One shared instance is reached through Value, and
 * its only state is the fixed offset where command data begins.
 */
using System;
using System.Linq;
using SolteRen.ConMon;
using PRIRORA.DanteZenbeniaVendor.Implementation;

namespace PRIRORA.DanteZenbeniaVendor.Implementation
{
    class SymbolHelper
    {
        // Singleton
        static readonly Lazy<SymbolHelper> LazyInstance = new Lazy<SymbolHelper>(() => new SymbolHelper());
        /// <summary>
        /// Lazy&lt;T&gt; in its default mode builds the instance once, even when several threads
        /// reach it first at the same time.
        /// </summary>
        public static SymbolHelper Value { get { return LazyInstance.Value; } }

        /// <summary>
        /// Command fields start at payload index 4, and every offset below is relative to it, some
        /// of them negative.
        /// </summary>
        readonly int ZenbeNiaCommandIndex = 4;

        private SymbolHelper() { }

        /// <summary>
        /// Needs at least two payload bytes, and indexing past the payload throws
        /// IndexOutOfRangeException. Returns null for a heartbeat, so callers must check the
        /// result, and throws NotSupportedException for any other command.
        /// </summary>
        public DeviceMessageEventArgs CreateDeviceMessageEventArgs(RxMessage rxMessage, ChannelType channelType, ChannelDirection channelDirection)
        {

            var data = rxMessage.Body.Payload.Data;
            var byte0 = data[0];
            var byte1 = data[1];

            var messageHeader = new MessageHeader(byte0, (Constants.Command)byte1);

            if (byte1 == (byte)Constants.Command.SetLevel || byte1 == (byte)Constants.Command.GetLevel)
            {
                var SourceNo = (byte)0;
                var Level = (ushort)0;
                var isMute = false;
                // A message type outside the handled ones leaves source 0, level 0 and both flags
                // false.
                var generated = false;

                if (byte0 == (byte)Constants.MessageType.New)
                {
                    SourceNo = data[ZenbeNiaCommandIndex];
                    var speakerno = data[ZenbeNiaCommandIndex + 1];
                }
                else if (byte0 == (byte)Constants.MessageType.ConsoleToExternalVendor ||
                    byte0 == (byte)Constants.MessageType.ExtarnalVendorToConsole)
                {
                    // Console-to-vendor puts the source at 4, the level at 5 and 6, and the flags
                    // at 7. Vendor-to-console puts the source at 2, the level at 4 and 5, and the
                    // flags at 6.
                    var shiftNum = (byte0 == (byte)Constants.MessageType.ConsoleToExternalVendor) ? 0 : -2;
                    var indexOffset = (byte0 == (byte)Constants.MessageType.ConsoleToExternalVendor) ? 1 : 0;
                    var indexFlagOffset = (byte0 == (byte)Constants.MessageType.ConsoleToExternalVendor) ? 3 : 2;

                    SourceNo = data[ZenbeNiaCommandIndex + shiftNum];
                    var lvLsb = data[ZenbeNiaCommandIndex + indexOffset];
                    var lvMsb = data[ZenbeNiaCommandIndex + indexOffset + 1];

                    // The level is little-endian, so LSB 0x34 and MSB 0x12 give 0x1234, which is
                    // 4660.
                    Level = (ushort)((lvLsb) + (lvMsb << 8));
                    var byteData = data[ZenbeNiaCommandIndex + indexFlagOffset];
                    // Bit 0 is mute and bit 1 is generated, so a flag byte of 0x03 sets both.
                    isMute = (byteData & 0b0000_0001) > 0;
                    generated = (byteData & 0b0000_0010) > 0;
                }
                var channelMessage = new ChannelMessage(SourceNo, Level, generated, isMute);
                var channelMessages = new ChannelMessage[] { channelMessage };
                var deviceMessage = new DeviceMessage(1, channelMessages);
                return new DeviceMessageEventArgs(messageHeader, deviceMessage, rxMessage.Head.SourceDeviceId, channelType, channelDirection);
            }
            else if (byte1 == (byte)Constants.Command.SetBlockLevel)
            {
                // There are always 16 channels, and each channel number comes from its position,
                // not from the payload.
                var block = Enumerable.Range(0, 16).ToArray();
                var channelMessages = new ChannelMessage[16];

                foreach (var i in block)
                {
                    var lvLsb = (byte)0;
                    var Level = (ushort)0;
                    var isMute = false;
                    var generated = false;
                    if (byte0 == (byte)Constants.MessageType.New)
                    {
                        // Each channel takes two bytes here, but only the first is read, so
                        // channel 3 takes data[10].
                        lvLsb = data[ZenbeNiaCommandIndex + i * 2];
                        Level = lvLsb;
                    }
                    else if (byte0 == (byte)Constants.MessageType.ConsoleToExternalVendor ||
                        byte0 == (byte)Constants.MessageType.ExtarnalVendorToConsole)
                    {
                        // Console-to-vendor records are 3 bytes (LSB, MSB, flags).
                        // Vendor-to-console records are 5 bytes, with the fields starting at their
                        // third byte. Channel 2 console-to-vendor reads data[10], [11] and [12],
                        // and channel 1 vendor-to-console reads data[11], [12] and [13].
                        var shiftNum = (byte0 == (byte)Constants.MessageType.ConsoleToExternalVendor) ? 3 : 5;
                        var shiftNumLsb = (byte0 == (byte)Constants.MessageType.ConsoleToExternalVendor) ? 0 : 2;
                        var shiftNumMsb = (byte0 == (byte)Constants.MessageType.ConsoleToExternalVendor) ? 1 : 3;
                        var shiftNumFlag = (byte0 == (byte)Constants.MessageType.ConsoleToExternalVendor) ? 2 : 4;

                        lvLsb = data[ZenbeNiaCommandIndex + i * shiftNum + shiftNumLsb];
                        var lvMsb = data[ZenbeNiaCommandIndex + i * shiftNum + shiftNumMsb];
                        Level = (ushort)(lvLsb + (lvMsb << 8));
                        var byteData = data[ZenbeNiaCommandIndex + i * shiftNum + shiftNumFlag];
                        isMute = (byteData & 0b0000_0001) > 0;
                        generated = (byteData & 0b0000_0010) > 0;
                    }
                    channelMessages[i] = new ChannelMessage((byte)i, Level, generated, isMute);
                }
                // The count is 16, since the loop fills every slot.
                var deviceMessage = new DeviceMessage((ushort)channelMessages.Count(), channelMessages);
                return new DeviceMessageEventArgs(messageHeader, deviceMessage, rxMessage.Head.SourceDeviceId, channelType, channelDirection);
            }
            else if (byte1 == (byte)Constants.Command.Heartbeat)
            {
                // ハートビート。ログビューに通知は不要。
                var NoResponseCount = data[ZenbeNiaCommandIndex];
                var PacketId = data[ZenbeNiaCommandIndex + 1];
                var SettingIndex = data[ZenbeNiaCommandIndex + 2];
                // Returning null means no event args are built for a heartbeat.
                return null;
            }
            else
            {
                throw new NotSupportedException();
            }
        }
    }
}
