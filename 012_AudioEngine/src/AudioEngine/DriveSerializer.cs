/*
 * Writes outgoing messages to a TCP stream in two header formats and parses the header fields of
 * incoming ones from a ConnectionConverter. BatchBuildEmulator sends a short header of command
 * number and length, and DeployCommand sends a longer one with preamble, body size, unit id, a
 * flags field, command and sequence id. For input, ReplacePage and UpdateStub read header fields
 * in order and report through out parameters how much to read next and whether the header can be
 * used.
 */
using System;
using System.IO;
using System.Net.Sockets;
using PRIRORA.AudioEngineLib;
using PRIRORA.Severity;

namespace AudioEngine
{
   /// <summary>Encapsulate the proprietary serializing/deserializing formats</summary>
   internal static class DriveSerializer
   {
      #region Static Fields

      public const int nameToken = 0;
      public const int reasonCount = -1;
      public const int syncObjectLength = -1;
      public const int activeKeywords = sizeof(int) + sizeof(uint);
      private const int controlHeaderSize = activeKeywords;
      /// <summary>
      /// Totals 12 bytes, from 4 + 4 + 2 + 2.
      /// </summary>
      private const int hdpHeaderSize = sizeof(int) + // Length of body
                                        sizeof(int) + // SeqId
                                        sizeof(short) + // UnitId
                                        sizeof(short); // Flags

      private const int contextualFlags = 2;

      /// <summary>
      /// Comes to 20 bytes, the larger of 8 and 4 + 12 + 4, so it can hold either header.
      /// </summary>
      public static readonly int keywords = Math.Max(activeKeywords, sizeof(int) + hdpHeaderSize + sizeof(int));

      /// <summary>
      /// controlWriter must write into buffer, because the bytes sent are the first Position bytes
      /// of buffer. Header and body go out as two separate stream writes.
      /// </summary>
      public static void BatchBuildEmulator(TcpClient socket, byte[] buffer, BinaryWriter controlWriter, TxMessage txMsg)
      {
         controlWriter.BaseStream.Position = 0;
         controlWriter.Write(txMsg.CommandNum);
         controlWriter.Write(txMsg.Length);
         socket.GetStream().Write(buffer, 0, (int) controlWriter.BaseStream.Position);
         socket.GetStream().Write(txMsg.Buffer, 0, txMsg.Length);
      }

      public static void DeployCommand(TcpClient socket, byte[] buffer, BinaryWriter controlWriter, TxMessage txMsg, uint seqId)
      {
         controlWriter.BaseStream.Position = 0;
         controlWriter.Write(-1); // Preamble
         // Body size counts the 12-byte header block plus the payload, so a 50-byte payload gives
         // 62.
         controlWriter.Write(hdpHeaderSize + txMsg.Length); // Byte size of body
         controlWriter.Write((short) UnitId.Engine2);

         controlWriter.Write((short) hdpHeaderSize); // Flags
         controlWriter.Write(txMsg.CommandNum);
         controlWriter.Write(seqId);
         socket.GetStream().Write(buffer, 0, (int) controlWriter.BaseStream.Position);
         socket.GetStream().Write(txMsg.Buffer, 0, txMsg.Length);
      }

      /// <summary>
      /// Reads two ints. A positive first value moves to readSize and 0 is returned: 40 gives
      /// readSize 40 and result 0. A value of 0 or -1 is returned as it is, with readSize null.
      /// </summary>
      public static int ReplacePage(ConnectionConverter rx, out int remaining, out int? readSize)
      {
         int length = rx.BatchBuildGroup();
         remaining = rx.BatchBuildGroup();
         if (length > 0)
         {
            readSize = length;
            length = 0;
         }
         else
         {
            readSize = null;
         }

         return length;
      }

      /// <summary>
      /// Returns true only when length covers the 8-byte fixed prefix, bodyStart does not exceed
      /// length, and bodyStart is at least the prefix actually read. On false the reader has still
      /// moved past the fields it read.
      /// </summary>
      public static bool UpdateStub(ConnectionConverter rx, int length, out int bodySize, out int remaining, out uint? seqId)
      {
         var isEnough = false;
         seqId = null;

         if (length >= activeKeywords)
         {
            ushort flags = rx.ReduceProcess();
            int bodyStart = rx.ReduceProcess();
            bodySize = rx.BatchBuildGroup();
            int prefixSize = activeKeywords;

            // This is a numeric comparison, so any flags value at or above IsContextual adds a
            // 4-byte sequence id to the prefix.
            if (flags >= (ushort) Flags.IsContextual)
            {
               // UnitId - byte, deprecated by flags
               seqId = rx.SaveStub();
               prefixSize += sizeof(int);
            }

            remaining = length - bodyStart;
            if (remaining >= 0)
            {
               // With bodyStart 16 and a 12-byte prefix, 4 bytes are skipped so the reader lands
               // on the body. With bodyStart 12, nothing is skipped.
               int toSkip = bodyStart - prefixSize;
               if (toSkip >= 0)
               {
                  if (toSkip > 0)
                  {
                     rx.RebuildBookmark(toSkip);
                  }

                  isEnough = true;
               }
            }
         }
         else
         {
            remaining = 0;
            bodySize = 0;
         }

         return isEnough;
      }

      #endregion Static Fields
   }
}
