#region Using Directives

using PRIRORA.SerialFramework;
using PRIRORA.Severity;
using PRIRORA.ValdaRio;
using PRIRORA.SyncCard;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

#endregion

namespace SyncCard
{
  internal sealed class ActivityStackEditorSerializer : PriroraConnection
  {
    #region Constructors

    public ActivityStackEditorSerializer(PriroraDeviceCommunication deviceCommunication)
        : base(deviceCommunication)
    {
        receiverThread = new Thread(ReceiverThreadMain) { IsBackground = true, Name = "Sync Card Rx Thread" };
        ThreadManager.Add(receiverThread);
    }

    #endregion

    #region Delegates

    public delegate void QueueSiteEditorSerializer(SyncCardRxMessage rxMessage);

    #endregion

    #region Private Methods

    /// <summary>
    /// Wraps 255 back to 0, so positions always stay inside the 256-byte ring.
    /// </summary>
    private static void Increment(ref uint position, uint size)
    {
      ++position;
      position %= size;
    }

    /// <summary>
    /// Decrementing 0 wraps the uint to 4294967295, and taking that modulo 256 gives 255. This
    /// works only because BufferSize divides 2^32, so BufferSize must stay a power of two.
    /// </summary>
    private static void Decrement(ref uint position, uint size)
    {
      --position;
      position %= size;
    }

    /// <summary>
    /// Example: position 250 plus count 10 is 260, which modulo 256 gives 4.
    /// </summary>
    private static void Advance(ref uint position, uint count, uint size)
    {
      position += count;
      position %= size;
    }

    /// <summary>
    /// Sends a message and checks whether the reply reports success.
    /// </summary>
    /// <param name="txMessage">The transmit message.</param>
    /// <returns>
    /// Whether a reply came back whose first payload byte is zero.
    /// </returns>
    public bool FindDeployment(SyncCardTxMessage txMessage)
    {
        // The reply's first payload byte is compared with zero. A null reply gives a null
        // comparison, so the method returns false.
        var successCode = 0;

        return RebuildEditor(txMessage, 0xFF)?.PayloadBuffer[0] == successCode;
    }

    /// <summary>
    /// Reads exactly count bytes from the port and appends them at writePosition, wrapping at the
    /// end of the ring. A failed read closes the connection and returns false, and the receive loop
    /// then stops.
    /// </summary>
    private bool ReadBytesAndWriteToCircularBuffer(byte[] circularBuffer, ref uint writePosition, uint count)
    {
      var readBuffer = new byte[BufferSize];
      if (!ReadWhenReady(readBuffer, count, 0))
      {
        traceSource.TraceEvent(TraceEventType.Error, 0, "ReadBytesAndWriteToCircularBuffer: Failed to read bytes. Closing connection.");
        Close();
        return false;
      }

      // Set by ReplacePath. It makes the next successful read act as a failed one so the close
      // path can be tested. The flag clears itself, so the failure happens once.
      if (doCctalkTestCloseError)
      {
        traceSource.TraceEvent(TraceEventType.Error, 0, "ReadBytesAndWriteToCircularBuffer: This is a simulated TestClose error.");
        doCctalkTestCloseError = false;
        Close();
        return false;
      }

      // The caller must keep count plus the unread bytes within BufferSize, or new bytes overwrite
      // bytes not yet parsed.
      for (uint index = 0; index < count; ++index)
      {
        circularBuffer[writePosition] = readBuffer[index];
        Increment(ref writePosition, BufferSize);
      }
      
      return true;
    }

    /// <summary>
    /// Copies without consuming. readPosition is a local copy, so the caller's position does not
    /// move.
    /// </summary>
    private void CopyFromCircularBuffer(byte[] circularBuffer, uint readPosition, byte[] destination, uint count)
    {
      for (var index = 0;  index < count;  ++index)
      {
        destination[index] = circularBuffer[readPosition];
        Increment(ref readPosition, BufferSize);
      }
    }

    /// <summary>
    /// A header is three bytes: start code 0x02, message type and payload length. Any failure
    /// leaves payloadLength at 0, except a bad length, which is still reported in payloadLength.
    /// The quiet flag suppresses tracing on the first attempt so that only second-chance failures
    /// are logged.
    /// </summary>
    private bool ValidHeaderInCircularBuffer(byte[] circularBuffer, uint readPosition, out uint payloadLength, bool quiet = false)
    {
      payloadLength = 0;

      if (circularBuffer[readPosition] != 0x02)
      {
        if (!quiet)
        {
            traceSource.TraceEvent(TraceEventType.Error, 0, "ValidHeaderInCircularBuffer: Invalid start code ({0:x2}).", circularBuffer[readPosition]);
        }
        return false;
      }
      
      Increment(ref readPosition, BufferSize);
      byte dataType = circularBuffer[readPosition];
      if (!SyncCardMessageCodes.ValidRxMessageType(dataType))
      {
        if (!quiet)
        {
            traceSource.TraceEvent(TraceEventType.Error, 0, "ValidHeaderInCircularBuffer: Invalid data type {0:x2}", dataType);
        }
        return false;
      }

      Increment(ref readPosition, BufferSize);
      // The raw length byte is stored before it is validated, so the error trace can show the
      // rejected value.
      payloadLength = circularBuffer[readPosition];
      if (!SyncCardMessageCodes.ValidRxMessageDataCount(dataType, circularBuffer[readPosition]))
      {
        if (!quiet)
        {
            traceSource.TraceEvent(TraceEventType.Error, 0, "ValidHeaderInCircularBuffer: Invalid length {0} for data type {1:x2}", payloadLength, dataType);
        }
        return false;
      }
      
      return true;
    }

    /// <summary>
    /// Expects the full frame (header, payload and one checksum byte) to be in the ring already. On
    /// a checksum failure the message goes back to the pool and rxMessage is null.
    /// </summary>
    private bool CreateMessageFromCircularBuffer(byte[] circularBuffer, uint readPosition, out SyncCardRxMessage rxMessage, bool quiet = false)
    {
      rxMessage = SyncCardRxMessage.Allocate();

      // Get the header
      CopyFromCircularBuffer(circularBuffer, readPosition, rxMessage.HeaderBuffer, 3);
      // The payload copy below uses rxMessage.PayloadLength, which is taken from the header just
      // copied, so the header must be copied first.
      Advance(ref readPosition, 3, BufferSize);

      // Get the payload and CRC
      CopyFromCircularBuffer(circularBuffer, readPosition, rxMessage.PayloadBuffer, rxMessage.PayloadLength + 1u);

      // Verify CRC
      if (!rxMessage.CheckCrc(out var crc, out var receivedCrc))
      {
        if (!quiet)
        {
            traceSource.TraceEvent(TraceEventType.Error, 0, "CreateMessageFromCircularBuffer: Message failed CRC (calculated {0:x2}, got {1:x2}). Message type {2:x2} length {3:x2}", crc, receivedCrc, rxMessage.Code, rxMessage.PayloadLength);
        }
        SyncCardRxMessage.Return(rxMessage);
        rxMessage = null;
        return false;
      }

      return true;
    }

    /// <summary>
    /// Finds handlers that want the message.
    /// </summary>
    /// <param name="rxMessage">The message to handle</param>
    private void HandleRxMessage(SyncCardRxMessage rxMessage)
    {
      try
      {
        // dispatchGate is an auto-reset event that starts signalled, so it works as a mutex. It
        // keeps the reply-matching state consistent with RebuildEditor, which sets waitReplyCode
        // while holding the same gate.
        dispatchGate.WaitOne();

        // See if this is the expected return.
        // If it is then put it in the return message and return
        if (waitReplyCode != null && rxMessage.Code == waitReplyCode)
        {
          // The wait code is cleared before the signal, so a second message with the same code
          // goes to the handlers and does not overwrite replyMessage.
          waitReplyCode = null;
          replyMessage = rxMessage;
          replyReceived.Set();
        }

        // Else see if there is a handler for this message and invoke it with the message
        else
        {
          if (!firmwareUpdateMode)
          {
            // Code 0x90 is left out of the verbose trace, but it is still dispatched normally.
            if (rxMessage.Code != 0x90)
            {
              traceSource.TraceEvent(TraceEventType.Verbose, 0, "HandleRxMessage: Handle message {0}", rxMessage);
            }

            if (rxMessageHandlers.ContainsKey(rxMessage.Code))
            {
              // The handler now owns the message and is responsible for returning it to the pool.
              var handler = rxMessageHandlers[rxMessage.Code];
              if (handler != null)
              {
                try
                {
                  handler.Invoke(rxMessage);
                }
                catch (Exception ex)
                {
                  traceSource.TraceEvent(TraceEventType.Error, 0, "HandleRxMessage: Handler failed with {0}", ex);
                  // The handler exception is rethrown only when the process is set to terminate on
                  // unhandled exceptions. Otherwise it is logged, and the receive loop keeps
                  // running.
                  if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                  {
                    throw;
                  }
                }
              }
            }
            else
            {
              if (WarnOnUnhandledMessage)
              {
                traceSource.TraceEvent(TraceEventType.Warning, 0, "HandleRxMessage: Unexpected message code: 0x{0:x2}", rxMessage.Code);
              }
              // Return the message to the heap
              SyncCardRxMessage.Return(rxMessage);
            }
          }
          else
          {
            // While firmware update mode is on, any message that is not the awaited reply is
            // dropped, even one that has a handler.
            traceSource.TraceEvent(TraceEventType.Error, 0, "HandleRxMessage: Unexpected message code: 0x{0:x2} during firmware update", rxMessage.Code);
            SyncCardRxMessage.Return(rxMessage);
          }
        }
      }
      finally
      {
        dispatchGate.Set();
      }
    }

    /// <summary>
    /// Runs on the receiver thread until shutdown or a failed read. bytesInBuffer counts the bytes
    /// between readPosition and writePosition that have not been consumed. Each good frame consumes
    /// payloadLength + 4 bytes.
    /// </summary>
    private void ReceiveLoop()
    {
      byte[] circularBuffer = new byte[BufferSize];
      uint bytesInBuffer = 0;
      uint writePosition = 0;
      uint readPosition = 0;
      while (!LifetimeManagement.ApplicationHasBegunShuttingDown)
      {
        // Read in three bytes
        if (bytesInBuffer < 3)
        {
          // Reads only as many bytes as are needed to make up a three-byte header. Bytes left over
          // from a one-byte slip are reused, not read again.
          uint bytesToRead = 3 - bytesInBuffer;
          if (!ReadBytesAndWriteToCircularBuffer(circularBuffer, ref writePosition, bytesToRead))
          {
            break;
          }

          bytesInBuffer += bytesToRead;
        }

        if (!ValidHeaderInCircularBuffer(circularBuffer, readPosition, out uint payloadLength, true))
        {
          cctalkInvalidHeaderErrCnt++;
          // Recovery may insert a missing start or length byte into the ring. In that case it
          // raises bytesInBuffer and writePosition, and returns the repaired payload length.
          if (!TryErrorRecovery(circularBuffer, readPosition, out payloadLength, ref bytesInBuffer, ref writePosition))
          {
            // Falling behind; lose and continue.
            Increment(ref readPosition, BufferSize);
            --bytesInBuffer;
            continue;
          }

          // After a repair the header is checked again, this time with logging, because the
          // repaired frame must still pass the normal rules.
          if (!ValidHeaderInCircularBuffer(circularBuffer, readPosition, out payloadLength))
          {
            cctalkInvalidHeaderSecondChanceErrCnt++;
            Increment(ref readPosition, BufferSize);
            --bytesInBuffer;
            continue;
          }
        }

        // Load the payload and the CRC
        var bytesToProcess = payloadLength + 4 > bytesInBuffer ? payloadLength + 4 - bytesInBuffer : 0u;
        // Reads the payload plus the checksum byte. After a recovery some of these bytes may
        // already be in the ring, so only the bytes still missing from the frame are requested.
        if (bytesToProcess > 0 && !ReadBytesAndWriteToCircularBuffer(circularBuffer, ref writePosition, bytesToProcess))
        {
          break;
        }

        bytesInBuffer += bytesToProcess;

        if (!CreateMessageFromCircularBuffer(circularBuffer, readPosition, out var rxMessage, true))
        {
          cctalkCreateMessageErrCnt++;
          // Recovery is attempted again here because a header can look valid when the length byte
          // was lost. In that case the checksum fails and the length needs to be rebuilt.
          if (!TryErrorRecovery(circularBuffer, readPosition, out payloadLength, ref bytesInBuffer, ref writePosition))
          {
            // Falling behind; lose and continue.
            Increment(ref readPosition, BufferSize);
            --bytesInBuffer;
            continue;
          }

          if (!CreateMessageFromCircularBuffer(circularBuffer, readPosition, out rxMessage))
          {
            cctalkCreateMessageSecondChanceErrCnt++;
            // Falling behind; lose and continue.
            Increment(ref readPosition, BufferSize);
            --bytesInBuffer;
            continue;
          }
        }

        HandleRxMessage(rxMessage);

        // Three header bytes plus one checksum byte. Example: a payload of 5 consumes 9 bytes.
        var totalBytes = payloadLength + 3 + 1;
        Advance(ref readPosition, totalBytes, BufferSize);
        bytesInBuffer -= totalBytes;
      }
    }

    /// <summary>
    /// Prints the bytes from start up to but not including end. It is used only for
    /// Information-level diagnostics of the recovery steps.
    /// </summary>
    private void DumpCircularBuffer(string label, byte[] circularBuffer, uint start, uint end)
    {
      if (start == end)
      {
        Console.WriteLine("<Empty>");
      }

      Console.Write("{0} |", label);
      while (start != end)
      {
        Console.Write("{0:x2}|", circularBuffer[start]);
        Increment(ref start, BufferSize);
      }
      Console.WriteLine();
    }
    
    /// <summary>
    /// Chooses a repair from the first three bytes. If the bytes are STX followed by a valid type,
    /// the length byte is assumed lost. If the first byte is a valid type, the STX is assumed lost.
    /// Any other pattern fails, and the caller then skips one byte.
    /// </summary>
    private bool TryErrorRecovery(byte[] circularBuffer, uint readPosition, out uint payloadLength, ref uint bytesInBuffer, ref uint writePosition)
    {
      traceSource.TraceEvent(TraceEventType.Information, 0, "TryErrorRecovery called...");

      payloadLength = 0;

      try
      {
        // Get three bytes
        var header = new byte[3];

        CopyFromCircularBuffer(circularBuffer, readPosition, header, 3);
        if (header[0] == 0x02 && SyncCardMessageCodes.ValidRxMessageType(header[1]))
        {
          if (SyncCardMessageCodes.FixedLengthMessage(header[1]))
          {
            // Fixed-length types have a known payload size, so the missing length can be inserted
            // directly once the checksum confirms it.
            return TryRecoverFromMissingFixedLength(header[1], circularBuffer, readPosition, out payloadLength, ref bytesInBuffer, ref writePosition);
          }
          return TryRecoverFromMissingVariableLength(header[1], circularBuffer, readPosition, out payloadLength, ref bytesInBuffer, ref writePosition);
        }
        if (SyncCardMessageCodes.ValidRxMessageType(header[0]))
        {
          // Missing STX for this message
          return TryRecoverFromMissingStx(circularBuffer, readPosition, out payloadLength, ref bytesInBuffer, ref writePosition);
        }
      }
      catch (Exception ex)
      {
        traceSource.TraceEvent(TraceEventType.Error, 0, "TryErrorRecovery: Encountered exception: {0}", ex);
        if (ProcessUtil.UnhandledExceptionsTerminateProcess)
        {
          throw;
        }
      }
      return false;
    }

    /// <summary>
    /// Assumes we are missing an STX. 
    /// </summary>
    private bool TryRecoverFromMissingStx(byte[] circularBuffer, uint readPosition, out uint payloadLength, ref uint bytesInBuffer, ref uint writePosition)
    {
      cctalkMissingStxRecoveryCnt++;
      traceSource.TraceEvent(TraceEventType.Information, 0, "TryRecoverFromMissingStx called....");
      payloadLength = 0;

      if (traceSource.Switch.ShouldTrace(TraceEventType.Information))
      {
        DumpCircularBuffer("    Before: ", circularBuffer, readPosition, writePosition);
      }

      // Get length
      var header = new byte[2];
      CopyFromCircularBuffer(circularBuffer, readPosition, header, 2);

      // A length above 0xFC is refused. Example: a length byte of 0xFC gives messageLength 0xFF,
      // which is the 252-byte payload plus type, length and checksum. The refusal keeps the frame
      // within the buffer.
      if (header[1] > 0xFC)
      {
        traceSource.TraceEvent(TraceEventType.Information, 0, string.Format("TryRecoverFromMissingStx: Invalid length {0:x2}", (uint)header[1]));
        cctalkMissingStxRecoveryFails++;
        return false;
      }
      // This is the received frame without its STX: type, length, payload and checksum. Example:
      // length 4 gives 7 bytes.
      uint messageLength = ((uint) header[1]) + 3;

      // Read more into the buffer if needed
      if (bytesInBuffer < messageLength)
      {
        uint additionalBytesToRead = messageLength - bytesInBuffer;
        if (!ReadBytesAndWriteToCircularBuffer(circularBuffer, ref writePosition, additionalBytesToRead))
        {
          cctalkMissingStxRecoveryFails++;
          return false;
        }

        bytesInBuffer += additionalBytesToRead;
      }

      if (traceSource.Switch.ShouldTrace(TraceEventType.Information))
      {
        DumpCircularBuffer("    Message loaded: ", circularBuffer, readPosition, writePosition);
      }

      // Compute CRC - STX - Header
      uint currentPosition = readPosition;
      byte crc = 0;
      // Sums every byte except the last one, which leaves currentPosition on the checksum byte.
      for (int index = 0; index < (messageLength - 1); ++index)
      {
        crc += circularBuffer[currentPosition];
        Increment(ref currentPosition, BufferSize);
      }

      // Byte arithmetic wraps modulo 256, which matches the card's 8-bit checksum.
      crc += 2; // STX
      if (crc == circularBuffer[currentPosition])
      {
        traceSource.TraceEvent(TraceEventType.Information, 0, string.Format("TryRecoverFromMissingStx: Checksum matches with added STX ({0:x2})", crc));

        // Move it
        InsertIntoCircularBuffer(circularBuffer, readPosition, 2, writePosition);
        Increment(ref writePosition, BufferSize);

        bytesInBuffer += 1;
        payloadLength = header[1];

        if (traceSource.Switch.ShouldTrace(TraceEventType.Information))
        {
          DumpCircularBuffer("    After: ", circularBuffer, readPosition, writePosition);
        }

        // Yay
        return true;
      }

      traceSource.TraceEvent(TraceEventType.Error, 0, "TryRecoverFromMissingStx: Checksum mismatch: " +
                        string.Format("calculated {0:x2} got {1:x2}", crc, circularBuffer[currentPosition]));
      
      cctalkMissingStxRecoveryFails++;
      return false;
    }

    /// <summary>
    /// Handles a fixed-length message whose length byte was lost. The received bytes are STX, type,
    /// a payload of the fixed size and the checksum.
    /// </summary>
    private bool TryRecoverFromMissingFixedLength(byte messageType, byte[] circularBuffer, uint readPosition, out uint payloadLength, ref uint bytesInBuffer, ref uint writePosition)
    {
      cctalkMissingFixedLengthRecoveryCnt++;
      traceSource.TraceEvent(TraceEventType.Information, 0, "TryRecoverFromMissingFixedLength called...");
      payloadLength = 0;

      if (traceSource.Switch.ShouldTrace(TraceEventType.Information))
      {
        DumpCircularBuffer("    Before: ", circularBuffer, readPosition, writePosition);
      }

      // Example: a fixed payload of 4 gives 2 + 4 + 1 = 7 received bytes.
      uint numBytesInFixedLengthmessage = 2u + SyncCardMessageCodes.MaxBytesInMessage(messageType) + 1u;
      if (bytesInBuffer < numBytesInFixedLengthmessage)
      {
        // Need to read some more in.
        uint additionalBytesToRead = numBytesInFixedLengthmessage - bytesInBuffer;
        if (!ReadBytesAndWriteToCircularBuffer(circularBuffer, ref writePosition, additionalBytesToRead))
        {
          cctalkMissingFixedLengthRecoveryFails++;
          return false;
        } 

        bytesInBuffer += additionalBytesToRead;
      }

      if (traceSource.Switch.ShouldTrace(TraceEventType.Information))
      {
        DumpCircularBuffer("    Message loaded: ", circularBuffer, readPosition, writePosition);
      }

      uint currentPosition = readPosition;
      byte crc = 0;
      // The card's checksum includes the lost length byte, so the expected length is added to
      // the sum of the received bytes.
      for (int index = 0; index < (numBytesInFixedLengthmessage - 1); ++index)
      {
          crc += circularBuffer[currentPosition];
          Increment(ref currentPosition, BufferSize);
      }
      crc += SyncCardMessageCodes.MaxBytesInMessage(messageType);

      if (crc == circularBuffer[currentPosition])
      {
        if (traceSource.Switch.ShouldTrace(TraceEventType.Information))
        {
          DumpCircularBuffer(string.Format("    Checksum matches({0:x2}): ", crc), circularBuffer, readPosition, writePosition);
        }

        // Insert the missing length byte; the checksum moves one place later
        uint currentPosition1 = readPosition;
        Advance(ref currentPosition1, 2, BufferSize);
        InsertIntoCircularBuffer(circularBuffer, currentPosition1, SyncCardMessageCodes.MaxBytesInMessage(messageType), writePosition);
        Increment(ref currentPosition, BufferSize);
        Increment(ref writePosition, BufferSize);
        bytesInBuffer += 1;

        payloadLength = SyncCardMessageCodes.MaxBytesInMessage(messageType);

        if (traceSource.Switch.ShouldTrace(TraceEventType.Information))
        {
          DumpCircularBuffer("    After: ", circularBuffer, readPosition, writePosition);
        }

        return true;
      }

      traceSource.TraceEvent(TraceEventType.Error, 0, "TryRecoverFromMissingFixedLength: Checksum mismatch: " +
                        string.Format("calculated {0:x2} got {1:x2}", crc, circularBuffer[currentPosition]));
      
      cctalkMissingFixedLengthRecoveryFails++;
      return false;
    }
    
    /// <summary>
    /// Finds a variable-length message whose length byte was lost. The frame is grown one byte at a
    /// time from the minimum payload until the running sum plus the payload count so far (the lost
    /// length byte) equals the next byte, and the byte after that looks like the start of a frame.
    /// </summary>
    private bool TryRecoverFromMissingVariableLength(byte messageType, byte[] circularBuffer, uint readPosition, out uint payloadLength, ref uint bytesInBuffer, ref uint writePosition)
    {
      cctalkMissingVariableLengthRecoveryCnt++;
      traceSource.TraceEvent(TraceEventType.Information, 0, "TryRecoverFromMissingVariableLength called.");
      payloadLength = 0;

      if (traceSource.Switch.ShouldTrace(TraceEventType.Information))
      {
        DumpCircularBuffer("    Before: ", circularBuffer, readPosition, writePosition);
      }

      // Start at the minimum variable length message length
      uint numBytesInVariableLengthmessage = 2u + SyncCardMessageCodes.MinBytesInMessage(messageType) + 1u + 1u;

      // Need to read in at least the minimum length
      if (bytesInBuffer < numBytesInVariableLengthmessage)
      {
        // Need to read some more in.
        uint additionalBytesToRead = numBytesInVariableLengthmessage - bytesInBuffer;
        if (!ReadBytesAndWriteToCircularBuffer(circularBuffer, ref writePosition, additionalBytesToRead))
        {
          cctalkMissingVariableLengthRecoveryFails++;
          return false;
        }
        
        bytesInBuffer += additionalBytesToRead;
      }

      if (traceSource.Switch.ShouldTrace(TraceEventType.Information))
      {
        DumpCircularBuffer("    Min. message in buffer.", circularBuffer, readPosition, writePosition);
      }
      
      // Compute CRC from start to minimum length message
      int numberOfLoops = 0;
      uint currentPosition = readPosition;
      byte crc = 0;
      // Sums STX, type and the minimum payload, leaving currentPosition on the candidate checksum
      // byte.
      for (int index = 0; index < (SyncCardMessageCodes.MinBytesInMessage(messageType) + 2); ++index)
      {
          crc += circularBuffer[currentPosition];
          Increment(ref currentPosition, BufferSize);
          ++numberOfLoops;
      }

      // The byte after the CRC should start the next message
      uint currentPositionHoldForByteAfterCrc = currentPosition;
      // The byte after the candidate checksum should start the next frame, either with 0x02 or
      // with a valid type when the next frame has lost its STX.
      Increment(ref currentPositionHoldForByteAfterCrc, BufferSize);

      // Keep going until we hit something we think is possibly an STX
        while (((byte)(crc + numberOfLoops - 2) != circularBuffer[currentPosition] || (circularBuffer[currentPositionHoldForByteAfterCrc] != 0x2 && !SyncCardMessageCodes.ValidRxMessageType(circularBuffer[currentPositionHoldForByteAfterCrc]))) && 
               numBytesInVariableLengthmessage < (SyncCardMessageCodes.MaxBytesInMessage(messageType) + 4))
        {
            ++numBytesInVariableLengthmessage;
            if (bytesInBuffer < numBytesInVariableLengthmessage)
            {
                // Need to read some more in.
                uint additionalBytesToRead = numBytesInVariableLengthmessage - bytesInBuffer;
                if (!ReadBytesAndWriteToCircularBuffer(circularBuffer, ref writePosition, additionalBytesToRead))
                {
                    cctalkMissingVariableLengthRecoveryFails++;
                    return false;
                }

                bytesInBuffer += additionalBytesToRead;
            }

            // The candidate checksum byte becomes part of the payload, and both positions move one
            // place forward.
            crc += circularBuffer[currentPosition];
            Increment(ref currentPosition, BufferSize);
            Increment(ref currentPositionHoldForByteAfterCrc, BufferSize);
            ++numberOfLoops;
        }
        traceSource.TraceEvent(TraceEventType.Information, 0, string.Format("TryRecoverFromMissingLength: Completed {0} moves...", numberOfLoops));
        if (traceSource.Switch.ShouldTrace(TraceEventType.Information))
        {
            DumpCircularBuffer("    After looking for CRC: ", circularBuffer, readPosition, writePosition);
        }

        // if crc found then calculate a length that is between min and max
        if ((byte)(crc + numberOfLoops - 2) == circularBuffer[currentPosition])
        {
            // numberOfLoops counts every byte summed, STX and type included. Example: 2 + 6 summed
            // bytes gives a payload length of 6.
            var length = (int)(numberOfLoops - 2);
            traceSource.TraceEvent(TraceEventType.Information, 0, string.Format("TryRecoverFromMissingLength: Checksum matches! ({0:x2}) New length is {1:x2}", crc, length));

            // Validate we can see what should be a start (or at least not a length) after the crc;
            // the search above has already read that byte.
            if (bytesInBuffer < numBytesInVariableLengthmessage)
            {
                // Need to read some more in.
                uint additionalBytesToRead = numBytesInVariableLengthmessage - bytesInBuffer;
                if (!ReadBytesAndWriteToCircularBuffer(circularBuffer, ref writePosition, additionalBytesToRead))
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "TryRecoverFromMissingVariableLength: Failed to read in bytes.");
                    cctalkMissingVariableLengthRecoveryFails++;
                    return false;
                }

                bytesInBuffer += additionalBytesToRead;
            }

            // Yay!
            if (traceSource.Switch.ShouldTrace(TraceEventType.Information))
            {
                DumpCircularBuffer("    Checksum matches: ", circularBuffer, readPosition, writePosition);
            }

            // Insertion happens only when the following byte looks like the start of a frame. A
            // checksum match with anything else after it is treated as chance.
            if (circularBuffer[currentPositionHoldForByteAfterCrc] == 2 || SyncCardMessageCodes.ValidRxMessageType(circularBuffer[currentPositionHoldForByteAfterCrc]))
            {
              // fix it
              uint currentPosition1 = readPosition;
              Advance(ref currentPosition1, 2, BufferSize);
              InsertIntoCircularBuffer(circularBuffer, currentPosition1, (byte)length, writePosition);
              // The inserted byte moves the checksum one place later.
              Increment(ref currentPosition, BufferSize);
              Increment(ref writePosition, BufferSize);
              bytesInBuffer += 1;

              payloadLength = (byte)length;

              if (traceSource.Switch.ShouldTrace(TraceEventType.Information))
              {
                  DumpCircularBuffer("    After: ", circularBuffer, readPosition, writePosition);
              }
              return true;
            }
            traceSource.TraceEvent(TraceEventType.Error, 0, "TryRecoverFromMissingLength: Variable length: Snoop failed for " +
                              string.Format("Message type {0:x2}. Byte after CRC was {1:x2}", messageType, circularBuffer[currentPositionHoldForByteAfterCrc]));
        }
        else
        {
            traceSource.TraceEvent(TraceEventType.Error, 0, "TryRecoverFromMissingLength: Variable length: Failed to find valid CRC. " +
                              string.Format("Message type {0:x2}.", messageType));

        }

        cctalkMissingVariableLengthRecoveryFails++;
        return false;
    }

    /// <summary>
    /// Inserts a byte into the circular buffer, shifting the bytes up to the end position by one.
    /// </summary>
    private void InsertIntoCircularBuffer(byte[] circularBuffer, uint insertPosition, byte value, uint endPosition)
    {
      uint currentPosition1 = endPosition;
      Decrement(ref currentPosition1, BufferSize);
      while (currentPosition1 != insertPosition)
      {
        circularBuffer[endPosition] = circularBuffer[currentPosition1];
        Decrement(ref endPosition, BufferSize);
        Decrement(ref currentPosition1, BufferSize);
      }

      circularBuffer[endPosition] = circularBuffer[currentPosition1];
      circularBuffer[insertPosition] = value;
    }

    /// <summary>
    /// Receiver thread that collects bytes from the serial port.
    /// </summary>
    private void ReceiverThreadMain()
    {
        // Registers the current thread with ThreadManager. The constructor registered the Thread
        // object itself before the thread started.
        ThreadManager.Add((string)null);

        try
        {
          ReceiveLoop();
        }
        catch (Exception ex)
        {
          traceSource.TraceEvent(TraceEventType.Error, 0, "ReceiverThread: Failed because: {0}", ex);
          try
          {
            // The read failure may already have closed the connection. This check avoids closing
            // it a second time.
            if (ConnectionOpen)
            {
              Close();
            }
          }
          catch (Exception x)
          {
            traceSource.TraceEvent(TraceEventType.Error, 0, "ReceiverThread: Trying to close after error failed because: {0}", x);
            if (ProcessUtil.UnhandledExceptionsTerminateProcess)
            {
              throw;
            }
          }

          if (ProcessUtil.UnhandledExceptionsTerminateProcess)
          {
            throw;
          }
        }
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets or sets a value indicating whether or not to warn when a message without a handler has been received.
    /// </summary>
    /// <value>
    ///   <c>true</c> if warn on unhandled message; otherwise, <c>false</c>.
    /// </value>
    public bool WarnOnUnhandledMessage
    {
      get
      {
        return warnOnUnhandledMessage;
      }
      set
      {
        warnOnUnhandledMessage = value;
      }
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Writes the connection state to the console.
    /// </summary>
    /// <param name="preamble">The preamble.</param>
    public override void Show(string preamble)
    {
      base.Show(preamble);

      Console.WriteLine("{0}Firmware update mode: {1}", preamble, firmwareUpdateMode);
      Console.WriteLine("{0}Wait reply message code: {1}", preamble, waitReplyCode != null ? $"{waitReplyCode:X2}" : "No reply is being waited for");
      Console.WriteLine("{0}Missing STX recovery attempts: {1}", preamble, cctalkMissingStxRecoveryCnt);
      Console.WriteLine("{0}Missing STX recovery failures: {1}", preamble, cctalkMissingStxRecoveryFails);
      Console.WriteLine("{0}Missing fixed length recovery attempts: {1}", preamble, cctalkMissingFixedLengthRecoveryCnt);
      Console.WriteLine("{0}Missing fixed length recovery failures: {1}", preamble, cctalkMissingFixedLengthRecoveryFails);
      Console.WriteLine("{0}Missing variable length recovery attempts: {1}", preamble, cctalkMissingVariableLengthRecoveryCnt);
      Console.WriteLine("{0}Missing variable length recovery failures: {1}", preamble, cctalkMissingVariableLengthRecoveryFails);
      Console.WriteLine("{0}Valid header first chance errors: {1}", preamble, cctalkInvalidHeaderErrCnt);
      Console.WriteLine("{0}Valid header second chance errors: {1}", preamble, cctalkInvalidHeaderSecondChanceErrCnt);
      Console.WriteLine("{0}Create message first chance errors: {1}", preamble, cctalkCreateMessageErrCnt);
      Console.WriteLine("{0}create message second chance errors: {1}", preamble, cctalkCreateMessageSecondChanceErrCnt);
      Console.WriteLine("{0}Message handlers:", preamble);
      foreach (var kvp in rxMessageHandlers)
      {
        // kvp.Value is dereferenced here, so a null handler registered through OpenActivity makes
        // this line throw.
        Console.WriteLine("{0}  Message Code: {1:X} Handler: {2}", preamble, kvp.Key, kvp.Value.Method);
      }
    }

    /// <summary>
    /// Register message handlers.
    /// </summary>
    /// <param name="code">The code.</param>
    /// <param name="handler">The handler.</param>
    public void OpenActivity(byte code, QueueSiteEditorSerializer handler)
    {
      traceSource.TraceEvent(TraceEventType.Verbose, 0, "AddRxMessageHandler: Adding handler {0} for code 0x{1:x2}", handler.Method, code);

      // Dictionary.Add throws ArgumentException when a code already has a handler. Each code has
      // at most one handler.
      rxMessageHandlers.Add(code, handler);
    }

    /// <summary>
    /// Opens the connection and starts reading
    /// </summary>
    /// <returns>Whether or not the connection opened.</returns>
    public override bool Open()
    {
      if (!base.Open())
      {
        traceSource.TraceEvent(TraceEventType.Error, 0, "Open: Open failed.");
        return false;
      }

      try
      {
        // A Thread can be started only once. After the receive loop ends, reopening starts a new
        // receiver thread. It only logs the warning when the thread is still alive.
        if (receiverThread.IsAlive)
        {
          traceSource.TraceEvent(TraceEventType.Warning, 0, "Open: Receiver thread is already alive.");
        }
        else
        {
          traceSource.TraceEvent(TraceEventType.Information, 0, "Open: Starting receiver thread.");
          if ((receiverThread.ThreadState & System.Threading.ThreadState.Unstarted) == 0)
          {
            receiverThread = new Thread(ReceiverThreadMain) { IsBackground = true, Name = "Sync Card Rx Thread" };
            ThreadManager.Add(receiverThread);
          }
          receiverThread.Start();
        }
      }
      catch (Exception x)
      {
        traceSource.TraceEvent(TraceEventType.Error, 0, "Open: Exception: " + x.Message);
        if (ProcessUtil.UnhandledExceptionsTerminateProcess)
        {
          throw;
        }
        Close();
        return false;
      }

      return true;
    }

    /// <summary>
    /// Sends the message.
    /// </summary>
    /// <param name="txMessage">The transmit message.</param>
    /// <returns>
    /// Whether or not the send succeeded.
    /// </returns>
    public override bool Send(TxMessage txMessage)
    {
      // A message longer than the per-interval budget could never fit in one interval, so it is
      // rejected rather than throttled.
      if (txMessage.Length > MaxBytesPerSendInterval)
      {
        traceSource.TraceEvent(TraceEventType.Error, 0, string.Format("Send: Message too large for buffer: {0}", txMessage));
        return false;
      }

      // Sleep if we are over the rate
      long now = Stopwatch.GetTimestamp();
      // A new 10 ms window starts once the previous one has fully passed.
      if (now >= lastSendIntervalStart + sendIntervalTicks)
      {
        lastSendIntervalStart = now;
        bytesSentInInterval = 0;
      }

      // Example: 60 bytes already sent plus a 10-byte message exceeds 64. The sender then sleeps
      // 10 ms, and the message opens a new window with 10 bytes counted.
      if (bytesSentInInterval + txMessage.Length > MaxBytesPerSendInterval)
      {
        Thread.Sleep(SendThrottleSleepMs);
        lastSendIntervalStart = Stopwatch.GetTimestamp();
        bytesSentInInterval = txMessage.Length;
      }
      else
      {
        bytesSentInInterval += txMessage.Length;
      }

      bool sendSucceeded = base.Send(txMessage);
      if (!sendSucceeded)
      {
        traceSource.TraceEvent(TraceEventType.Error, 0, "Send: Send failed so closing connection.");
        // A failed write closes the connection, so every later RebuildEditor call returns null at
        // once.
        Close();
      }

      return sendSucceeded;
    }

    /// <summary>
    /// Sets a bit that turns the serial connection from being able to receive.
    /// </summary>
    public void ReplacePath()
    {
      doCctalkTestCloseError = true;
    }


    /// <summary>
    /// Turns firmware update mode on.
    /// </summary>
    public void InsertFunction()
    {
      firmwareUpdateMode = true;
    }

    /// <summary>
    /// Turns firmware update mode off.
    /// </summary>
    public void FormatMenu()
    {
      firmwareUpdateMode = false;
    }

    /// <summary>
    /// Gets a <code>bool</code> indicating whether the firmware is being updated.
    /// </summary>
    public bool BuildConfig
    {
      get
      {
        return firmwareUpdateMode;
      }
    }
    
    
    /// <summary>
    /// Sends a message and waits for reply message
    /// </summary>
    /// <param name="txMessage">The transmit message.</param>
    /// <param name="replyCode">Wait for a return message with this code.</param>
    /// <returns>
    /// The reply message or <code>null</code> if something goes wrong.
    /// </returns>
    public SyncCardRxMessage RebuildEditor(SyncCardTxMessage txMessage, byte replyCode)
    {
      if (!ConnectionOpen)
      {
        return null;
      }

      try
      {
        lock (sendLock)
        {
          var gateHeld = false;
          try
          {
            // The wait code is set and replyReceived is reset while holding the gate, so the
            // receiver cannot match a reply against half-set state.
            dispatchGate.WaitOne();
            gateHeld = true;

            waitReplyCode = replyCode;
            traceSource.TraceEvent(TraceEventType.Verbose, 0, "SendMessageWaitReply: Sending message {0}", txMessage);
            replyReceived.Reset();
            if (!Send(txMessage))
            {
              traceSource.TraceEvent(TraceEventType.Error, 0, "SendMessageWaitReply: Unable to send message");
              return null;
            }

            traceSource.TraceEvent(TraceEventType.Verbose, 0, "SendMessageWaitReply: Waiting for return message code 0x{0:x2}", replyCode);
            // SignalAndWait releases the gate and begins waiting in one step. The receiver can
            // then dispatch the reply, and a reply that arrives before the wait starts is not
            // lost.
            gateHeld = false;
            if (WaitHandle.SignalAndWait(dispatchGate, replyReceived, ReplyTimeoutMs, false))
            {
              // Got something - make sure it is what we want
              if (replyMessage.Code == replyCode)
              {
                traceSource.TraceEvent(TraceEventType.Verbose, 0, "SendMessageWaitReply: Got return message {0}", replyMessage);
                return replyMessage;
              }

              traceSource.TraceEvent(TraceEventType.Error, 0, "SendMessageWaitReply: Got unexpected message {0} expected code 0x{1:x2}, got 0x{2:x2}", replyMessage, replyCode, replyMessage.Code);
              Console.WriteLine("{0}", Environment.StackTrace);
              SyncCardRxMessage.Return(replyMessage);
              return null;
            }

            traceSource.TraceEvent(TraceEventType.Error, 0, "SendMessageWaitReply: Timed out waiting for message code: 0x{0:x2}", replyCode);
            dispatchGate.WaitOne();
            gateHeld = true;
            if (replyMessage != null)
            {
              SyncCardRxMessage.Return(replyMessage);
            }
          }
          finally
          {
            if (!gateHeld)
            {
              dispatchGate.WaitOne();
            }
            // Returning null so no need to return the message here.
            replyMessage = null;
            waitReplyCode = null;
            dispatchGate.Set();
          }

          return null;
        }
      }
      catch (Exception ex)
      {
        // The exception is logged and the connection closed only if it is still open. Otherwise
        // null is returned without any trace.
        if (ConnectionOpen)
        {
          traceSource.TraceEvent(TraceEventType.Error, 0, "SendMessageWaitReply: Send to Sync Card failed: " + ex.Message);
          Close();
          if (ProcessUtil.UnhandledExceptionsTerminateProcess)
          {
            throw;
          }
        }
      }

      return null;
    }

    public void ListProcess(PriroraDeviceCommunication deviceCommunication)
    {
      // A failure to set flow control or baud rate is only logged, and the connection carries on
      // with the port's current settings.
      if (!deviceCommunication.SetFlowControl(flowControl))
      {
        traceSource.TraceEvent(TraceEventType.Warning, 0, "Sync Card unable to set flow control settings.");
      }

      if (!deviceCommunication.SetBaudRate(115200))
      {
        traceSource.TraceEvent(TraceEventType.Warning, 0, "Sync Card unable to set baud rate.");
      }
    }
    #endregion

    #region Fields

    private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("SyncCardConnection", SourceLevels.Warning);

    private readonly object sendLock = new object();

    //the message code to look for
    private uint? waitReplyCode;

    //the rx message
    private SyncCardRxMessage replyMessage;

    //signals when the awaited reply comes in
    private readonly EventWaitHandle replyReceived = new AutoResetEvent(false);

    //guards the reply state and the dispatch of received messages
    private readonly EventWaitHandle dispatchGate = new AutoResetEvent(true);

    //thread that takes data off the wire
    private Thread receiverThread;

    //Whether firmware update mode is on.
    //While it is on, received messages are not passed to handlers.
    private bool firmwareUpdateMode;

    //the message handlers
    private readonly Dictionary<byte, QueueSiteEditorSerializer> rxMessageHandlers = new Dictionary<byte, QueueSiteEditorSerializer>();

    // Be whiney about messages with no handler?
    private bool warnOnUnhandledMessage;

    // Flow control options
    private readonly PriroraDeviceCommunication.FlowControl flowControl = new PriroraDeviceCommunication.FlowControl(PriroraDeviceCommunication.FlowControlType.RtsThenXonXoff, 17, 19);

    // Length of the interval in which the number of sent bytes is limited
    // in order to not overrun the receiver.
    private static readonly long sendIntervalTicks = StopwatchHelperFunctions.MillisecondsToTimestampTicks(10);

    #endregion

    #region Test Help
    private bool doCctalkTestCloseError;
    private int cctalkMissingStxRecoveryCnt;
    private int cctalkMissingStxRecoveryFails;
    private int cctalkMissingFixedLengthRecoveryCnt;
    private int cctalkMissingFixedLengthRecoveryFails;
    private int cctalkMissingVariableLengthRecoveryCnt;
    private int cctalkMissingVariableLengthRecoveryFails;
    private int cctalkInvalidHeaderErrCnt;
    private int cctalkInvalidHeaderSecondChanceErrCnt;
    private int cctalkCreateMessageErrCnt;
    private int cctalkCreateMessageSecondChanceErrCnt;
    private long lastSendIntervalStart;
    private int bytesSentInInterval;
    /// <summary>
    /// The time RebuildEditor waits for a reply before giving up.
    /// </summary>
    private const int ReplyTimeoutMs = 1000;
    private const int SendThrottleSleepMs = 10;
    #endregion

    /// <summary>
    /// Maximum number of bytes sent per send interval.
    /// </summary>
    private const int MaxBytesPerSendInterval = 64; 

    /// <summary>
    /// Size of the circular buffer to hold the incoming serial data.
    /// </summary>
    private const uint BufferSize = 256;
  }
}
