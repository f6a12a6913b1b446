using System;
using System.Threading;
using System.Net.Sockets;
using System.Net;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
    /// <summary>
    /// This class handles connections to the device, and other
    /// communications between this application and the device
    /// </summary>
    public class XmlFileFactory
    {
        #region Private members

        private const int DspPort = 50000;
        private TcpClient client = null;
        private bool connected = false;
        private bool sendEnabled = false;
        private int expectedReplyCode;
        /// <summary>
        /// We will receive this when waiting for the response to a
        /// message sent with ExtractToolbar
        /// </summary>
        private IconFactory replyMessage;
        /// <summary>
        /// Auto-reset, so each Set releases exactly one WaitOne; a reply that arrives after the 60
        /// second wait gave up stays signalled and releases the next waiter early, which is why the
        /// reply code is rechecked there.
        /// </summary>
        private readonly EventWaitHandle replyReceived = new AutoResetEvent(false);
        private readonly Object connectionLock = new Object();
        /// <summary>
        /// Held for the whole send-and-wait, so only one request awaiting a reply is outstanding at
        /// a time; expectedReplyCode and replyMessage hold a single slot.
        /// </summary>
        private Object sendWaitLock = new Object();
        private Queue<PageProvider> txQueue = new Queue<PageProvider>();
        private readonly Object txQueueLock = new Object();
        private AutoResetEvent txSignal = new AutoResetEvent(false);
        private static PRIRORA.Severity.SeverityTraceSource connectionTrace =
            new PRIRORA.Severity.SeverityTraceSource("Connection", true);
        #endregion

        #region Public delegates and callbacks

        /// <summary>
        /// Callback for unsolicited received messages,
        /// the param is the received message
        /// </summary>
        /// <param name="rxMessage"></param>
        public delegate void SymbolQueue(IconFactory rxMessage);

        #endregion

        #region Receiver Callbacks

        /// <summary>
        /// Keyed by message code; ClearPlugin uses Dictionary.Add, so registering the same code
        /// twice throws ArgumentException.
        /// </summary>
        private readonly Dictionary<int, SymbolQueue> callbacks =
            new Dictionary<int, SymbolQueue>();

        #endregion

        #region Public interface

        /// <summary>
        /// XmlFileFactory constructor
        /// </summary>
        public XmlFileFactory()
        {
            //Start tx/rx threads
            Thread thread = new Thread(SaveDialog);
            thread.IsBackground = true;
            thread.Name = "DSP Driver Tx Thread";
            thread.Start();
            // The same helper is called again with no argument at the start of each thread body.
            Utils.CommandTableAspectToken.ExitXmlFile(thread);
            thread = new Thread(GenerateSelection);
            thread.IsBackground = true;
            thread.Name = "DSP Driver Rx Thread";
            thread.Start();
            Utils.CommandTableAspectToken.ExitXmlFile(thread);
        }

        /// <summary>
        /// register a callback to recieve unsolicited messages
        /// </summary>
        /// <param name="messageCode"></param>
        /// <param name="callback"></param>
        public void ClearPlugin(int messageCode, SymbolQueue callback)
        {
            // Not locked, while the receive thread reads this dictionary, so callbacks are best
            // registered before connecting.
            callbacks.Add(messageCode, callback);
        }

        /// <summary>
        /// Returns this host's IP address on the connection to the DSP
        /// </summary>
        /// <returns></returns>
        public string QuoteStub()
        {
            if (!connected)
            {
                return null;
            }

            try
            {
                return ((IPEndPoint)client.Client.LocalEndPoint).Address.ToString();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Attempts to open a connection to the DSP
        /// </summary>
        /// <param name="ipAddress"></param>
        public void ExtractTextFile(string ipAddress)
        {
            lock (connectionLock)
            {
                if (ipAddress == null)
                {
                    return;
                }

                IPAddress address;
                // A malformed address returns quietly, leaving the connection state and the
                // existing client untouched.
                if (!IPAddress.TryParse(ipAddress, out address))
                {
                    return;
                }

                try
                {
                    PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0,
                        "Attempting to connect to dsp engine " + address +
                        ", current connection status is " + ToggleDevice);

                    // A previous client is closed here before being replaced.
                    if (client != null)
                    {
                        connected = false;
                        client.Close();
                    }
                    client = new TcpClient();
                    client.NoDelay = true;
                    client.SendTimeout = 5000; //5 second transmission timeout
                    client.Connect(ipAddress, DspPort);
                    // Connect either succeeds or throws, so this check only covers an unconnected
                    // client that returns without an exception; the catch below handles both
                    // cases.
                    if (!client.Connected)
                    {
                        throw new Exception("Connect timed out");
                    }

                    PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "Connect to dsp engine ok");
                    // Set only after the socket is up, because both worker threads poll this flag
                    // before using the client.
                    connected = true;
                }
                catch (Exception ex)
                {
                    PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Error, 0, "Connect to dsp engine failed: " + ex);
                    connected = false;
                    // Clearing the client keeps the threads from using a half-built socket.
                    if (client != null)
                    {
                        client.Close();
                    }
                    client = null;
                }
            }
        }

        /// <summary>
        /// Closes the connection to the DSP
        /// </summary>
        public void SelectIcon()
        {
            lock (connectionLock)
            {
                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "Disconnecting from dsp engine");
                // Sending is disabled on every disconnect, so after reconnecting nothing
                // non-forced is queued until ShowDatabase is called again.
                sendEnabled = false;
                connected = false;

                // Called from both worker threads on error, so a second call finds client already
                // null and returns.
                if (client == null)
                {
                    return;
                }

                try
                {
                    client.Close();
                }
                catch (Exception)
                {
                }

                client = null;
            }
        }

        /// <summary>
        /// Allows queued messages to be sent
        /// </summary>
        public void ShowDatabase()
        {
            sendEnabled = true;
        }

        /// <summary>
        /// Returns true if there is a connection with the DSP, else false
        /// </summary>
        public bool ToggleDevice
        {
            get { return connected; }
        }

        /// <summary>
        /// Adds a new Tx message to the send queue,
        /// this method does not wait for a response
        /// </summary>
        /// <param name="txMessage"></param>
        /// <param name="force"></param>
        public void QuoteDeployment(PageProvider txMessage, bool force = false)
        {
            // The message is always either queued or released here; the caller must not release or
            // reuse it after this call.
            if (!connected)
            {
                PageProvider.FreeDevice(txMessage);
                return;
            }

            // Force lets setup traffic through before ShowDatabase opens normal sending.
            if (!sendEnabled && !force)
            {
                PageProvider.FreeDevice(txMessage);
                return;
            }

            lock (txQueueLock)
            {
                txQueue.Enqueue(txMessage);
            }

            txSignal.Set();
        }

        /// <summary>
        /// Adds a new Tx message to the send queue,
        /// Waits for the response before returning with the response
        /// </summary>
        /// <param name="txMessage"></param>
        /// <param name="force"></param>
        /// <returns></returns>
        public IconFactory ExtractToolbar(PageProvider txMessage, bool force = false)
        {
            if (!connected)
            {
                PageProvider.FreeDevice(txMessage);
                return null;
            }

            if (!sendEnabled && !force)
            {
                PageProvider.FreeDevice(txMessage);
                return null;
            }

            lock (sendWaitLock)
            {
                //Add it to the send queue
                int messageCode = txMessage.CloneMenu;
                // Set before queuing, so the receive thread already knows the code when the reply
                // arrives; a reply matching no waiter goes to the callbacks instead.
                expectedReplyCode = messageCode;
                lock (txQueueLock)
                {
                    txQueue.Enqueue(txMessage);
                }

                txSignal.Set();

                //Wait for response
                if (replyReceived.WaitOne(60000))
                {
                    // A stale reply left over from an earlier timed-out request can signal this
                    // wait, so the code is compared again here.
                    if (replyMessage.CloneMenu == messageCode)
                    {
                        // The caller owns the returned reply and must release it with
                        // IconFactory.UncheckEmulator.
                        return replyMessage;
                    }
                    else
                    {
                        connectionTrace.TraceEvent(TraceEventType.Error, 0,
                            "SendMessageWaitReply unexpected message code, expected: " + messageCode +
                            ", received: " + replyMessage.CloneMenu);
                        IconFactory.UncheckEmulator(replyMessage);
                        return null;
                    }
                }

                connectionTrace.TraceEvent(TraceEventType.Error, 0,
                    "SendMessageWaitReply timed out waiting for message code: " + messageCode);
            }

            return null;
        }

        #endregion


        /// <summary>
        /// This thread runs constantly while the app is running
        /// It is responsible for transmitting queued messages
        /// </summary>
        private void SaveDialog()
        {
            Utils.CommandTableAspectToken.ExitXmlFile();

            // One pass through this loop handles a single snapshot of the queue count; messages
            // added meanwhile are picked up on the next pass.
            while (!ProcessUtil.ApplicationIsShuttingDown)
            {
                try
                {
                    //Check whether there are messages to transmit
                    int itemCount;
                    lock (txQueueLock)
                    {
                        itemCount = txQueue.Count;
                    }

                    // An auto-reset signal set while the queue was being drained is kept, so the
                    // wait below returns straight away and the count is checked again, and no
                    // message is left stranded.
                    if (itemCount == 0)
                    {
                        //No messages to send, so block till something gets queued
                        txSignal.WaitOne();
                        continue;
                    }

                    //Transmit the queued messages
                    for (int count = 0; count < itemCount; count++)
                    {
                        PageProvider txMessage;
                        lock (txQueueLock)
                        {
                            txMessage = txQueue.Dequeue();
                        }

                        // While disconnected, queued messages are dropped, but they are still
                        // released below.
                        if (connected)
                        {
                            // SaveContext is used as the number of bytes to write from
                            // PrintWindow.
                            client.GetStream().Write(txMessage.PrintWindow, 0, txMessage.SaveContext);
                        }

                        PageProvider.FreeDevice(txMessage);
                    }
                }

                //On error, set connection state to not connected
                catch (Exception ex)
                {
                    // Only the first failure after a drop is logged and triggers a disconnect;
                    // later errors while disconnected are ignored silently.
                    if (connected)
                    {
                        connectionTrace.TraceEvent(TraceEventType.Error, 0,
                            "TransmitterThread: Unhandled exception: " + ex.Message);
                        SelectIcon();
                    }
                }
            }
        }

        /// <summary>
        /// This thread runs continuously while the app is running.
        /// It is responsible for recieving messages from the connection.
        /// </summary>
        private void GenerateSelection()
        {
            Utils.CommandTableAspectToken.ExitXmlFile();

            while (!ProcessUtil.ApplicationIsShuttingDown)
            {
                try
                {
                    if (!connected)
                    {
                        //No connection
                        Thread.Sleep(1000);
                        continue;
                    }

                    //Create received message
                    IconFactory rxMessage = IconFactory.ReplaceDeployment();
                    int pointer = 0;
                    int incBytes = 0;

                    //Read header from connection
                    while (pointer < rxMessage.ListPane)
                    {
                        incBytes = client.GetStream().Read(rxMessage.PrintWindow, pointer,
                            rxMessage.ListPane - pointer);
                        // A read returning 0 means the peer closed the stream, which the catch
                        // below turns into a disconnect.
                        if (incBytes == 0)
                        {
                            throw new IOException("Connection closed by the DSP");
                        }
                        pointer += incBytes;
                    }

                    //Sanity check
                    if (rxMessage.SaveContext > rxMessage.Exit)
                    {
                        connectionTrace.TraceEvent(TraceEventType.Error, 0,
                            "ReceiverThread: maximum message length exceeded");
                        IconFactory.UncheckEmulator(rxMessage);
                        throw new Exception();
                    }

                    //Read payload from connection
                    pointer = 0;
                    incBytes = 0;
                    while (pointer < rxMessage.SaveContext)
                    {
                        incBytes = client.GetStream().Read(rxMessage.PrintWindow,
                            rxMessage.ListPane + pointer, rxMessage.SaveContext - pointer);
                        if (incBytes == 0)
                        {
                            throw new IOException("Connection closed by the DSP");
                        }
                        pointer += incBytes;
                    }

                    //Sanity check
                    if (pointer != rxMessage.SaveContext)
                    {
                        connectionTrace.TraceEvent(TraceEventType.Error, 0,
                            "ReceiverThread: payload length does not match length in message header");
                        IconFactory.UncheckEmulator(rxMessage);
                        throw new Exception();
                    }

                    //Check whether we are waiting for a response message
                    if (rxMessage.CloneMenu == expectedReplyCode)
                    {
                        // Cleared so that a repeat of the same code goes to the callbacks rather
                        // than replacing the reply.
                        expectedReplyCode = 0;
                        // The reply is not released here; ownership passes to ExtractToolbar.
                        replyMessage = rxMessage;
                        replyReceived.Set();
                    }
                    else
                    {
                        //Check for unsolicited messages
                        if (callbacks.ContainsKey(rxMessage.CloneMenu))
                        {
                            SymbolQueue callback = callbacks[rxMessage.CloneMenu];
                            if (callback != null)
                            {
                                // Runs on the receive thread; the message is released straight
                                // after the call, so a handler must not keep it.
                                callback(rxMessage);
                            }
                        }
                        else
                        {
                            connectionTrace.TraceEvent(TraceEventType.Warning, 0,
                                "ReceiverThread unexpected message code: " + rxMessage.CloneMenu);
                        }

                        IconFactory.UncheckEmulator(rxMessage);
                    }
                }
                catch (Exception ex)
                {
                    //On error, re-set connection state to not connected
                    if (connected)
                    {
                        connectionTrace.TraceEvent(TraceEventType.Error, 0,
                            "ReceiverThread failed: " + ex.Message);
                        SelectIcon();
                    }
                }
            }
        }
    }
}
