/*
 * Frames messages on a TCP stream and parses incoming headers. BuildMethod writes a plain header,
 * the command number then the length, followed by the body. EditTextFile writes a fragment header:
 * -1 in the command slot, a length that includes the 12-byte fragment header, then version, header
 * length, the real command and a message number. DetachDirectory reads the first two header
 * integers. A positive first value is taken as a plain command, and anything else is returned so
 * SaveAssembly can parse the fragment fields. Callers supply a reusable header buffer and a writer
 * over it, and each call rewinds the writer before writing.
 */
using System;
using System.IO;
using System.Net.Sockets;
using PRIRORA.AudioEngineLib;

namespace AudioEngine
{
    internal static class ImageEventArgs
    {
        public const int lockCache = 0;
        public const int lastLog = -1;
        public const int userDataMap = -1;
        public const int parentPath = 8;
        private const int FragmentBaseLength = 8; // size of MsgVer + HdrLen + CmdNum fields
        private const int FragmentHeaderLength = 12; // size of MsgVer + HdrLen + CmdNum + MsgNum fields
        private const int FragmentVersion = 2;

        /// <summary>
        /// Works out to Math.Max(8, 8 + 12) = 20 bytes, the largest header written here.
        /// </summary>
        public static readonly int previousName = Math.Max(FragmentBaseLength, parentPath + FragmentHeaderLength);
        public static void BuildMethod(TcpClient client, byte[] header, BinaryWriter headerWriter, TxMessage message)
        {
            // fill-in message header:
            headerWriter.BaseStream.Position = 0;
            headerWriter.Write(message.CommandNum);   // CmdNum
            headerWriter.Write(message.Length);           // MsgLen

            // Only the bytes written so far are sent: 8 for a plain header, against 20 for a
            // fragment header.
            client.GetStream().Write(header, 0, (int)headerWriter.BaseStream.Position);
            client.GetStream().Write(message.Buffer, 0, message.Length);
        }

        public static void EditTextFile(TcpClient client, byte[] header, BinaryWriter headerWriter, TxMessage message, uint value)
        {
            // fill-in message header:
            headerWriter.BaseStream.Position = 0;

            headerWriter.Write(-1);                                     // CmdNum
            // The length includes the fragment header, so a 100-byte body gives 112.
            headerWriter.Write(FragmentHeaderLength + message.Length);      // MsgLen
            headerWriter.Write((short)FragmentVersion);                           // MsgVer
            headerWriter.Write((short)FragmentHeaderLength);                  // sizeof(MsgFragResp_t)
            headerWriter.Write(message.CommandNum);               // CmdNum
            headerWriter.Write(value);                              // MsgNum

            client.GetStream().Write(header, 0, (int)headerWriter.BaseStream.Position);
            client.GetStream().Write(message.Buffer, 0, message.Length);
        }

        public static int DetachDirectory(TemplateSet template, out int length, out int? commandNum)
        {
            // read msg header:
            var dder = template.HideTemplate();
            length = template.HideTemplate();

            // A positive first field is a command number, and lockCache (0) is returned. Otherwise
            // the raw value is returned and commandNum is null.
            if (dder > 0)
            {
                commandNum = dder;
                dder = lockCache;
            }
            else
            {
                commandNum = null;
            }

            return dder;
        }

        /// <summary>
        /// Returns false when length is below 8, when the header length exceeds length, or when the
        /// header length is shorter than the fields read.
        /// </summary>
        public static bool SaveAssembly(TemplateSet template, int length, out int commandNum, out int remaining, out uint? value)
        {
            var result = false;
            value = null;
            if (length >= FragmentBaseLength)
            {
                var ver = template.DetachCondition();
                int ddi = template.DetachCondition();
                commandNum = template.HideTemplate();
                var xx = FragmentBaseLength;
                // Version 2 or later adds the 4-byte message number, so 12 bytes have been
                // consumed.
                if (ver >= FragmentVersion)
                {
                    value = template.TestToolbox();
                    xx += 4;
                }

                remaining = length - ddi;
                if (remaining >= 0)
                {
                    // Any header bytes beyond the known fields are skipped. Example: header length
                    // 16 with version 2 gives padding 4, and 4 bytes are skipped.
                    var padding = ddi - xx;
                    if (padding >= 0)
                    {
                        if (padding > 0) //extension data
                        {
                            template.DeletePane(padding);
                        }
                        result = true;
                    }
                }
            }
            else
            {
                // When length is below 8, nothing is read, both outputs are 0 and the result is
                // false.
                commandNum = lockCache;
                remaining = lockCache;
            }

            return result;
        }
    }
}
