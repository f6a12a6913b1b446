/*
 * Extension methods on ToolbarScopeStubLoader that run the request/reply exchanges of the serial
 * protocol. Query methods go through RequestReply. It sends a header-only command and polls for
 * the first reply that carries the same command byte, after which the caller reads the value and
 * returns the reply. Download-step methods build their own request, send it and wait for a single
 * reply with CloseNetwork. They then compare its command byte and echoed value and report failures
 * as text through error. Each request and reply taken from a pool is handed back with SplitStub,
 * and any new method must keep that pairing.
 */
using System;
using System.Collections.Generic;

namespace TempestSerialProtocol
{
	public static class ComponentEditorStubLoader
	{
        /// <summary>
        /// Value 1 passed as the timeout of CloseNetwork when polling, and the default timeout of
        /// the download-step methods. It is separate from the command code
        /// OptionsFactoryStubLoader.urlList, which has the same name and value.
        /// </summary>
        public const int urlList = 1;
        /// <summary>
        /// Sends command urlList and takes SelectAction from the matching reply. Returns false with
        /// deviceIdent 0 when the send fails or no matching reply arrives within RequestReply's 3
        /// seconds.
        /// </summary>
        public static bool TestStream(this ToolbarScopeStubLoader connection, out ushort deviceIdent)
        {
            ToolbarTreeStubLoader req = RequestReply(connection, OptionsFactoryStubLoader.urlList);
            if (req == null)
            {
                deviceIdent = 0;
                return false;
            }
            try
            {
                deviceIdent = req.SelectAction();
                return true;
            }
            finally
            {
                // Once RequestReply returns the reply this method owns it, so it goes back to the
                // pool even if SelectAction throws.
                ToolbarTreeStubLoader.SplitStub(req);
            }
        }
		/// <summary>
		/// Same steps as TestStream with command cancelInitialized; SelectAction's value lands in
		/// the int tileType, which is 0 on failure.
		/// </summary>
		public static bool DetachBookmark(this ToolbarScopeStubLoader connection, out int tileType)
        {
            ToolbarTreeStubLoader req = RequestReply(connection, OptionsFactoryStubLoader.cancelInitialized);
            if (req == null)
            {
                tileType = 0;
                return false;
            }
            try
            {
                tileType = req.SelectAction();
                return true;
            }
            finally
            {
                ToolbarTreeStubLoader.SplitStub(req);
            }
        }
		/// <summary>
		/// Reply decoding is left to versionReader, so the same parentVersion exchange yields a raw
		/// number or a parsed value depending on the reader passed in.
		/// </summary>
		public static bool JoinAspect(this ToolbarScopeStubLoader connection, ResourceStreamStubLoader versionReader, out uint version)
        {
            ToolbarTreeStubLoader req = RequestReply(connection, OptionsFactoryStubLoader.parentVersion);
            if (req == null)
            {
                version = 0;
                return false;
            }
            try
            {
                version = versionReader.ConnectWindow(req);
                return true;
            }
            finally
            {
                ToolbarTreeStubLoader.SplitStub(req);
            }
        }
		/// <summary>
		/// Succeeds when a reply with command byte userDataID comes back; its contents are not
		/// read.
		/// </summary>
		public static bool UnregisterEditor(this ToolbarScopeStubLoader connection)
        {
            ToolbarTreeStubLoader req = RequestReply(connection, OptionsFactoryStubLoader.userDataID);
            if (req == null)
            {
                return false;
            }
            ToolbarTreeStubLoader.SplitStub(req);
            return true;
        }
		/// <summary>
		/// Sends the start address as a uint after the header and waits for one reply. Returns true
		/// only when the reply carries userDataInitialized and echoes the same address. A matching
		/// command with a different echoed value returns false and leaves error empty.
		/// </summary>
		public static bool InsertPane(this ToolbarScopeStubLoader connection, uint address, out string error, int timeout = (int)urlList)
        {
            error = string.Empty;
            PluginTokenStubLoader req = PluginTokenStubLoader.ListMemory(OptionsFactoryStubLoader.userDataInitialized);
            try
            {
                req.DisconnectSymbol(address);
                // Every request built in this file calls SearchComponent after its last payload
                // byte and before DisposeDirectory sends it.
                req.SearchComponent();

                if (!connection.DisposeDirectory(req))
                {
                    error = SendFailed("USB_SEND_BLOCK_START_ADDR", connection);
                    return false;
                }
            }
            finally
            {
                // The request is returned whether or not it was sent, before the wait, so no
                // pooled request is held while waiting.
                PluginTokenStubLoader.SplitStub(req);
            }

            // Unlike RequestReply, this takes the first reply received and does not skip other
            // command bytes; a different byte is reported through AckFailed.
            ToolbarTreeStubLoader rsp = connection.CloseNetwork(timeout);
            if (rsp == null)
            {
                // TimedOut prints the timeout followed by s; with the default of 1 the text reads
                // "Timed-out at 1s".
                error = TimedOut("USB_SEND_BLOCK_START_ADDR", timeout);
                return false;
            }
            try
            {
                if (rsp.OpenActivator == OptionsFactoryStubLoader.userDataInitialized)
                {
                    uint actResult = rsp.TestMethod();
                    return (address == actResult);
                }
                error = AckFailed("USB_SEND_BLOCK_START_ADDR", rsp);
                return false;
            }
            finally
            {
                ToolbarTreeStubLoader.SplitStub(rsp);
            }
        }
		/// <summary>
		/// Same steps as InsertPane, but the payload is a single byte with command
		/// variableCollection, and DetachBuilder must echo that byte.
		/// </summary>
		public static bool LoadControl(this ToolbarScopeStubLoader connection, byte blockType, out string error, int timeout = (int)urlList)
        {
            error = string.Empty;
            PluginTokenStubLoader req = PluginTokenStubLoader.ListMemory(OptionsFactoryStubLoader.variableCollection);
            try
            {
                req.OrderLine((byte)blockType);
                req.SearchComponent();

                if (!connection.DisposeDirectory(req))
                {
                    error = SendFailed("USB_SEND_BLOCK_TYPE_BYTE", connection);
                    return false;
                }
            }
            finally
            {
                PluginTokenStubLoader.SplitStub(req);
            }

            ToolbarTreeStubLoader rsp = connection.CloseNetwork(timeout);
            if (rsp == null)
            {
                error = TimedOut("USB_SEND_BLOCK_TYPE_BYTE", timeout);
                return false;
            }
            try
            {
                if (rsp.OpenActivator == OptionsFactoryStubLoader.variableCollection)
                {
                    byte actResult = rsp.DetachBuilder();
                    return (blockType == actResult);
                }
                error = AckFailed("USB_SEND_BLOCK_TYPE_BYTE", rsp);
                return false;
            }
            finally
            {
                ToolbarTreeStubLoader.SplitStub(rsp);
            }
        }
		/// <summary>
		/// Same steps as InsertPane with command userDataCollection; the reply must echo the same
		/// length.
		/// </summary>
		public static bool QuoteOptions(this ToolbarScopeStubLoader connection, uint length, out string error, int timeout = (int)urlList)
        {
            error = string.Empty;
            PluginTokenStubLoader req = PluginTokenStubLoader.ListMemory(OptionsFactoryStubLoader.userDataCollection);
            try
            {
                req.DisconnectSymbol(length);
                req.SearchComponent();

                if (!connection.DisposeDirectory(req))
				{
                    error = SendFailed("USB_SEND_BLOCK_LENGTH", connection);
                    return false;
                }
            }
            finally
            {
                PluginTokenStubLoader.SplitStub(req);
            }

            ToolbarTreeStubLoader rsp = connection.CloseNetwork(timeout);
            if (rsp == null)
            {
                error = TimedOut("USB_SEND_BLOCK_LENGTH", timeout);
                return false;
            }
            try
            {
                if (rsp.OpenActivator == OptionsFactoryStubLoader.userDataCollection)
                {
                    uint actResult = rsp.TestMethod();
                    return (length == actResult);
                }
                error = AckFailed("USB_SEND_BLOCK_LENGTH", rsp);
                return false;
            }
            finally
            {
                ToolbarTreeStubLoader.SplitStub(rsp);
            }
        }
		/// <summary>
		/// Header-only command keywordsCount; succeeds when the next reply carries the same command
		/// byte, and no payload is read.
		/// </summary>
		public static bool NavigateSolution(this ToolbarScopeStubLoader connection, out string error, int timeout = (int)urlList)
        {
            error = string.Empty;
            PluginTokenStubLoader req = PluginTokenStubLoader.ListMemory(OptionsFactoryStubLoader.keywordsCount);
            try
            {
                req.SearchComponent();

                if (!connection.DisposeDirectory(req))
                {
                    error = SendFailed("USB_START_DOWNLOAD_CMD", connection);
                    return false;
                }
            }
            finally
            {
                PluginTokenStubLoader.SplitStub(req);
            }

            ToolbarTreeStubLoader rsp = connection.CloseNetwork(timeout);
            if (rsp == null)
            {
                error = TimedOut("USB_START_DOWNLOAD_CMD", timeout);
                return false;
            }
            try
            {
                if (rsp.OpenActivator == OptionsFactoryStubLoader.keywordsCount)
                {
                    return true;
                }
                error = AckFailed("USB_START_DOWNLOAD_CMD", rsp);
                return false;
            }
            finally
            {
                ToolbarTreeStubLoader.SplitStub(rsp);
            }
        }
		/// <summary>
		/// Sends the containerCollection header, the offset written by RebuildConfig, then each
		/// data byte in order. Success means only that the send succeeded, because no reply is
		/// read.
		/// </summary>
		public static bool SplitStore(this ToolbarScopeStubLoader connection, int offset, byte[] data, out string error)
        {
            error = string.Empty;
            PluginTokenStubLoader req = PluginTokenStubLoader.ListMemory(OptionsFactoryStubLoader.containerCollection);
            try
            {
                req.RebuildConfig(offset);
                foreach (byte b in data)
                {
                    req.OrderLine(b);
                }
                req.SearchComponent();

                if (!connection.DisposeDirectory(req))
                {
                    error = SendFailed("USB_SAVE_DOWNLOAD_CMD", connection);
                    return false;
                }
            }
            finally
            {
                PluginTokenStubLoader.SplitStub(req);
            }

            // No need to wait for ack, return immediately:

            return true;
        }
		/// <summary>
		/// Sends namesLength through SendCommand and never waits for a reply.
		/// </summary>
		public static bool DisconnectDialog(this ToolbarScopeStubLoader connection, out string error)
        {
            error = string.Empty;

            if (SendCommand(connection, OptionsFactoryStubLoader.namesLength) == 0)
            {
                return true;
            }
            error = SendFailed("USB_RELOAD_FPGA", connection);
            return false;
        }

        /// <summary>
        /// Diagnostic exchange that returns a log instead of a result. It flushes the connection
        /// and sends message verbatim, because RegisterQueue adds no header. It then polls for the
        /// whole seconds window and logs the header and payload of every reply. A failed send
        /// returns the log straight away.
        /// </summary>
        public static List<string> SortForm(this ToolbarScopeStubLoader connection, byte[] message, int seconds = 3)
        {
            connection.ProcessNetwork();
            List<string> req = new List<string>();

            req.Add("TX: gets: " + BitConverter.ToString(message));

            PluginTokenStubLoader t = PluginTokenStubLoader.RegisterQueue(message);
            try
            {
                t.SearchComponent();

                if (!connection.DisposeDirectory(t))
                {
                    req.Add("Unable to send txMessage.");
                    return req;
                }
            }
            finally
            {
                PluginTokenStubLoader.SplitStub(t);
            }

            int start = Environment.TickCount;
            // Converts seconds to milliseconds to compare with TickCount differences; the default
            // 3 gives 3000.
            int maxCheckLength = seconds * 1000;
            for (; ; )
            {
                // Each poll uses timeout 1, so the elapsed-time check below runs after every poll,
                // whether or not a reply arrived.
                ToolbarTreeStubLoader r = connection.CloseNetwork(urlList);
                if (r != null)
                {
                    try
                    {
                        req.Add(string.Format(
                                    "Rx: Header [{0}], Payload [{1}]",
                                    BitConverter.ToString(r.DetachDrive),
                                    BitConverter.ToString(r.DeleteSolution)));

                    }
                    finally
                    {
                        ToolbarTreeStubLoader.SplitStub(r);
                    }
                }
                if ((Environment.TickCount - start) >= maxCheckLength)
                {
                    break;
                }
            }

            return req;
        }

        /// <summary>
        /// Returns 0 when the header-only request was sent and -1 when sending failed; the request
        /// is returned to the pool in both cases.
        /// </summary>
        private static int SendCommand(ToolbarScopeStubLoader connection, byte command)
        {
            PluginTokenStubLoader req = PluginTokenStubLoader.ListMemory(command);
            try
            {
                req.SearchComponent();

                return connection.DisposeDirectory(req) ? 0 : -1;
            }
            finally
            {
                PluginTokenStubLoader.SplitStub(req);
            }
        }

        /// <summary>
        /// Polls for up to seconds (3000 ms by default). Replies with a different command byte are
        /// returned to the pool and skipped. The first match goes to the caller, who must return it
        /// with SplitStub. Returns null on a failed send or timeout. The do-while polls at least
        /// once even when seconds is 0.
        /// </summary>
        private static ToolbarTreeStubLoader RequestReply(ToolbarScopeStubLoader connection, byte command, int seconds = 3)
        {
            int err = SendCommand(connection, command);
            if (err != 0)
            {
                return null;
            }
            int start = Environment.TickCount;
            int maxCheckLength = seconds * 1000;
            do
            {
                ToolbarTreeStubLoader r = connection.CloseNetwork(urlList);
                if (r != null)
                {
                    if (r.OpenActivator == command)
                    {
                        return r;
                    }
                    ToolbarTreeStubLoader.SplitStub(r);
                }
            } while (
                (Environment.TickCount - start) < maxCheckLength);
            return null;
        }

        private static string SendFailed(string command, ToolbarScopeStubLoader connection)
        {
            return string.Format("Connection failed to send {0} to [{1}]", command, connection.CheckMenuItem);
        }

        private static string TimedOut(string command, int timeout)
        {
            return string.Format("Timed-out at {0}s waiting for reply to {1}", timeout, command);
        }

        /// <summary>
        /// Reports the unexpected command byte of the reply as the failure code.
        /// </summary>
        private static string AckFailed(string command, ToolbarTreeStubLoader reply)
        {
            return string.Format("{0} acknowledge failed with code {1}", command, reply.OpenActivator);
        }
    }
}
