/*
 * Base for MIDI input devices that receive raw bytes. Derived classes pass each chunk to
 * UncheckPartition, which appends it to a buffer, cuts complete messages off the front and raises
 * generatorID for each. Data that starts without a status byte is read with the status of the
 * previous message (running status), and an incomplete message stays buffered until later chunks
 * complete it. Both steps run under one lock, so chunks from different threads are parsed one at a
 * time.
 */
#region Using Directives

using System;
using System.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.RoutingEngine;
using RoutingPoint = PRIRORA.NetworkTypes.RoutingAssignerArgs.RoutingPoint;

#endregion

namespace MidiIO
{
   /// <summary>
   /// Provides base-functionality for MIDI input-devices
   /// </summary>
   public abstract class StubTable : OptionsLoader
   {
      #region Instance Variables

      /// <summary>
      /// Trace source supplied by the derived class; the parser logs warnings, errors and each
      /// decoded message to it.
      /// </summary>
      protected readonly SeverityTraceSource nameToken;

      private readonly int _id;

      /// <summary>
      /// Bytes received but not yet parsed; null when nothing is pending.
      /// </summary>
      private byte[] _currentMessage;
      /// <summary>
      /// Raw bytes of the last message parsed; its first byte is the status reused for
      /// running-status data.
      /// </summary>
      private byte[] _lastMessage;
      private readonly object _lock = new object();

      #endregion

      #region Constructors

      protected StubTable(int id, SeverityTraceSource traceSource)
      {
          _id = id;
          nameToken = traceSource;
      }

      #endregion

      #region Interface Implementations

      #region IMidiInputDevice Members
      #region generatorID

      /// <summary>
      /// Occurs when a MIDI-Message is received by this device.
      /// </summary>
      public event EventHandler<CommandToken> generatorID;

      /// <summary>
      /// Causes the "generatorID" event to occur.
      /// </summary>
      /// <param name="ev"><see cref="CommandToken"/><br></br>Responder Function</param>
      protected void SplitEditor(CommandToken ev)
      {
          EventHandler<CommandToken> er = generatorID;
          if (er != null) er(this, ev);
      }

      #endregion

      #endregion
      /// <summary>
      /// Returns the id given to the constructor.
      /// </summary>
      int MenuContextAspectToken<int>.AllocateTreeNode
      {
          get { return _id; }
      }

      string StreamSerializerAspectToken.CleanRegistry
      {
          get { return "Input"; }
      }

      RoutingPoint StreamSerializerAspectToken.LoadPartition
      {
          get { return RoutingPoint.Input; }
      }

      #endregion

      #region Methods

      #region Public Methods

      /// <summary>
      /// Invoked by a derived class whenever input data is ready for processing.
      /// </summary>
      /// <param name="data">New data that is available.  This data will be appending to any leftover bytes in the buffer.</param>
      /// <param name="count">The number of valid bytes in <paramref name="data"/>.</param>
      public void UncheckPartition(byte[] data, int count)
      {
         // Handlers of generatorID are called while this lock is held, so another call here waits
         // until they return.
         lock (_lock)
         {
            AddDataToBuffer(data, count);
            ProcessBufferedData();
         }
      }

      #endregion

      #region Private Methods

      private void AddDataToBuffer(byte[] data, int count)
      {
         // On the first chunk only count bytes are copied, so data may be longer than its valid
         // part.
         if (_currentMessage == null)
         {
            _currentMessage = new byte[count];
            Array.Copy(data, _currentMessage, count);
            return;
         }

         int oldLength = _currentMessage.Length;
         // Appends after the pending bytes: with 2 pending and count 3, the buffer grows to 5 and
         // the new bytes land at indexes 2 to 4.
         Array.Resize(ref _currentMessage, _currentMessage.Length + count);
         Array.Copy(data, 0, _currentMessage, oldLength, count);
      }

      /// <summary>
      /// Process data that's been buffered.
      /// </summary>
      private void ProcessBufferedData()
      {
         // Each pass takes one message from the front. The loop ends when the buffer is empty,
         // holds an incomplete message or holds data that cannot be parsed.
         while (true)
         {
            // An empty buffer is set to null so that AddDataToBuffer starts a fresh array next
            // time.
            if (_currentMessage == null || _currentMessage.Length == 0)
            {
               _currentMessage = null;
               return;
            }

            if (MidiMessage.IsValidStatusByte(_currentMessage[0]))
            { // Start new MIDI message
               byte len = MidiMessage.MessageLengthForCommand(_currentMessage[0]);
               // A length of 0 marks a status this parser does not handle. With no known length
               // the rest of the buffer cannot be split, so it is dropped along with the running
               // status.
               if (len == 0)
               {
                  nameToken.TraceEvent(TraceEventType.Warning, 0, "ProcessBufferedData: Read unsupported status {0} from buffer", _currentMessage[0]);
                  _lastMessage = null;
                  _currentMessage = null;
                  return;
               }
               // Not all bytes of this message have arrived; they stay buffered for the next call.
               if (_currentMessage.Length < len)
                  return;

               // These bytes are kept as running status even if building the message below fails.
               _lastMessage = new byte[len];
               Array.Copy(_currentMessage, _lastMessage, len);
               MidiMessage msg = MidiMessage.BuildFromRawBytes(_lastMessage);
               if (msg == null)
                  nameToken.TraceEvent(TraceEventType.Error, 0, "ProcessBufferedData: Invalid MIDI data in buffer");
               else
               {
                  nameToken.TraceEvent(TraceEventType.Verbose, 0, "ProcessBufferedData: Took MIDI message {0} from buffer", msg);
                  SplitEditor(new CommandToken(msg));
               }

               // With len 3, a 3-byte buffer is used up and cleared, while a 5-byte buffer keeps
               // its last 2 bytes for the next pass.
               if (_currentMessage.Length <= len)
               {
                  _currentMessage = null;
                  return;
               }
               else
               {
                  int newLength = _currentMessage.Length - len;
                  var temp = new byte[newLength];
                  Array.Copy(_currentMessage, len, temp, 0, newLength);
                  _currentMessage = temp;
               }
            }
            else
            { // Using running-status
               // Data bytes with no earlier message cannot be given a status, so the whole buffer
               // is discarded.
               if ((_lastMessage == null) || (_lastMessage.Length == 0))
               {
                  nameToken.TraceEvent(TraceEventType.Error, 0, "ProcessBufferedData: No running status, discarding data.");
                  _currentMessage = null;
                  return;
               }

               if (!MidiMessage.IsValidStatusByte(_lastMessage[0]))
               {
                  nameToken.TraceEvent(TraceEventType.Error, 0, "ProcessBufferedData: Last MIDI message has no valid status.");
                  _currentMessage = null;
                  return;
               }

               byte len = MidiMessage.MessageLengthForCommand(_lastMessage[0]);
               // Running-status data lacks the status byte, so one fewer byte is needed; with len
               // 3, 2 data bytes complete the message.
               int bytesNeeded = len - 1;
               if (_currentMessage.Length < bytesNeeded)
                  return;

               // The stored status plus the data bytes form a full message: status S with data d1
               // d2 gives S d1 d2.
               var temp = new byte[len];
               temp[0] = _lastMessage[0];
               Array.Copy(_currentMessage, 0, temp, 1, bytesNeeded);
               // The rebuilt message becomes the new running status, so the same status keeps
               // applying to further data bytes.
               _lastMessage = temp;
               var msg = MidiMessage.BuildFromRawBytes(_lastMessage);
               if (msg == null)
                  nameToken.TraceEvent(TraceEventType.Error, 0, "ProcessBufferedData: Invalid MIDI data in buffer");
               else
               {
                  nameToken.TraceEvent(TraceEventType.Verbose, 0, "ProcessBufferedData: Took {0} from buffer (using running status)", msg);
                  SplitEditor(new CommandToken(msg));
               }

               // Drops the data bytes just used; any leftover bytes are parsed on the next pass.
               if (_currentMessage.Length <= bytesNeeded)
               {
                  _currentMessage = null;
                  return;
               }
               else
               {
                  int newLength = _currentMessage.Length - bytesNeeded;
                  var temp2 = new byte[newLength];
                  Array.Copy(_currentMessage, bytesNeeded, temp2, 0, newLength);
                  _currentMessage = temp2;
               }
            }
         }
      }

      #endregion

      #endregion
   }
}
