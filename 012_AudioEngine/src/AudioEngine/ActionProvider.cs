/*
 * Frames messages for a TcpClient and parses incoming headers. UncheckAssembly writes a basic
 * header of the command number and payload length. IncreaseSolution writes an extended header that
 * starts with -1, followed by a version, a header length, the command and a sequence number, then
 * the payload. On the read side, ConnectPane takes the first two values and tells the two forms
 * apart, and ProcessDrive reads the rest of an extended header from the same reader. Both writers
 * send bytes from the caller's headerBuffer up to headerWriter's position, so headerWriter must
 * write into that buffer.
 */
using System;
using System.IO;
using System.Net.Sockets;
using PRIRORA.AudioEngineLib;

namespace AudioEngine
{
    internal static class ActionProvider
    {
        public const int activeSession = 0;

        public const int parentLock = -1;

        public const int optionsCache = -1;

        public const int managerCollection = 4 * 2;

        private const int BasicHeaderLength = 4 * 2;

        private const int ExtendedHeaderLength = 4 * 3;

        private const int ExtendedHeaderVersion = 2;

        /// <summary>
        /// Evaluates to max(8, 12 + 2 * 4) = 20.
        /// </summary>
        public static readonly int rootCategory =
            Math.Max(managerCollection, ExtendedHeaderLength + ExtendedHeaderVersion * 4);

        public static void UncheckAssembly(TcpClient client, byte[] headerBuffer,
            BinaryWriter headerWriter, TxMessage message)
        {
            // Rewinding to 0 lets one buffer be reused for every message; the bytes sent are
            // exactly those between 0 and the position after the writes.
            headerWriter.BaseStream.Position = 0;
            headerWriter.Write(message.CommandNum);
            headerWriter.Write(message.Length);
            // Header and payload go out as two separate writes on the same stream, header first.
            client.GetStream().Write(headerBuffer, 0, (int) headerWriter.BaseStream.Position);
            client.GetStream().Write(message.Buffer, 0, message.Length);
        }

        public static void IncreaseSolution(TcpClient client, byte[] headerBuffer,
            BinaryWriter headerWriter, TxMessage message, uint sequenceNumber)
        {
            headerWriter.BaseStream.Position = 0;
            // A first value of -1 marks the extended form; ConnectPane hands it back unchanged
            // because it is not positive.
            headerWriter.Write(-1);
            // The length field counts the 12 extended-header bytes plus the payload, so 100
            // payload bytes give 112.
            headerWriter.Write(ExtendedHeaderLength + message.Length);
            // Version 2 and header length 12 go out as two shorts, which ProcessDrive reads back
            // as flags and skipLen.
            headerWriter.Write((short) ExtendedHeaderVersion);
            headerWriter.Write((short) ExtendedHeaderLength);
            headerWriter.Write(message.CommandNum);
            headerWriter.Write(sequenceNumber);
            client.GetStream().Write(headerBuffer, 0, (int) headerWriter.BaseStream.Position);
            client.GetStream().Write(message.Buffer, 0, message.Length);
        }

        public static int ConnectPane(ActivityInvoker reader,
            out int length, out int? command)
        {
            // A positive first value is a command number from the basic form: it moves to command
            // and 0 is returned. Otherwise command is null and the value itself, such as -1, is
            // returned so the caller can take the extended path.
            var type = reader.DetachControl();
            length = reader.DetachControl();
            if (type > 0)
            {
                command = type;
                type = 0;
            }
            else
            {
                command = null;
            }

            return type;
        }

        public static bool ProcessDrive(ActivityInvoker reader, int available,
            out int command, out int payloadLength,
            out uint? sequenceNumber)
        {
            var result = false;
            sequenceNumber = null;
            // With fewer than 8 available, command and payloadLength are both 0 and the result is
            // false.
            if (available >= managerCollection)
            {
                var flags = reader.PrintToolbox();
                var skipLen = reader.PrintToolbox();
                command = reader.DetachControl();
                var consumed = managerCollection;
                // A version of 2 or more means a sequence number follows, which raises the bytes
                // consumed from 8 to 12.
                if (flags >= ExtendedHeaderVersion)
                {
                    sequenceNumber = reader.CleanDisk();
                    consumed += 4;
                }

                // With available 112 and skipLen 12, payloadLength is 100 and headerLen is 0, so
                // nothing is skipped. A skipLen of 16 would leave headerLen 4, which goes to
                // AttachControl. A negative result at either step returns false, but command and
                // payloadLength stay set.
                payloadLength = available - skipLen;
                if (payloadLength >= 0)
                {
                    var headerLen = skipLen - consumed;
                    if (headerLen >= 0)
                    {
                        if (headerLen > 0)
                        {
                            reader.AttachControl(headerLen);
                        }

                        result = true;
                    }
                }
            }
            else
            {
                command = 0;
                payloadLength = 0;
            }

            return result;
        }
    }
}
