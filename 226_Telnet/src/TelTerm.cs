/*
 * Runs a small Telnet server that exposes a line-oriented console to remote clients. A background
 * listener thread accepts TCP connections and starts one session thread per client; each session
 * answers Telnet option negotiation, edits the typed line locally with echo, backspace and up/down
 * history, and on Enter pushes the finished line one char at a time into the EmulatorScope
 * registered through DisposeOutline. Output goes the other way through DialogContext, a TextWriter
 * whose writes DriveLoader.BuildDisk broadcasts to every connected stream. The client stream list
 * and the registered sink are static and shared by all sessions, each guarded by its own lock,
 * while the Telnet parser state is per thread.
 */
namespace PRIRORA.Telnet {
    using System;
    using System.Text;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;
    using System.Collections.Generic;
    using System.Diagnostics;
    using PRIRORA.TermMan;

    /// <summary>
    /// Per-session command history kept as a ring of at most ten ASCII lines, with a browse cursor
    /// that OpenProject moves toward older entries and AddConnection moves back toward newer ones.
    /// </summary>
    public class MemoryAttribute {
        /// <summary>
        /// Ring capacity; once ten lines are stored, each new line overwrites the oldest slot.
        /// </summary>
        const int currentData = 10;
        readonly List<string> lockEnabled;
        /// <summary>
        /// Slot index of the newest stored line, -1 while nothing has been stored.
        /// </summary>
        int lastOptions;
        /// <summary>
        /// Browse cursor: the slot the next up-arrow will return.
        /// </summary>
        int lastWrapper;
        /// <summary>
        /// How many steps the cursor has moved back from the newest line, kept below the entry
        /// count so browsing stops at the oldest line instead of wrapping.
        /// </summary>
        int windowHeader;
        /// <summary>
        /// Slot last handed out by a browse call, -1 after a reset, used so a change of direction
        /// does not repeat the line already shown.
        /// </summary>
        int variableCount;

        public MemoryAttribute() {
            lockEnabled = new List<string>(currentData);
            lastOptions = -1;
            lastWrapper = 0;
            windowHeader = 0;
            variableCount = -1;
        }

        /// <summary>
        /// Resets browsing to start at the newest line; called after a new line is stored, on Enter
        /// and on backspace.
        /// </summary>
        public void ChangeToolbox() {
            lastWrapper = lastOptions;
            windowHeader = 0;
            variableCount = -1;
        }

        /// <summary>
        /// Stores the first count bytes of the buffer as a new history line; a zero count or an
        /// empty decoded string stores nothing and leaves the browse state untouched.
        /// </summary>
        public void ToggleDrive(byte[] currentData, int lockEnabled) {
            if (lockEnabled == 0)
                return;

            string text = Encoding.ASCII.GetString(currentData, 0, lockEnabled);
            if (string.IsNullOrEmpty(text))
                return;

            // Advances the newest-slot index with wrap-around; for example, with ten lines stored
            // and the newest at slot 9, the next line goes to slot 0 and replaces the oldest.
            lastOptions = (++this.lastOptions) % MemoryAttribute.currentData;
            // While the ring is still filling, slots are taken in order from 0, so the appended
            // index equals the new newest-slot index.
            if (this.lockEnabled.Count < MemoryAttribute.currentData)
                this.lockEnabled.Add(text);
            else
                this.lockEnabled[lastOptions] = text;

            ChangeToolbox();
        }

        /// <summary>
        /// Returns the line for an up-arrow press, or null when the history is empty. Trace with
        /// lines in slots 0..2 after a reset: successive calls return slot 2, then 1, then 0, then
        /// keep returning 0.
        /// </summary>
        public byte[] OpenProject() {
            if (lockEnabled.Count == 0)
                return null;

            string s = lockEnabled[lastWrapper];
            // Cursor still points at the line just returned (for example after a down-arrow), so
            // step one further back first so the same line is not shown twice in a row.
            if (lastWrapper == variableCount) {
                if (windowHeader < lockEnabled.Count - 1) {
                    // Adding Count before the second modulo turns a cursor of -1 into Count-1, so
                    // stepping back from slot 0 in a full ring lands on slot 9.
                    lastWrapper = (((--lastWrapper) % lockEnabled.Count) + lockEnabled.Count) % lockEnabled.Count;
                    windowHeader++;
                }
                s = lockEnabled[lastWrapper];
            }

            variableCount = lastWrapper;

            // Moves the cursor back ahead of the next call, but not past the oldest line, so the
            // last call at the oldest entry keeps returning it.
            if (windowHeader < lockEnabled.Count - 1) {
                lastWrapper = (((--lastWrapper) % lockEnabled.Count) + lockEnabled.Count) % lockEnabled.Count;
                windowHeader++;
            }

            return Encoding.ASCII.GetBytes(s);
        }

        /// <summary>
        /// Returns the line for a down-arrow press, or null when the history is empty. Continuing
        /// the trace above (cursor at 0, two steps back), calls return slot 1, then 2, then 2
        /// again, since the cursor never passes the newest line.
        /// </summary>
        public byte[] AddConnection() {
            if (lockEnabled.Count == 0)
                return null;

            if (windowHeader > 0) {
                lastWrapper = (++lastWrapper) % lockEnabled.Count;
                windowHeader--;
            }

            // Second step, taken when the first one only undid OpenProject's pre-step and would
            // show the line already on screen again.
            if (lastWrapper == variableCount && windowHeader > 0) {
                lastWrapper = (++lastWrapper) % lockEnabled.Count;
                windowHeader--;
            }

            var command = lockEnabled[lastWrapper];
            variableCount = lastWrapper;
            return Encoding.ASCII.GetBytes(command);
        }
    }

    /// <summary>
    /// Telnet server: listener, per-client sessions with line editing, broadcast output and option
    /// negotiation, all through static members shared by every instance.
    /// </summary>
    public class DriveLoader {
        /// <summary>
        /// ASCII byte values matching those SearchMethod tests as literals: backspace, line feed,
        /// carriage return, escape, space and delete.
        /// </summary>
        const int currentData = 8;
        const int lockEnabled = 10;
        const int lastOptions = 0x0D;
        const int lastWrapper = 0x1B;
        const int windowHeader = ' ';
        const int variableCount = 127;

        /// <summary>
        /// Telnet command bytes as the inline comments below label them: 251 WILL, 252 WON'T, 253
        /// DO, 254 DON'T, 255 IAC.
        /// </summary>
        const int nextLock = 251;
        const int lastWindow = 252;
        const int namesDisposed = 253;
        const int font = 254;
        const int uri = 255;

        const int lastColor = 3;
        const int pathEnabled = 1;

        /// <summary>
        /// Option code 3, the only option a WILL or DO from the client is accepted for; the same
        /// value is also passed as the three-byte length of every negotiation reply.
        /// </summary>
        const int rootCaption = 3;
        /// <summary>
        /// Option code sent in the IAC DON'T request that SearchMethod logs as asking for char
        /// mode.
        /// </summary>
        const int pathInitialized = 34;

        /// <summary>
        /// Receiver of completed input lines; set through DisposeOutline and read under the
        /// variableList lock.
        /// </summary>
        static EmulatorScope nextQuery;
        /// <summary>
        /// Thread-static Telnet parser state, so each session thread parses its own client's byte
        /// stream: true while bytes belong to a command sequence, with the pending
        /// WILL/WON'T/DO/DON'T byte stored below (0 when none).
        /// </summary>
        [ThreadStatic]
        static bool nodeAvailable;
        [ThreadStatic]
        static byte currentUserData;
        /// <summary>
        /// When true, sessions echo typed characters and backspace erasures themselves and accept
        /// option 3; the constructor sets it to true and leaves parentQuery false, which makes
        /// sessions send the char-mode request.
        /// </summary>
        static bool handlerCollection;
        static bool parentQuery;
        /// <summary>
        /// First port tried by the listener; up to nine following ports are tried when it is taken.
        /// </summary>
        static int previousAddress;
        static TcpListener keywordsHeader;

        /// <summary>
        /// Escape sequences compared against the three captured bytes to detect the up and down
        /// arrow keys.
        /// </summary>
        static readonly byte[] activeKeywords = Encoding.ASCII.GetBytes("\x1b[A");
        static readonly byte[] categoryCount = Encoding.ASCII.GetBytes("\x1b[B");
        static readonly byte[] firstId = Encoding.ASCII.GetBytes("\x1b[80D\x1b[K");
        /// <summary>
        /// Backspace, space, backspace: moves the cursor left, blanks the character and moves back
        /// again, erasing one echoed character on the client.
        /// </summary>
        static readonly byte[] rootLock = { 8, 32, 8 };
        static readonly Object variableList = new Object();
        /// <summary>
        /// Streams of all connected clients; the list object itself is also the lock for adding,
        /// removing and broadcasting.
        /// </summary>
        static readonly List<NetworkStream> rootWindow = new List<NetworkStream>();
        static readonly PRIRORA.Severity.SeverityTraceSource userDataEnabled = new PRIRORA.Severity.SeverityTraceSource("Telnet");

        /// <summary>
        /// Stores the base port and echo settings in the static fields, so a second instance
        /// overwrites them for the whole server, then starts the accept loop on a background
        /// thread.
        /// </summary>
        public DriveLoader(int currentData = 23) {
            previousAddress = currentData;
            handlerCollection = true;
            parentQuery = false;

            var serverThread = new Thread(DeployConnection) { IsBackground = true, Name = "Telnet Listener" };
            serverThread.Start();
            Utils.DirectoryConverter.ProcessToolbar(serverThread);
        }

        /// <summary>
        /// Broadcasts a char range to every connected client; a stream whose write throws is
        /// skipped silently and stays in the list until its session removes it.
        /// </summary>
        public static void BuildDisk(char[] currentData, int lockEnabled, int lastOptions) {
            lock (rootWindow) {
                foreach (NetworkStream stream in rootWindow) {
                    // The range is ASCII-encoded again for each stream inside the loop; characters
                    // outside ASCII become the encoder's replacement byte.
                    byte[] buffer = Encoding.ASCII.GetBytes(currentData, lockEnabled, lastOptions);
                    try {
                        stream.Write(buffer, 0, buffer.Length);
                    }
                    catch {
                    }
                }
            }
        }

        public static void BuildDisk(char currentData) {
            BuildDisk(new char[] { currentData }, 0, 1);
        }

        /// <summary>
        /// Writes raw bytes to one client, ignoring any write failure; the params array lets
        /// callers pass single Telnet bytes inline.
        /// </summary>
        static void FormatPane(NetworkStream currentData, params byte[] lockEnabled) {
            if (lockEnabled.Length == 0)
                return;
            try {
                currentData.Write(lockEnabled, 0, lockEnabled.Length);
            }
            catch {
            }
        }

        /// <summary>
        /// Erases the last n echoed characters on the client; for n = 5 it sends ESC[5D to move the
        /// cursor five columns left and ESC[K to clear to the end of the line. Zero or negative n
        /// sends nothing.
        /// </summary>
        static void ProcessPage(NetworkStream currentData, int lockEnabled) {
            if (lockEnabled > 0) {
                //Send("^[[nD^[[K") to delete the last nth characters
                string blankNCharsCode = string.Format("\x1b[{0}D\x1b[K", lockEnabled);
                byte[] blankNCharsBytes = Encoding.ASCII.GetBytes(blankNCharsCode);
                FormatPane(currentData, blankNCharsBytes);
            }
        }

        /// <summary>
        /// Feeds the first count bytes of a finished line, CR LF included, into the registered sink
        /// one char at a time; with no sink registered the line is dropped.
        /// </summary>
        static void InsertDirectory(byte[] currentData, int lockEnabled) {
            lock (variableList) {
                if (null != nextQuery) {
                    userDataEnabled.TraceEvent(TraceEventType.Verbose, 0, "Push data");
                    for (int i = 0; i < lockEnabled; i++) {
                        userDataEnabled.TraceEvent(TraceEventType.Verbose, 0, "Push {0}", currentData[i]);
                        nextQuery.BuildQueue((char)currentData[i]);
                    }   
                }
            }
        }

        /// <summary>
        /// Unregisters a client stream; returning right after Remove matters, since continuing the
        /// foreach over the modified list would throw.
        /// </summary>
        static void ExitView(NetworkStream currentData) {
            lock (rootWindow) {
                foreach (NetworkStream stream in rootWindow) {
                    if (stream == currentData) {
                        userDataEnabled.TraceEvent(TraceEventType.Information, 0, "Remove stream as Telnet client goes...");
                        rootWindow.Remove(stream);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Registers the sink that receives input lines; passing null detaches it so later lines
        /// are dropped.
        /// </summary>
        public static void DisposeOutline(EmulatorScope currentData) {
            lock (variableList) {
                nextQuery = currentData;
            }
        }

        /// <summary>
        /// Telnet command state machine, fed one byte at a time by the session loop. IAC sets the
        /// in-command flag, a following WILL/WON'T/DO/DON'T is stored, and the next byte is taken
        /// as the option code and answered; any other byte after IAC ends the sequence.
        /// </summary>
        static void ExtractComponent(byte currentData, NetworkStream lockEnabled) {
            // A command byte is pending, so this byte is the option code and completes the
            // sequence.
            if (currentUserData != 0) {
                //> IAC
                if (currentUserData == nextLock) {
                    userDataEnabled.TraceEvent(TraceEventType.Verbose, 0, "Will {0}", currentData);

                    var actualExitCodeRequest = new byte[3];
                    // Only option 3 is agreed to, and only with local echo enabled: WILL 3 is
                    // answered with DO 3, and WILL for any other option with DON'T for that
                    // option.
                    if (handlerCollection && currentData == rootCaption) {
                        actualExitCodeRequest[0] = uri; //IAC
                        actualExitCodeRequest[1] = namesDisposed; //DO
                        actualExitCodeRequest[2] = rootCaption;
                    }
                    else {
                        actualExitCodeRequest[0] = uri; //IAC
                        actualExitCodeRequest[1] = font; //DON'T
                        actualExitCodeRequest[2] = currentData; //OPT
                    }
                    try {
                        // Reply is IAC, command, option; write errors are ignored like every other
                        // client write.
                        lockEnabled.Write(actualExitCodeRequest, 0, rootCaption);
                    }
                    catch {
                    }
                }
                else if (currentUserData == lastWindow) {
                    userDataEnabled.TraceEvent(TraceEventType.Verbose, 0, "Won't {0}", currentData);
                }
                else if (currentUserData == namesDisposed) {
                    userDataEnabled.TraceEvent(TraceEventType.Verbose, 0, "Do {0}", currentData);

                    var actualExitCodeRequest = new byte[3];
                    if (handlerCollection && currentData == rootCaption) {
                        actualExitCodeRequest[0] = uri; //IAC
                        actualExitCodeRequest[1] = nextLock; //WILL
                        actualExitCodeRequest[2] = rootCaption; //OPT
                    }
                    else {
                        actualExitCodeRequest[0] = uri; //IAC
                        actualExitCodeRequest[1] = lastWindow; //WON'T
                        actualExitCodeRequest[2] = currentData; //OPT
                    }
                    try {
                        lockEnabled.Write(actualExitCodeRequest, 0, rootCaption);
                    }
                    catch {
                    }
                }
                else if (currentUserData == font) {
                    userDataEnabled.TraceEvent(TraceEventType.Verbose, 0, "Don't {0}", currentData);
                }
                else {
                    userDataEnabled.TraceEvent(TraceEventType.Error, 0, "Error processing options!");
                }
                // Any option byte ends the command sequence, so the following bytes are treated as
                // user input again.
                nodeAvailable = false;
                currentUserData = 0;
            }
            else {
                // IAC starts a sequence; the flag routes the next byte back here even though it is
                // not IAC.
                if (currentData == uri) {
                    nodeAvailable = true;
                }
                else if (currentData == nextLock ||
                    currentData == lastWindow ||
                    currentData == namesDisposed ||
                    currentData == font) {
                    nodeAvailable = true;
                    currentUserData = currentData;
                }
                else {
                    // IAC followed by any other byte, such as a second IAC, just ends the sequence
                    // and the byte is consumed without effect.
                    nodeAvailable = false;
                    currentUserData = 0;
                }
            }
        }

        /// <summary>
        /// Prefix match: true when the buffer starts with every byte of the pattern, so the 8-byte
        /// arrow buffer can be tested against 3-byte sequences; false when the buffer is shorter.
        /// </summary>
        static bool ViewDialog(byte[] currentData, byte[] lockEnabled) {
            if (currentData.Length < lockEnabled.Length)
                return false;
            for (int i = 0; i < lockEnabled.Length; i++) {
                if (currentData[i] != lockEnabled[i])
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Serves one client until it disconnects: registers its stream for broadcasts, sends the
        /// negotiation requests, then edits input into a line buffer and hands each completed line
        /// to InsertDirectory.
        /// </summary>
        static void SearchMethod(TcpClient currentData) {
            Utils.DirectoryConverter.ProcessToolbar();
            userDataEnabled.TraceEvent(TraceEventType.Information, 0, "Telnet loop starts");
            NetworkStream stream = currentData.GetStream();

            lock (rootWindow) {
                rootWindow.Add(stream);
            }

            // Requests sent once at session start: IAC DON'T 34 unless parentQuery is set, and IAC
            // DO 1 while local echo is enabled.
            if (!parentQuery) {
                userDataEnabled.TraceEvent(TraceEventType.Information, 0, "Asking for char mode...");
                FormatPane(stream, uri, font, pathInitialized);
            }
            if (handlerCollection) {
                userDataEnabled.TraceEvent(TraceEventType.Information, 0, "Asking for echo mode...");
                FormatPane(stream, uri, namesDisposed, pathEnabled);
            }

            try {
                var data = new byte[256];
                int lastOptions;
                byte last = 0;
                // Number of characters currently shown on the client for the line being edited,
                // used to erase exactly that many before showing a history line.
                int nWrittenChars = 0;
                // Line being edited; at most 254 typed bytes are kept so the CR LF appended on
                // Enter always fits in the 256 bytes.
                var fDynamicLine = new byte[256];
                int nLineLength = 0;
                // Collects an escape sequence from ESC until three bytes are present.
                var arrow = new byte[8];
                int nArrowChars = 0;
                bool fScanArrow = false;
                var memoryHistory = new MemoryAttribute();

                // Read returns 0 when the client closes the connection, ending the loop; a read
                // failure ends it through the catch below.
                while ((lastOptions = stream.Read(data, 0, data.Length)) != 0) {
                    for (int i = 0; i < lastOptions; i++) {
                        // IAC, and every byte while a command sequence is open, goes to the Telnet
                        // parser instead of the line editor.
                        if (data[i] == uri || nodeAvailable) {
                            userDataEnabled.TraceEvent(TraceEventType.Verbose, 0, "Telnet gets [{0}]", data[i]);
                            ExtractComponent(data[i], stream);
                        }
                        else {
                            userDataEnabled.TraceEvent(TraceEventType.Verbose, 0, "Userbytes gets [{0:X}]", data[i]);
                            char chr = (char)data[i];
                            // Enter arrives as CR followed by LF or NUL; the second byte finishes
                            // the line only when the previous input byte was CR, and otherwise
                            // falls through and is ignored as a control character.
                            if (data[i] == 0 || data[i] == 10) {
                                //CR LF - Enter - new line
                                if (last == 0x0D) {
                                    // A line ended while an escape sequence was still being
                                    // collected is discarded without storing or sending it.
                                    if (!fScanArrow) {
                                        memoryHistory.ToggleDrive(fDynamicLine, nLineLength);
                                        if (nLineLength > 0)
                                            ProcessPage(stream, nLineLength);
                                        fDynamicLine[nLineLength++] = 0x0D; //CR
                                        fDynamicLine[nLineLength++] = 10; //LF
                                        InsertDirectory(fDynamicLine, nLineLength);
                                        nWrittenChars = 0;
                                    }
                                    // Also resets history browsing and escape capture after a
                                    // discarded line, so the next line starts clean.
                                    memoryHistory.ChangeToolbox();
                                    nLineLength = 0;
                                    last = 0;
                                    nArrowChars = 0;
                                    fScanArrow = false;
                                    continue;
                                }
                            }
                            // Backspace and DEL both remove the last buffered byte, doing nothing
                            // to the buffer when it is empty, and cancel history browsing and any
                            // escape capture.
                            if (data[i] == 8 || data[i] == 127) {
                                //Backspace
                                if (nLineLength > 0)
                                    nLineLength--;
                                memoryHistory.ChangeToolbox();
                                nArrowChars = 0;
                                fScanArrow = false;
                                if (handlerCollection) {
                                    FormatPane(stream, rootLock); //Delete local
                                    if (nWrittenChars > 0)
                                        nWrittenChars--;
                                }
                            }
                            else if (data[i] == 0x1B) {
                                // ESC restarts capture even if another sequence was half
                                // collected.
                                nArrowChars = 0;
                                fScanArrow = true;
                                arrow[nArrowChars++] = data[i];
                            }
                            else {
                                // Printable characters and the plain space are kept; CR, tab and
                                // other control or whitespace bytes are dropped but still recorded
                                // in last.
                                bool fAddToBuffer = (!char.IsControl(chr) &&
                                                      !char.IsWhiteSpace(chr)) || data[i] == ' ';
                                if (fScanArrow) {
                                    arrow[nArrowChars++] = data[i];
                                    // Every captured sequence is judged at exactly three bytes;
                                    // anything other than up or down arrow is discarded, and a
                                    // non-empty history line replaces the whole buffer and the
                                    // line on screen.
                                    if (nArrowChars == 3) {
                                        if (ViewDialog(arrow, activeKeywords)) {
                                            byte[] text = memoryHistory.OpenProject();
                                            if (text != null) {
                                                nLineLength = text.Length;
                                                System.Array.Copy(text, fDynamicLine, nLineLength);
                                                // Removes what is shown for the current line before
                                                // writing the history line, so the client shows only
                                                // the recalled text.
                                                ProcessPage(stream, nWrittenChars);
                                                FormatPane(stream, text);
                                                nWrittenChars = nLineLength;
                                            }
                                            nArrowChars = 0;
                                            fScanArrow = false;
                                        }
                                        else if (ViewDialog(arrow, categoryCount)) {
                                            byte[] text = memoryHistory.AddConnection();
                                            if (text != null) {
                                                nLineLength = text.Length;
                                                System.Array.Copy(text, fDynamicLine, nLineLength);
                                                ProcessPage(stream, nWrittenChars);
                                                FormatPane(stream, text);
                                                nWrittenChars = nLineLength;
                                            }
                                            nArrowChars = 0;
                                            fScanArrow = false;
                                        }
                                        else {
                                            nArrowChars = 0;
                                            fScanArrow = false;
                                        }
                                    }
                                }
                                else if (fAddToBuffer && nLineLength < fDynamicLine.Length - 2) {
                                    // Stored and counted as shown; echoed back only when local
                                    // echo is on, and silently dropped once 254 bytes are
                                    // buffered.
                                    fDynamicLine[nLineLength++] = data[i];
                                    nWrittenChars++;
                                    if (handlerCollection)
                                        FormatPane(stream, data[i]); //Local echo
                                }
                            }
                            // Remembered for the CR-then-LF test; bytes routed to the Telnet
                            // parser do not update it.
                            last = data[i];
                        }
                    }
                }
            }
            catch {
            }

            // Runs after a normal close or any exception: stops broadcasts to this client, then
            // closes its connection.
            ExitView(stream);
            currentData.Close();
            userDataEnabled.TraceEvent(TraceEventType.Information, 0, "Telnet loop terminates");
        }

        /// <summary>
        /// Carries the accepted client into the session thread, whose start delegate takes no
        /// argument.
        /// </summary>
        sealed class DockingPaneTree {
            public TcpClient currentData;
            internal void RemovePlugin() {
                SearchMethod(currentData);
            }
        }

        /// <summary>
        /// Listener thread body: binds to the first free port in the range base to base+9 (23 to 32
        /// with the default), then accepts clients until the application starts shutting down, each
        /// on its own background session thread.
        /// </summary>
        static void DeployConnection() {
            
            Utils.DirectoryConverter.ProcessToolbar();

            try {
                IPAddress ipAddress = IPAddress.Any;

                // When no port in the range binds, keywordsHeader stays null, the accept loop is
                // skipped and the thread ends after logging the failures.
                for (int i = 0; i < 10; i++) {
                    try {
                        keywordsHeader = new TcpListener(ipAddress, previousAddress + i);
                        keywordsHeader.Start();
                        userDataEnabled.TraceEvent(TraceEventType.Information, 0, "Telnet listener created on port " + (previousAddress + i));
                        break;
                    }
                    catch {
                        keywordsHeader = null;
                        userDataEnabled.TraceEvent(TraceEventType.Error, 0, "Failed creating telnet listener on port " + (previousAddress + i));
                        if (i < 9) {
                            userDataEnabled.TraceEvent(TraceEventType.Error, 0, "Try creating telnet listener on port " + (previousAddress + i + 1));
                        }
                    }
                }

                if (keywordsHeader != null) {
                    // The shutdown flag is checked only between connections; stopping the listener
                    // is what ends a blocked AcceptTcpClient, by throwing a SocketException.
                    while (!Utils.DeploymentProvider.ApplicationHasBegunShuttingDown) {

                        var localObj = new DockingPaneTree();
                        userDataEnabled.TraceEvent(TraceEventType.Information, 0, "Telnet server waiting for telnet connections... ");
                        localObj.currentData = keywordsHeader.AcceptTcpClient();

                        userDataEnabled.TraceEvent(TraceEventType.Information, 0, "Telnet connection accepted");
                        var clientThread = new Thread(localObj.RemovePlugin) { IsBackground = true, Name = "Telnet Session" };
                        clientThread.Start();
                        Utils.DirectoryConverter.ProcessToolbar(clientThread);
                    }
                }
            }
            catch (SocketException e) {
                // An Interrupted error is treated as normal termination and not logged.
                if (e.SocketErrorCode != SocketError.Interrupted)
                    userDataEnabled.TraceEvent(TraceEventType.Error, 0, "SocketException accepting telnet connection: {0}", e);
            }
            catch (Exception e) {
                userDataEnabled.TraceEvent(TraceEventType.Error, 0, "Unhandled exception: {0}", e);
            }
            finally {
                // Runs on every exit path; Stop on an already stopped listener is harmless.
                keywordsHeader?.Stop();
            }
        }
        /// <summary>
        /// Closes every client stream, waiting up to 100 ms for each to send pending data; the
        /// streams are not removed here, since each session removes its own once its blocked Read
        /// fails.
        /// </summary>
        public static void PrintSolution() {
            userDataEnabled.TraceEvent(TraceEventType.Information, 0, "RemoveAllClients - closing all streams");
            lock (rootWindow) {
                foreach (NetworkStream stream in rootWindow) {
                    stream.Close(100);
                }
            }
        }

        /// <summary>
        /// Stops the listener so the accept loop ends; a SocketException from Stop is logged as
        /// information, not as an error.
        /// </summary>
        public static void BuildAssistant() {
            if (keywordsHeader != null) {
                try {
                    keywordsHeader.Stop();
                }
                catch (SocketException e) {
                    userDataEnabled.TraceEvent(TraceEventType.Information, 0,
                        "telnet server stopped with {0}", e.Message);
                }
            }
        }

    }


    /// <summary>
    /// TextWriter that sends everything written to it to all Telnet clients; the base class's other
    /// Write overloads funnel into these two overrides.
    /// </summary>
    public class DialogContext : TextWriter {
        public DialogContext() {
        }
        public override void Write(char[] buffer, int index, int count) {
            DriveLoader.BuildDisk(buffer, index, count);
        }
        public override void Write(char chr) {
            DriveLoader.BuildDisk(chr);
        }
        /// <summary>
        /// Reports the console's output encoding, although BuildDisk sends the text as ASCII bytes.
        /// </summary>
        public override Encoding Encoding {
            get { return Console.Out.Encoding; }
        }
    }
}
