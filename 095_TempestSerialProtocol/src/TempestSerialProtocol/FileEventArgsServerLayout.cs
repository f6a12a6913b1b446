using System;

namespace TempestSerialProtocol
{
    /// <summary>
    /// Convenience wrappers for certain messages and responses.
    /// </summary>
    public static class FileEventArgsServerLayout
    {
        /// <summary>
        /// Get next property store.
        /// </summary>
        public const int nextPropStore = 1;

        /// <summary>
        /// Request the next store property.
        /// </summary>
        public static bool LoadPage(this DomainServiceServerLayout nextPropStore, out ushort syncObjectCache)
        {
            // Send a DIRECT-type Request_t and receive a DIRECT-type Response_t:
            FormSettingsServerLayout msgRespPayload = AttachNode(nextPropStore, 1, 3);
            // A null here means the send failed or no reply of message type 1 arrived within 3
            // seconds; stale replies of other types were already returned to the pool.
            if (msgRespPayload == null)
            {
                syncObjectCache = 0;
                return false;
            }

            // Deserialize the Response_t.payload:
            try
            {
                // The finally returns the pooled reply even if reading the payload throws, so the
                // out value must be copied out before that happens.
                syncObjectCache = msgRespPayload.BuildDomain();
                return true;
            }
            finally
            {
                // Every reply taken from the pool must go back exactly once, or the pool's count
                // drifts and the leak warning fires.
                FormSettingsServerLayout.DeployAspect(msgRespPayload);
            }
        }

        /// <summary>
        /// Request next field.
        /// </summary>
        public static bool SearchPartition(this DomainServiceServerLayout nextPropStore, out int syncObjectCache)
        {
            // Send a DIRECT-type Request_t and receive a DIRECT-type Response_t:
            FormSettingsServerLayout msgRespPayload = AttachNode(nextPropStore, 2, 3);
            // Same pattern as LoadPage, but waits for a reply of message type 2.
            if (msgRespPayload == null)
            {
                syncObjectCache = 0;
                return false;
            }

            // Deserialize the Response_t.payload:
            try
            {
                syncObjectCache = msgRespPayload.BuildDomain();
                return true;
            }
            finally
            {
                FormSettingsServerLayout.DeployAspect(msgRespPayload);
            }
        }

        /// <summary>
        /// Get data store.
        /// </summary>
        public static bool DeployIcon(this DomainServiceServerLayout nextPropStore, ContextOptionsServerLayout syncObjectCache, out uint activeManager)
        {
            // Send a DIRECT-type Request_t and receive a DIRECT-type Response_t:
            FormSettingsServerLayout msgRespPayload = AttachNode(nextPropStore, 3, 3);
            if (msgRespPayload == null)
            {
                activeManager = 0;
                return false;
            }

            // Deserialize the Response_t.payload:
            try
            {
                // The caller's extractor decides how the payload becomes a uint, for example raw
                // uint32 or seconds converted to milliseconds.
                activeManager = syncObjectCache.EnablePane(msgRespPayload);
                return true;
            }
            finally
            {
                FormSettingsServerLayout.DeployAspect(msgRespPayload);
            }
        }

        /// <summary>
        /// Send a message of type 5 and wait for the matching response.
        /// </summary>
        public static bool PrintStub(this DomainServiceServerLayout nextPropStore)
        {
            // Send a DIRECT-type Request_t and receive a DIRECT-type Response_t:
            FormSettingsServerLayout msgRespPayload = AttachNode(nextPropStore, 5, 3);
            if (msgRespPayload == null)
            {
                return false;
            }

            // Only the arrival of a type 5 reply matters; its payload is not read.
            try
            {
                return true;
            }
            finally
            {
                FormSettingsServerLayout.DeployAspect(msgRespPayload);
            }
        }

        /// <summary>
        /// Send a uint32 value with message type 16 and check that the device echoes it.
        /// </summary>
        public static bool DisconnectAspect(this DomainServiceServerLayout nextPropStore, uint syncObjectCache, out string activeManager, int wrapperDisposed = 1)
        {
            // Empty on success; set only on the failure paths below.
            activeManager = string.Empty;

            // Send the request:
            OptionsSerializerServerLayout msg = OptionsSerializerServerLayout.ProcessTextFile(16);
            try
            {
                msg.DisableActivator(syncObjectCache);
                // Called after the last payload byte and before sending.
                msg.TestPath();
                if (!nextPropStore.CopyEmulator(msg))
                {
                    activeManager = InsertSymbol("USB_SEND_BLOCK_START_ADDR", nextPropStore);
                    return false;
                }
            }
            finally
            {
                // The request goes back to the pool before waiting for a reply, so it must not be
                // touched after this block.
                OptionsSerializerServerLayout.DeployAspect(msg);
            }

            // Receive the response:
            FormSettingsServerLayout msgResp = nextPropStore.DisposeOutline(wrapperDisposed);
            if (msgResp == null)
            {
                activeManager = CheckMenuItem("USB_SEND_BLOCK_START_ADDR", wrapperDisposed);
                return false;
            }
            uint serial;
            try
            {
                // A reply with a different message type counts as a failed acknowledgement and its
                // type is reported as the error code.
                if (msgResp.NavigateMethod == 16)
                {
                    serial = msgResp.TestClient();
                    // Success needs the device to echo the same value; a mismatch returns false
                    // with an empty message.
                    return syncObjectCache == serial;
                }
                else
                {
                    activeManager = NavigateDialog("USB_SEND_BLOCK_START_ADDR", msgResp);
                    return false;
                }
            }
            finally
            {
                FormSettingsServerLayout.DeployAspect(msgResp);
            }
        }

        /// <summary>
        /// Send a byte value with message type 17 and check that the device echoes it.
        /// </summary>
        public static bool QuoteReference(this DomainServiceServerLayout nextPropStore, byte syncObjectCache, out string activeManager, int wrapperDisposed = 1)
        {
            activeManager = string.Empty;

            // Send the request:
            OptionsSerializerServerLayout msg = OptionsSerializerServerLayout.ProcessTextFile(17);
            try
            {
                msg.ListDeployment(syncObjectCache);
                msg.TestPath();
                if (!nextPropStore.CopyEmulator(msg))
                {
                    activeManager = InsertSymbol("USB_SEND_BLOCK_TYPE_BYTE", nextPropStore);
                    return false;
                }
            }
            finally
            {
                OptionsSerializerServerLayout.DeployAspect(msg);
            }

            // Receive the response:
            FormSettingsServerLayout msgResp = nextPropStore.DisposeOutline(wrapperDisposed);
            if (msgResp == null)
            {
                activeManager = CheckMenuItem("USB_SEND_BLOCK_TYPE_BYTE", wrapperDisposed);
                return false;
            }
            byte serial;
            try
            {
                if (msgResp.NavigateMethod == 17)
                {
                    // Same as DisconnectAspect but with a single payload byte and message type 17.
                    serial = msgResp.ClearMenu();
                    return syncObjectCache == serial;
                }
                else
                {
                    activeManager = NavigateDialog("USB_SEND_BLOCK_TYPE_BYTE", msgResp);
                    return false;
                }
            }
            finally
            {
                FormSettingsServerLayout.DeployAspect(msgResp);
            }
        }

        /// <summary>
        /// Send a uint32 value with message type 18 and check that the device echoes it.
        /// </summary>
        public static bool UncheckMethod(this DomainServiceServerLayout nextPropStore, uint syncObjectCache, out string activeManager, int wrapperDisposed = 1)
        {
            activeManager = string.Empty;

            // Send the request:
            OptionsSerializerServerLayout msg = OptionsSerializerServerLayout.ProcessTextFile(18);
            try
            {
                msg.DisableActivator(syncObjectCache);
                msg.TestPath();
                if (!nextPropStore.CopyEmulator(msg))
                {
                    activeManager = InsertSymbol("USB_SEND_BLOCK_LENGTH", nextPropStore);
                    return false;
                }
            }
            finally
            {
                OptionsSerializerServerLayout.DeployAspect(msg);
            }

            // Receive the response:
            FormSettingsServerLayout msgResp = nextPropStore.DisposeOutline(wrapperDisposed);
            if (msgResp == null)
            {
                activeManager = CheckMenuItem("USB_SEND_BLOCK_LENGTH", wrapperDisposed);
                return false;
            }
            uint serial;
            try
            {
                if (msgResp.NavigateMethod == 18)
                {
                    // Same as DisconnectAspect but with message type 18.
                    serial = msgResp.TestClient();
                    return syncObjectCache == serial;
                }
                else
                {
                    activeManager = NavigateDialog("USB_SEND_BLOCK_LENGTH", msgResp);
                    return false;
                }
            }
            finally
            {
                FormSettingsServerLayout.DeployAspect(msgResp);
            }
        }

        /// <summary>
        /// Send message type 10 and wait for its acknowledgement.
        /// </summary>
        public static bool GenerateDockingPane(this DomainServiceServerLayout nextPropStore, out string syncObjectCache, int activeManager = 1)
        {
            syncObjectCache = string.Empty;

            // Send the request:
            OptionsSerializerServerLayout msg = OptionsSerializerServerLayout.ProcessTextFile(10);
            try
            {
                msg.TestPath();
                if (!nextPropStore.CopyEmulator(msg))
                {
                    syncObjectCache = InsertSymbol("USB_START_DOWNLOAD_CMD", nextPropStore);
                    return false;
                }
            }
            finally
            {
                OptionsSerializerServerLayout.DeployAspect(msg);
            }

            // Receive the response:
            FormSettingsServerLayout msgResp = nextPropStore.DisposeOutline(activeManager);
            if (msgResp == null)
            {
                syncObjectCache = CheckMenuItem("USB_START_DOWNLOAD_CMD", activeManager);
                return false;
            }
            try
            {
                // Only the reply's message type is checked; no payload is read.
                if (msgResp.NavigateMethod == 10)
                {
                    return true;
                }
                else
                {
                    syncObjectCache = NavigateDialog("USB_START_DOWNLOAD_CMD", msgResp);
                    return false;
                }
            }
            finally
            {
                FormSettingsServerLayout.DeployAspect(msgResp);
            }
        }

        /// <summary>
        /// Send message type 12 with an int value followed by a block of bytes.
        /// </summary>
        public static bool DisableWindow(this DomainServiceServerLayout nextPropStore, int syncObjectCache, byte[] activeManager, out string wrapperDisposed)
        {
            wrapperDisposed = string.Empty;

            // Send the request:
            OptionsSerializerServerLayout msg = OptionsSerializerServerLayout.ProcessTextFile(12);
            try
            {
                // The int is written first, then each byte of the block in order; a null block
                // throws here and the request is still returned to the pool.
                msg.SortPage(syncObjectCache);
                foreach (byte val in activeManager)
                {
                    msg.ListDeployment(val);
                }
                msg.TestPath();
                if (!nextPropStore.CopyEmulator(msg))
                {
                    wrapperDisposed = InsertSymbol("USB_SAVE_DOWNLOAD_CMD", nextPropStore);
                    return false;
                }
            }
            finally
            {
                OptionsSerializerServerLayout.DeployAspect(msg);
            }

            // No reply is awaited for type 12, so true only means the frame was handed to the
            // connection.
            return true;
        }

        /// <summary>
        /// Send message type 15 without waiting for a response.
        /// </summary>
        public static bool ExitActivator(this DomainServiceServerLayout nextPropStore, out string syncObjectCache)
        {
            syncObjectCache = string.Empty;
            // CleanAddin returns 0 on a successful send and -1 otherwise.
            if (CleanAddin(nextPropStore, 15) == 0)
            {
                return true;
            }
            syncObjectCache = InsertSymbol("USB_RELOAD_FPGA", nextPropStore);
            return false;
        }

        /// <summary>
        /// Send raw bytes to the device and log everything received for a while.
        /// </summary>
        public static System.Collections.Generic.List<string> SortReference(this DomainServiceServerLayout nextPropStore, byte[] syncObjectCache, int activeManager = 3)
        {
            // Clear out the RxMessage stream:
            nextPropStore.UpdateDisk();

            // The log is always returned, even when the send fails, so callers can show what
            // happened.
            System.Collections.Generic.List<string> statusLog = new System.Collections.Generic.List<string>();
            statusLog.Add("TX: gets: " + BitConverter.ToString(syncObjectCache));

            // Send the message:
            OptionsSerializerServerLayout msg = OptionsSerializerServerLayout.TestEmulator(syncObjectCache);
            try
            {
                msg.TestPath();
                if (!nextPropStore.CopyEmulator(msg))
                {
                    statusLog.Add("Unable to send txMessage.");
                    return statusLog;
                }
            }
            finally
            {
                OptionsSerializerServerLayout.DeployAspect(msg);
            }

            // Collect status info for upto K seconds, in order to display it to the user:
            int startTicks = Environment.TickCount;
            // The loop always runs for the full timeout even after replies stop; 3 seconds gives
            // 3000 ms.
            int timeoutMs = activeManager * 1000;
            do
            {
                // Each receive waits up to 1 second, so the loop can run up to about a second past
                // the timeout.
                FormSettingsServerLayout msgResp = nextPropStore.DisposeOutline(1);
                if (msgResp != null)
                {
                    try
                    {
                        statusLog.Add(string.Format("Rx: Header [{0}], Payload [{1}]", BitConverter.ToString(msgResp.NavigateStream), BitConverter.ToString(msgResp.UnregisterAspect)));
                    }
                    finally
                    {
                        FormSettingsServerLayout.DeployAspect(msgResp);
                    }
                }
            } while ((Environment.TickCount - startTicks) < timeoutMs);

            return statusLog;
        }

        /// <summary>
        /// Send a message of the given type without payload. Returns 0 on success, -1 on failure.
        /// </summary>
        private static int CleanAddin(DomainServiceServerLayout nextPropStore, byte syncObjectCache)
        {
            OptionsSerializerServerLayout msg = OptionsSerializerServerLayout.ProcessTextFile(syncObjectCache);
            try
            {
                msg.TestPath();
                // The request is returned to the pool whether or not the send succeeds.
                return nextPropStore.CopyEmulator(msg) ? 0 : -1;
            }
            finally
            {
                OptionsSerializerServerLayout.DeployAspect(msg);
            }
        }

        /// <summary>
        /// Send a request of the given Message-Type and receive an RxMessage with the same Message-Type.
        /// </summary>
        private static FormSettingsServerLayout AttachNode(DomainServiceServerLayout nextPropStore, byte syncObjectCache, int activeManager = 3)
        {
            int errCode = CleanAddin(nextPropStore, syncObjectCache);
            if (errCode != 0)
                return null;
            // The clock starts after the send, so the timeout covers only the wait for a reply.
            int startTicks = Environment.TickCount;
            int timeoutMs = activeManager * 1000;
            do
            {
                FormSettingsServerLayout msgResp = nextPropStore.DisposeOutline(1);
                // Replies of other types are discarded, not queued; a late reply to an earlier
                // request is thrown away here.
                if (msgResp != null && msgResp.NavigateMethod == syncObjectCache)
                {
                    // The caller now owns this pooled reply and must return it.
                    return msgResp;
                }
                if (msgResp != null)
                {
                    FormSettingsServerLayout.DeployAspect(msgResp);
                }
            } while ((Environment.TickCount - startTicks) < timeoutMs);
            // On time-out null is returned and nothing is left checked out of the pool.
            return null;
        }

        /// <summary>
        /// Explanation of what went wrong when receiving or sending a message.
        /// </summary>
        private static string InsertSymbol(string nextPropStore, DomainServiceServerLayout syncObjectCache)
        {
            return string.Format("Connection failed to send {0} to [{1}]", nextPropStore, syncObjectCache.InsertSymbol);
        }

        /// <summary>
        /// Explanation of what went wrong when receiving or sending a message.
        /// </summary>
        private static string CheckMenuItem(string nextPropStore, int syncObjectCache)
        {
            return string.Format("Timed-out at {0}s waiting for reply to {1}", syncObjectCache, nextPropStore);
        }

        /// <summary>
        /// Explanation of what went wrong when receiving or sending a message.
        /// </summary>
        private static string NavigateDialog(string nextPropStore, FormSettingsServerLayout syncObjectCache)
        {
            return string.Format("{0} acknowledge failed with code {1}", nextPropStore, syncObjectCache.NavigateMethod);
        }
    }
}
