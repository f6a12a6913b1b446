using System;
using System.Collections.Generic;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// Registers output-producing functions so information about the current state of 
    /// the application can be dump at a useful moment.
    /// </summary>
    public class ExportReport : Singleton<ExportReport>
    {
        /// <summary>
        /// Entries are kept in registration order, so the dump prints sections in the order they
        /// were registered; duplicate names are allowed and each prints as its own section.
        /// </summary>
        private readonly List<InfoEntry> infoEntries;
        System.Action waitForOutput;

        public ExportReport()
        {
            infoEntries = new List<InfoEntry>();

            RegisterCommands();
        }

        /// <summary>
        /// Register a function that outputs information that might be useful
        /// to diagnose problems.
        /// </summary>
        public void RegisterInfoAction(string infoName, System.Action infoAction)
        {
            lock (infoEntries)
            {
                infoEntries.Add(new InfoEntry(infoName, infoAction));
            }
        }

        /// <summary>
        /// Register a function to call after outputting all the information registered with
        /// RegisterInfoAction.
        /// </summary>
        /// <param name="waitForOutputAction">This should make sure that all output, even
        /// that written from other threads, has been written out. Maybe it should wait for
        /// the trace queue to be empty.</param>
        public void RegisterWaitForOutputAction(Action waitForOutputAction)
        {
            // Only one action is kept; a later call replaces the earlier one, and null disables
            // the wait.
            waitForOutput = waitForOutputAction;
        }

        /// <summary>
        /// Call all functions registered with RegisterInfoAction.
        /// </summary>
        public void CallInfoActions()
        {
            List<InfoEntry> f;
            lock (infoEntries)
            {
                // A snapshot is taken under the lock so actions run without holding it; an action
                // that registers another entry will not deadlock, and the new entry appears only
                // in the next dump.
                f = new List<InfoEntry>(infoEntries);
            }

            Console.WriteLine(CreateHeader(90, '$', "EXPORT REPORT INFO DUMP"));

            foreach (InfoEntry info in f)
            {
                Console.WriteLine(CreateHeader(90, '#', info.InfoName));
                // An exception thrown by an action stops the dump here, so the closing header and
                // the wait action are not reached.
                info.InfoAction();
                Console.WriteLine(CreateHeader(90, '#'));
            }

            Console.WriteLine(CreateHeader(90, '$', "EXPORT REPORT INFO DUMP COMPLETE"));
            // Runs after the closing header so it can wait for output written from other threads;
            // with nothing registered it is skipped.
            waitForOutput?.Invoke();
        }

        /// <summary>
        /// Create a string that consists of a repeating text, maxLength long, containing message.
        /// e.g. 12 characters, containing "ABCD", padded with characters '#' -> "####ABCD####"
        ///      12 characters, with the characters '*' -> "************"
        /// </summary>
        /// <param name="maxLength">The minimum length of the returned string</param>
        /// <param name="fillCharacter">The character to repeat</param>
        /// <param name="message">The message contained inside the returned string, or null.</param>
        /// <returns></returns>
        private string CreateHeader(int maxLength, char fillCharacter, string message = null)
        {
            // A message at least maxLength long is cut to exactly maxLength, with no spaces or fill
            // characters.
            if (message != null && message.Length >= maxLength)
            {
                // Message too big for the header length, return it truncated to the header length.
                return message.Substring(0, maxLength);
            }
            if (message == null)
            {
                return new string(fillCharacter, maxLength);
            }

            // Both sides get the same padding, rounded down. Example: 90 wide with a 23 character
            // message gives (90 - 25) / 2 = 32 fill characters per side, 32 + 25 + 32 = 89, so one
            // more is appended below.
            string countOnLeft = new string(fillCharacter, (maxLength - (message.Length + 2)) / 2);
            string header = countOnLeft + " " + message + " " + countOnLeft;

            // At most one character is ever missing, because the integer division drops only the
            // remainder of an odd difference.
            if (header.Length < maxLength)
            {
                // Odd length sting and header length, add another header char on.
                header = header + fillCharacter;
            }
            return header;
        }

        private void RegisterCommands()
        {
            Singleton<Interp>.Instance.FindOrAddLevel("ExportReport", "The Export Report Commands.")
                .AddCmd(new Cmd("DumpInfo", "Dump some useful information to the terminal", DumpInfo));
        }

        private void DumpInfo()
        {
            CallInfoActions();
        }

        private class InfoEntry
        {
            private readonly System.Action infoAction;
            private readonly string infoName;

            public InfoEntry(string infoName, System.Action infoAction)
            {
                this.infoName = infoName;
                this.infoAction = infoAction;
            }

            public System.Action InfoAction
            {
                get { return infoAction; }
            }

            public string InfoName
            {
                get { return infoName; }
            }
        }
    }
}
