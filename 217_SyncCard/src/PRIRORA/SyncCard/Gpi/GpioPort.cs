using System;
using System.Diagnostics;
using System.Collections.Generic;

using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.Severity;
using PRIRORA.SyncCardInterface;


using static PRIRORA.NetworkTypes.GpioLib.Gpio;
using System.Linq;

namespace PRIRORA.SyncCard.Gpi
{
    /// <summary>
    /// Manages GPIO aspects of the Sync Card - sending GPI output drives and receiving GPI input data
    /// </summary>
    public class GpioPort
    {
        #region Fields

        private readonly IProvidesPortComms _commsProvider;                                          // Reference to IProvidesPortComms object
        private GpioCollection _lastOuputGpiStateSent;                                               // Last requested output sent
        private GpioCollection _lastGpioStateReceived;                                            // Last received input sent

        // Translation between GPI numbering (1-12) and how they are contained within the 4
        // byte GPI output drive requests
        static readonly GpiBitLocation[] GpiToOutputDriveTranslation = {
            new GpiBitLocation { ByteNo = 2, Mask = 1 << 0},     // GPI 1
            new GpiBitLocation { ByteNo = 2, Mask = 1 << 1},     // GPI 2
            new GpiBitLocation { ByteNo = 2, Mask = 1 << 2},     // GPI 3
            new GpiBitLocation { ByteNo = 2, Mask = 1 << 3},     // GPI 4
            new GpiBitLocation { ByteNo = 2, Mask = 1 << 4},     // GPI 5
            new GpiBitLocation { ByteNo = 2, Mask = 1 << 5},     // GPI 6
            new GpiBitLocation { ByteNo = 2, Mask = 1 << 6},     // GPI 7
            new GpiBitLocation { ByteNo = 2, Mask = 1 << 7},     // GPI 8
            new GpiBitLocation { ByteNo = 1, Mask = 1 << 0},     // GPI 9
            new GpiBitLocation { ByteNo = 1, Mask = 1 << 1},     // GPI 10
            new GpiBitLocation { ByteNo = 1, Mask = 1 << 2},     // GPI 11
            new GpiBitLocation { ByteNo = 1, Mask = 1 << 3}      // GPI 12
        };
        // Translation between GPI numbering (1-12) and how they are contained within the 4
        // byte GPI input responses
        static readonly GpiBitLocation[] OutputDriveToGpiTranslation = {
            new GpiBitLocation { ByteNo = 1, Mask = 1 << 3},     // GPI 12
            new GpiBitLocation { ByteNo = 1, Mask = 1 << 2},     // GPI 11
            new GpiBitLocation { ByteNo = 1, Mask = 1 << 1},     // GPI 10
            new GpiBitLocation { ByteNo = 1, Mask = 1 << 0},     // GPI 9

            new GpiBitLocation { ByteNo = 0, Mask = 1 << 7},     // GPI 8
            new GpiBitLocation { ByteNo = 0, Mask = 1 << 6},     // GPI 7
            new GpiBitLocation { ByteNo = 0, Mask = 1 << 5},     // GPI 6
            new GpiBitLocation { ByteNo = 0, Mask = 1 << 4},     // GPI 5
            new GpiBitLocation { ByteNo = 0, Mask = 1 << 3},     // GPI 4
            new GpiBitLocation { ByteNo = 0, Mask = 1 << 2},     // GPI 3
            new GpiBitLocation { ByteNo = 0, Mask = 1 << 1},     // GPI 2
            new GpiBitLocation { ByteNo = 0, Mask = 1 << 0}      // GPI 1
        };

        /// <summary>
        /// One trace source is shared by all GpioPort instances.
        /// </summary>
        static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("SyncCard.GpioPort");
        #endregion

        #region Constructors

        /// <summary>
        /// Constructor for the GpioPort sub-object
        /// </summary>
        /// <param name="commsProvider">IProvidesPortComms object we can talk to the Sync Card through - a SyncCardDriver instance</param>
        public GpioPort(IProvidesPortComms commsProvider)
        {
            _commsProvider = commsProvider;
        }

        #endregion
        #region Methods
        /// <summary>
        /// Method to send the Output drive GPI states to the Sync Card
        /// </summary>
        /// <param name="gpiOuptutStates">Collection of GPI states to be sent to Sync Card</param>
        /// <returns>Bool indicating GPI Output states sent ok</returns>
        public bool SendGpiOutputStates(GpioCollection gpiOuptutStates)
        {
            // This is recorded before the payload is built, so a collection that fails the
            // 12-element check still shows as last sent.
            _lastOuputGpiStateSent = gpiOuptutStates;
            var returnOk = false;

            // Build payload
            byte[] payload = BuildOutputDriveBitField(gpiOuptutStates);

            // Build message
            var message = SyncCardTxMessage.Allocate(3);
            // The payload is always exactly 4 bytes. Byte 0 and byte 3 stay zero; GPIs 1-8 go in
            // byte 2 and GPIs 9-12 in byte 1.
            message.AddBuffer(payload, 0, 4);
            message.End();

            // Send it and log any errors
            if (!_commsProvider.SendMessageToHardware(message))
                TraceSource.TraceEvent(TraceEventType.Error, 0, $"SendGpiOutputStates: failed to send {message}");
            else
            {
                // Message code 3 carries the output drive request.
                TraceSource.TraceEvent(TraceEventType.Information, 0, $"SendGpiOutputStates: sent GPIO message {message}");
                returnOk = true;
            }

            // Return message to pool
            SyncCardTxMessage.Return(message);
            // The message is returned to the pool before this point on both paths. If
            // BuildOutputDriveBitField throws, nothing has been allocated yet.
            return returnOk;
        }
        #endregion


        #region Events

        /// <summary>
        /// ReceivedGpiInputData - event triggered when GPI data is received from the Sync Card
        /// </summary>
        public event EventHandler<GpiInputDataEventArgs> ReceivedGpiInputData;
        #endregion
        #region Methods

        /// <summary>
        /// Routine to process GPI input data contained within a Sync Card message and trigger the ReceivedGpiInputData event
        /// </summary>
        /// <param name="rxMessage">SyncCardRxMessage containing the 4 byte Gpi input field; set to null once returned to the pool</param>
        /// <returns>The resultant GpiCollection</returns>
        private GpioCollection ProcessGpiInputMessage(ref SyncCardRxMessage rxMessage)
        {
            // A null message is a caller error, unlike a bad-length payload, which only returns
            // null.
            if (rxMessage == null)
            {
                throw new ArgumentNullException(nameof(rxMessage));
            }
            TraceSource.TraceEvent(TraceEventType.Information, 0, $"Got GPI data {rxMessage}");

            // Check payload length
            if (rxMessage.PayloadLength != 4)
            {
                // On this early return the message is handed back to the pool, and the
                // caller's reference is set to null.
                TraceSource.TraceEvent(TraceEventType.Warning, 0, $"Received invalid length GPI input data {rxMessage}");
                SyncCardRxMessage.Return(rxMessage);
                rxMessage = null;
                return null;
            }

            // Copy payload
            byte[] payload = new byte[rxMessage.PayloadLength];
            // The payload is copied out first because the buffer belongs to the pooled message,
            // which is returned below and can then be reused.
            Array.Copy(rxMessage.PayloadBuffer, payload, rxMessage.PayloadLength);

            // Build GPI input collection
            _lastGpioStateReceived = BuildGpiInputsFromBitField(payload);

            // Inform everyone who is connected to the ReceivedGpiInputData event
            if (_lastGpioStateReceived != null)
                ReceivedGpiInputData?.Invoke(this, new GpiInputDataEventArgs() { GpiInputData = _lastGpioStateReceived });

            // Return is to the pool
            SyncCardRxMessage.Return(rxMessage);
            // Setting the caller's reference to null stops it touching a message the pool may
            // already have handed out again.
            rxMessage = null;

            return _lastGpioStateReceived;
        }

        /// <summary>
        /// This public entry point discards the collection; listeners receive it through
        /// ReceivedGpiInputData instead.
        /// </summary>
        public void ProcessGpioData(SyncCardRxMessage rxMessage)
        {
            ProcessGpiInputMessage(ref rxMessage);
        }

        /// <summary>
        /// Method to request GPI input states from the Sync Card, and find out what they are.
        /// </summary>
        /// <param name="show">Bool controlling whether we printout the GPI states to the debug console</param>
        public void RequestGpiData(bool show = false)
        {
            // Build a request:
            SyncCardTxMessage request = SyncCardTxMessage.Allocate(34);
            // Message code 34 is the GPI input request, and it carries no payload.
            request.End();

            // Print it if asked
            if (show)
                Console.WriteLine("Send request GPI {0}", request);

            // Send to hardware and await the response
            SyncCardRxMessage response = _commsProvider.SendMessageToHardwareAndAwaitResponse(request, 130);
            // The request is returned as soon as the call completes, whether or not a response
            // arrived.
            SyncCardTxMessage.Return(request);

            // A null response means no message with code 130 came back in time.
            if (response != null)
            {
                // Make sure the GPI data makes sense when returned
                GpioCollection gpiData = ProcessGpiInputMessage(ref response);

                // A null collection here means the response payload was not exactly 4 bytes.
                if (gpiData != null)
                {
                    if (show)
                        Console.WriteLine(gpiData);
                }
                else
                    TraceSource.TraceEvent(TraceEventType.Error, 0, "RequestGpiData: failed to process GPI data.");
            }
            else
            {
                // If no response arrives, no event is raised and _lastGpioStateReceived keeps its
                // old value.
                TraceSource.TraceEvent(TraceEventType.Error, 0, "RequestGpiData: failed to get GPI data.");
            }
        }

        /// <summary>
        /// Build a 4 Byte bitfield that represents the current state of the GPIO outputs 
        /// </summary>
        /// <example> 
        /// <code> outputCollection </code> represents: (0x01, 0x00, 0x01, 0xff)
        /// The output drives updated would then be: 
        /// Gpi1 = 1,
        /// Gpi2 = 0,
        /// Gpi3 = 1,
        /// Gpi4 = 1,
        /// Gpi5 = 1,
        /// Gpi6 = 1,
        /// Gpi7 = 1,
        /// Gpi8 = 1
        /// </example>
        /// <param name="outputCollection">A collection of 12 GPIO functions.</param>
        /// <returns>The 4 byte output drive bitfield</returns>
        /// <exception cref="System.ArgumentException">Passed GpioCollection should contain 12 elements.</exception>
        private static byte[] BuildOutputDriveBitField(GpioCollection outputCollection)
        {
            // Only the first 12 entries are read; any further entries are ignored.
            var nonOptionalStates = outputCollection.GpioList;
            // to check there are a minimum 12 GPI functions
            if (nonOptionalStates.Count < 12)
            {
                throw new ArgumentException("Collection does not contain enough elements", nameof(outputCollection));
            }
            // Every bit starts at zero, so only GPIs at State_High need a bit set.
            var buildCommand = new byte[] { 0x00, 0x00, 0x00, 0x00 };

            for (var i = 0; i < 12; i++)
            {
                // if on, flip corresponding bit
                if (nonOptionalStates[i].Status == State.Set)
                {
                    // Example: if GPI 1 and GPI 9 are high, the result is { 0x00, 0x01, 0x01, 0x00
                    // }.
                    buildCommand[GpiToOutputDriveTranslation[i].ByteNo] |= GpiToOutputDriveTranslation[i].Mask;
                }
                // nothing required if state is false because we start with the array set to zero: {0x00, 0x00, 0x00, 0x00,}
            }
            return buildCommand;
        }

        /// <summary>
        /// Utility routine to build a GpiCollection from an incoming 4 byte bit field
        /// </summary>
        /// <param name="gpiInputData">4 byte Gpi input field</param>
        /// <returns>The resultant GpiCollection</returns>
        private GpioCollection BuildGpiInputsFromBitField(byte[] gpiInputData)
        {
            // The caller only passes 4-byte arrays; this method does not check the length itself.
            if (gpiInputData == null)
            {
                TraceSource.TraceEvent(TraceEventType.Warning, 0, "BuildGpiInputsFromBitField: Received null GPI input data");
                return null;
            }
            // OutputDriveToGpiTranslation runs from GPI 12 down to GPI 1, so the numbers count
            // down from 12 in table order.
            int counter = OutputDriveToGpiTranslation.Length;
            var containerForGpioList = new List<PRIRORA.NetworkTypes.GpioLib.Gpio>();
            foreach (var item in OutputDriveToGpiTranslation)
            {
                // Any set bit under the mask gives Set. Example: if byte 0 is 0x01, the
                // entry for byte 0 mask 0x01 reads as high.
                var state = (gpiInputData[item.ByteNo] & item.Mask) != 0 ? State.Set : State.NotSet;
                containerForGpioList.Add(new PRIRORA.NetworkTypes.GpioLib.Gpio(counter, state));
                counter--;
            }
            return new GpioCollection(containerForGpioList);
        }

        /// <summary>
        /// Method to display last received GPI inputs to the debug console
        /// </summary>
        /// <param name="preamble">Preamble string prepended to any messages printed</param>
        public void Show(string preamble = null)
        {
            // Each line falls back to a placeholder until a send or receive has happened.
            Console.WriteLine(preamble + @"Last GPI Output states sent: " + (_lastOuputGpiStateSent?.ToString() ?? "Nothing sent"));
            Console.WriteLine(preamble + @"Last GPI Input state received: " + (_lastGpioStateReceived?.ToString() ?? "Nothing recevied"));
        }
        #endregion

        /// <summary>
        /// Simple struct to manage fields of the translation tables above
        /// </summary>
        internal struct GpiBitLocation
        {
            /// <summary>
            /// Which byte of the 4 byte array we're writing to
            /// </summary>
            public byte ByteNo { get; set; }

            /// <summary>
            /// Which bit of said byte we want to write to
            /// </summary>
            public byte Mask { get; set; }
        }
    }
}
