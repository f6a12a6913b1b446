/*
 * Extension methods that run request and reply exchanges over a Connection. Each outgoing message
 * is taken from the TxMessage pool, filled, ended, sent and handed back to the pool in a finally
 * block, and received RxMessages are handed back to their pool once read. The query methods use
 * SendAndAwaitReply, which skips replies whose code differs from the request. The SendAndConfirm
 * methods read a single reply and require it to echo the request code and, where there is one, the
 * sent value. A failure gives a false result, and most methods also set an errorString built by
 * the three private formatters.
 */
namespace PRIRORA.TempestSerialProtocol
{
using System;
using System.Collections.Generic;

using PRIRORA.SerialFramework;

public static class Commands
{
   /// <summary>
   /// This is the wait for one Receive call, in seconds. The waiting helpers use three times this
   /// value, 3 s, as their overall window.
   /// </summary>
   public const int DefaultTimeoutSeconds = 1;
   public static bool GetIsTile(this Connection connection, out ushort result)
   {
      // A null reply means the send failed or no reply with this code arrived within the 3 s
      // window, and result is then 0.
      var reply = SendAndAwaitReply(connection, MessageCodes.USB_GET_IS_TILE);
      if (reply is null)
      {
         result = 0;
         return false;
      }

      try
      {
         result = reply.GetUShort();
         return true;
      }
      finally
      {
         // The reply goes back to the RxMessage pool even if GetUShort throws.
         RxMessage.Return(reply);
      }
   }

   public static bool GetTileId(this Connection connection, out int result)
   {
      var reply = SendAndAwaitReply(connection, MessageCodes.USB_GET_TILE_ID);
      if (reply is null)
      {
         result = 0;
         return false;
      }

      try
      {
         // The payload is read as a ushort and widened to int.
         result = reply.GetUShort();
         return true;
      }
      finally
      {
         RxMessage.Return(reply);
      }
   }

   public static bool GetSoftwareVersion(this Connection connection, IExtractsSoftwareVersion versionExtractor, out uint result)
   {
      var reply = SendAndAwaitReply(connection, MessageCodes.USB_GET_SOFTWARE_VERSION);
      if (reply is null)
      {
         result = 0;
         return false;
      }

      try
      {
         // The extractor decides how the payload becomes a number, for example a version string or
         // a raw uint.
         result = versionExtractor.ExtractSoftwareVersion(reply);
         return true;
      }
      finally
      {
         RxMessage.Return(reply);
      }
   }

   public static bool InitTile(this Connection connection)
   {
      var reply = SendAndAwaitReply(connection, MessageCodes.USB_INIT_TILE);
      if (reply is null)
      {
         return false;
      }

      // Only the arrival of a reply with the INIT_TILE code counts, and its payload is not read.
      RxMessage.Return(reply);
      return true;
   }

   /// <summary>
   /// Sends the address, then waits in one Receive of up to timeoutSeconds for the echo. Success
   /// needs a matching reply code and an echoed uint equal to progAddr. A matching code with a
   /// different value returns false and leaves errorString empty.
   /// </summary>
   public static bool SendAndConfirmSendBlockStartAddress(this Connection connection, uint progAddr, out string errorString, int timeoutSeconds = DefaultTimeoutSeconds)
   {
      errorString = string.Empty;
      var txMessage = TxMessage.Allocate(MessageCodes.USB_SEND_BLOCK_START_ADDR);
      try
      {
         txMessage.AddUInt(progAddr);
         txMessage.End();

         if (connection.Send(txMessage) is false)
         {
            errorString = SendFailedMessage("USB_SEND_BLOCK_START_ADDR", connection);
            return false;
         }
      }
      finally
      {
         // The tx message goes back to the pool before the wait, also on the early return after a
         // failed send.
         TxMessage.Return(txMessage);
      }

      // Only one message is read. Unlike SendAndAwaitReply, a reply with another code is not
      // skipped but reported as an acknowledge failure.
      var rxMessage = connection.Receive(timeoutSeconds);
      if (rxMessage is null)
      {
         errorString = TimedOutMessage("USB_SEND_BLOCK_START_ADDR", timeoutSeconds);
         return false;
      }

      try
      {
         if (rxMessage.Code == MessageCodes.USB_SEND_BLOCK_START_ADDR)
         {
            var replyProgAddr = rxMessage.GetUInt();
            return progAddr == replyProgAddr;
         }

         errorString = AcknowledgeFailedMessage("USB_SEND_BLOCK_START_ADDR", rxMessage);
         return false;
      }
      finally
      {
         RxMessage.Return(rxMessage);
      }
   }

   public static bool SendAndConfirmSendBlockTypeByte(this Connection connection, byte progFileType, out string errorString, int timeoutSeconds = DefaultTimeoutSeconds)
   {
      errorString = string.Empty;
      var txMessage = TxMessage.Allocate(MessageCodes.USB_SEND_BLOCK_TYPE_BYTE);
      try
      {
         txMessage.AddByte(progFileType);
         txMessage.End();

         if (!connection.Send(txMessage))
         {
            errorString = SendFailedMessage("USB_SEND_BLOCK_TYPE_BYTE", connection);
            return false;
         }
      }
      finally
      {
         TxMessage.Return(txMessage);
      }

      var rxMessage = connection.Receive(timeoutSeconds);
      if (rxMessage is null)
      {
         errorString = TimedOutMessage("USB_SEND_BLOCK_TYPE_BYTE", timeoutSeconds);
         return false;
      }

      try
      {
         if (rxMessage.Code == MessageCodes.USB_SEND_BLOCK_TYPE_BYTE)
         {
            var replyProgFileType = rxMessage.GetByte();
            return progFileType == replyProgFileType;
         }

         errorString = AcknowledgeFailedMessage("USB_SEND_BLOCK_TYPE_BYTE", rxMessage);
         return false;
      }
      finally
      {
         RxMessage.Return(rxMessage);
      }
   }

   /// <summary>
   /// Runs the same exchange with the length as a uint: a sent 4096 echoed as 4096 succeeds, and
   /// any other echoed value returns false.
   /// </summary>
   public static bool SendAndConfirmProgramFileLength(this Connection connection, uint blockLength, out string errorString, int timeoutSeconds = DefaultTimeoutSeconds)
   {
      errorString = string.Empty;
      var txMessage = TxMessage.Allocate(MessageCodes.USB_SEND_BLOCK_LENGTH);
      try
      {
         txMessage.AddUInt(blockLength);
         txMessage.End();

         if (!connection.Send(txMessage))
         {
            errorString = SendFailedMessage("USB_SEND_BLOCK_LENGTH", connection);
            return false;
         }
      }
      finally
      {
         TxMessage.Return(txMessage);
      }

      var rxMessage = connection.Receive(timeoutSeconds);
      if (rxMessage is null)
      {
         errorString = TimedOutMessage("USB_SEND_BLOCK_LENGTH", timeoutSeconds);
         return false;
      }

      try
      {
         if (rxMessage.Code == MessageCodes.USB_SEND_BLOCK_LENGTH)
         {
            var replyLength = rxMessage.GetUInt();
            return blockLength == replyLength;
         }

         errorString = AcknowledgeFailedMessage("USB_SEND_BLOCK_LENGTH", rxMessage);
         return false;
      }
      finally
      {
         RxMessage.Return(rxMessage);
      }
   }

   /// <summary>
   /// Carries no payload, and any reply with the start-download code counts as confirmation.
   /// </summary>
   public static bool SendAndConfirmStartDownloadCommand(this Connection connection, out string errorString, int timeoutSeconds = DefaultTimeoutSeconds)
   {
      errorString = string.Empty;
      var txMessage = TxMessage.Allocate(MessageCodes.USB_START_DOWNLOAD_CMD);
      try
      {
         txMessage.End();

         if (!connection.Send(txMessage))
         {
            errorString = SendFailedMessage("USB_START_DOWNLOAD_CMD", connection);
            return false;
         }
      }
      finally
      {
         TxMessage.Return(txMessage);
      }

      var rxMessage = connection.Receive(timeoutSeconds);
      if (rxMessage is null)
      {
         errorString = TimedOutMessage("USB_START_DOWNLOAD_CMD", timeoutSeconds);
         return false;
      }

      try
      {
         if (rxMessage.Code == MessageCodes.USB_START_DOWNLOAD_CMD)
         {
            return true;
         }

         errorString = AcknowledgeFailedMessage("USB_START_DOWNLOAD_CMD", rxMessage);
         return false;
      }
      finally
      {
         RxMessage.Return(rxMessage);
      }
   }

   /// <summary>
   /// Sends byteCount followed by every byte of md5Hash in order. It returns true as soon as the
   /// send succeeds, because no reply is read here.
   /// </summary>
   public static bool SendSaveDownload(this Connection connection, int byteCount, byte[] md5Hash, out string errorString)
   {
      errorString = string.Empty;
      var txMessage = TxMessage.Allocate(MessageCodes.USB_SAVE_DOWNLOAD_CMD);
      try
      {
         txMessage.AddInt(byteCount);
         foreach (var b in md5Hash)
         {
            txMessage.AddByte(b);
         }

         txMessage.End();

         if (!connection.Send(txMessage))
         {
            errorString = SendFailedMessage("USB_SAVE_DOWNLOAD_CMD", connection);
            return false;
         }
      }
      finally
      {
         TxMessage.Return(txMessage);
      }

      return true;
   }

   public static bool SendReloadFpga(this Connection connection, out string errorString)
   {
      errorString = string.Empty;
      // SendCommand returns 0 when the send succeeds, and no reply is awaited.
      if (SendCommand(connection, MessageCodes.USB_RELOAD_FPGA) == 0)
      {
         return true;
      }

      errorString = SendFailedMessage("USB_RELOAD_FPGA", connection);
      return false;
   }

   public static List<string> SendAndConfirmRawData(this Connection connection, byte[] data, int responseTimeoutSeconds = DefaultTimeoutSeconds * 3)
   {
      connection.Flush();
      var dataStrings = new List<string>();

      var txDataString = "TX: gets: " + BitConverter.ToString(data);
      dataStrings.Add(txDataString);

      var txMessage = TxMessage.AllocateRaw(data);
      try
      {
         txMessage.End();

         if (!connection.Send(txMessage))
         {
            dataStrings.Add("Unable to send txMessage.");
            return dataStrings;
         }
      }
      finally
      {
         TxMessage.Return(txMessage);
      }

      var earlier = Environment.TickCount;
      // The loop keeps reading until the whole window has passed, even after replies arrive. With
      // the default 3 s and each Receive waiting up to 1 s, a call can last close to 4 s.
      var delta = responseTimeoutSeconds * 1000;
      var now = earlier;
      do
      {
         var rxMessage = connection.Receive(1);
         if (rxMessage != null)
         {
            try
            {
               // Each message is logged as dash-separated hex bytes of its header and payload,
               // then handed back to the pool.
               dataStrings.Add($"Rx: Header [{BitConverter.ToString(rxMessage.HeaderBuffer)}], Payload [{BitConverter.ToString(rxMessage.PayloadBuffer)}]");
            }
            finally
            {
               RxMessage.Return(rxMessage);
            }
         }

         now = Environment.TickCount;
      }
      while ((now - earlier) < delta);

      return dataStrings;
   }

   /// <summary>
   /// The message carries only the code. The method returns 0 on a successful send and -1 on
   /// failure.
   /// </summary>
   private static int SendCommand(Connection connection, byte code)
   {
      var txMessage = TxMessage.Allocate(code);
      try
      {
         txMessage.End();
         return connection.Send(txMessage) ? 0 : -1;
      }
      finally
      {
         TxMessage.Return(txMessage);
      }
   }

   /// <summary>
   /// Sends code, then polls until a reply with the same code arrives or timeoutSeconds elapses,
   /// handing any other message back to the pool. A matched reply passes to the caller, who must
   /// return it to the pool.
   /// </summary>
   private static RxMessage SendAndAwaitReply(Connection connection, byte code, int timeoutSeconds = DefaultTimeoutSeconds * 3)
   {
      var ret = SendCommand(connection, code);
      if (ret != 0)
      {
         return null;
      }

      var earlier = Environment.TickCount;
      // Elapsed time is measured with Environment.TickCount. With the 3 s default, delta is 3000
      // ms, and a final Receive can add up to 1 s past that.
      var delta = timeoutSeconds * 1000;
      var now = earlier;
      do
      {
         var rxMessage = connection.Receive(DefaultTimeoutSeconds);
         if (rxMessage != null)
         {
            if (rxMessage.Code == code)
            {
               return rxMessage;
            }

            RxMessage.Return(rxMessage);
         }

         now = Environment.TickCount;
      }
      while ((now - earlier) < delta);

      return null;
   }

   private static string SendFailedMessage(string command, Connection connection)
   {
      return $"Connection failed to send {command} to [{connection.Serial}]";
   }

   private static string TimedOutMessage(string command, int timeoutSeconds)
   {
      return $"Timed-out at {timeoutSeconds}s waiting for reply to {command}";
   }

   private static string AcknowledgeFailedMessage(string command, RxMessage reply)
   {
      // For example, a USB_SEND_BLOCK_START_ADDR exchange answered with code 4 gives
      // "USB_SEND_BLOCK_START_ADDR acknowledge failed with code 4".
      return $"{command} acknowledge failed with code {reply.Code}";
   }
}
}
