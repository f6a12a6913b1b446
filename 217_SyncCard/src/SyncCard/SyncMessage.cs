/*
 * Holds the card-side pieces for MIDI output and card bookkeeping. MidiOutputDevice copies each
 * MIDI message's bytes into a hardware message, passes it to the send delegate and traces success
 * or failure. CardRegistry is a lazily created, lock-guarded singleton that maps each card's
 * QuoteAddin key to the card and raises CardAdded after a successful add. CardCommand carries a
 * command byte, a destination and optional data. SyncCardProtocol holds the protocol constants
 * plus per-command tables used to check whether a command byte is known and whether a data length
 * fits it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using MidiIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.Severity;

namespace SyncCard
{
    // class which sends MIDI messages out to the SyncCard hardware

    internal sealed class MidiOutputDevice : MenuItemService
    {
        // sends control message to SyncCard
        private readonly Func<WindowTreeAspectToken, bool> sendToHardware;

        public MidiOutputDevice(Func<WindowTreeAspectToken, bool> sendToHardware, SeverityTraceSource traceSource)
            : base(1, traceSource) { this.sendToHardware = sendToHardware; }

        /// <summary>
        /// Goes straight to CheckAspect, so it gets the same null check and tracing.
        /// </summary>
        public void Send(MidiMessage message)
        {
            // sends the message to the SyncCard
            this.CheckAspect(message);
        }

        //Take the message and send it out hardware
        protected override void CheckAspect(MidiMessage message)
        {// {{{
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }

            // The message is created before the try so that the finally block can pass it to
            // UncheckEmulator whether copying or sending succeeds or throws.
            WindowTreeAspectToken txMessage = WindowTreeAspectToken.ReplaceDeployment(5);
            try
            {
                txMessage.ExitBuilder(message.Message, 0, (byte)message.Message.Length);
                txMessage.CloseEmulator();
                // A false result from the delegate does not throw; it is only traced as an error.
                if (!sendToHardware.Invoke(txMessage))
                {
                    nameToken.TraceEvent(TraceEventType.Error, 0,
                                                          "SendMessageToHardware: failed to send {0}",
                                                          message);
                }
                else
                {
                    nameToken.TraceEvent(TraceEventType.Verbose, 0,
                                                          "SendMessageToHardware: sent {0}",
                                                          message);
                }
            }
            finally
            {
                WindowTreeAspectToken.UncheckEmulator(txMessage);
            }
        }// }}}
    } // }}}

    public sealed class CardRegistry
    {// {{{
        private CardRegistry() { }
        /// <summary>
        /// Lazy&lt;T&gt; creates the single instance on first access to Instance, and its default
        /// mode makes that creation thread-safe.
        /// </summary>
        static readonly Lazy<CardRegistry> instance = new Lazy<CardRegistry>(() => new CardRegistry());
        readonly object syncRoot = new object();
        /// <summary>
        /// Keyed by each card's QuoteAddin; all access goes through syncRoot.
        /// </summary>
        readonly Dictionary<string, CommandServiceAspectToken> cards = new Dictionary<string, CommandServiceAspectToken>();

        public static CardRegistry Instance
        {
            get { return instance.Value; }
        }

        public CommandServiceAspectToken[] Cards
        {// {{{
            get
            {
                lock (syncRoot)
                {
                    // Returns a new array built under the lock, so callers can enumerate it while
                    // other threads add or remove cards.
                    return cards.Values.ToArray();
                }
            }
        }
        // }}}
        internal CommandServiceAspectToken[] ActiveCards
        {// {{{
            get
            {
                lock (syncRoot)
                {
                    return cards.Values.Where(card => card.FormatWindow).ToArray();
                }
            }
        }
        // }}}

        internal bool AddCard(CommandServiceAspectToken card)
        {
            string key = card.QuoteAddin;
            lock (syncRoot)
            {
                // A duplicate key returns false, leaves the stored card unchanged and raises no
                // event.
                if (cards.ContainsKey(key))
                {
                    return false;
                }
                cards.Add(card.QuoteAddin, card);
            }

            // The event is raised after the lock is released, so a handler can call back into the
            // registry without blocking on syncRoot.
            OnCardAdded(new CardEventArgs(card));
            return true;
        }

        /// <summary>
        /// Returns false when the key is absent. A removal raises no event, since CardAdded is the
        /// only event.
        /// </summary>
        internal bool RemoveCard(string key)
        {// {{{
            CommandServiceAspectToken card;
            lock (syncRoot)
            {
                if (!cards.TryGetValue(key, out card))
                {
                    return false;
                }

                cards.Remove(key);
            }
            return true;
        }
        // }}}

        internal CommandServiceAspectToken FindCard(string key)
        {
            lock (syncRoot)
            {
                // Returns null rather than throwing when no card has that key.
                return cards.ContainsKey(key) ? cards[key] : null;
            }
        }

        public event EventHandler<CardEventArgs> CardAdded;

        private void OnCardAdded(CardEventArgs args)
        {// {{{
            // Copying the delegate to a local first keeps the null check and the call on the same
            // handler list, even if a subscriber detaches in between.
            EventHandler<CardEventArgs> handler = CardAdded;
            if (handler != null)
            {
                handler(this, args);
            }
        }
        // }}}

        public class CardEventArgs : EventArgs
        {// {{{
            /// <summary>
            /// The card that was just added, fixed at construction.
            /// </summary>
            readonly CommandServiceAspectToken card;
            public CardEventArgs(CommandServiceAspectToken card)
            {// {{{
                this.card = card;
            }// }}}

            public CommandServiceAspectToken Card
            {
                get { return card; }
            }
        }
        // }}}
    } // }}}

    public class CardCommand
    {// {{{
        byte destination, command;
        byte[] data;
        /// <summary>
        /// The parameter order is command first, destination second. Data starts as null until it
        /// is set.
        /// </summary>
        public CardCommand(byte command, byte destination)
        {// {{{
            Destination = destination;
            Command = command;
            Data = null;
        }// }}}

        public byte Destination
        {// {{{
            get { return destination; }
            private set { destination = value; }
        }
        // }}}

        public byte Command
        {// {{{
            get { return command; }
            private set { command = value; }
        }
        // }}}

        public byte[] Data
        {// {{{
            get { return data; }
            // Data is the only member that can be set after construction; Destination and Command
            // are fixed.
            set { data = value; }
        }// }}}
    } // }}}

    public class SyncCardProtocol
    {
        public SyncCardProtocol() { }
        //Note: When adding Groups or Commands please update the corresponding HashSet
        public const int HeaderLength = 3, MaxPacketLength = 256, Group0 = 0, Group1 = 1, Group2 = 2;
        public const byte MaxDataLength = 252, Length0 = 0,
        Length1 = 1,
        Length2 = 2, Length3 = 3,
        Length4 = 4, Length5 = 5,
        Length6 = 6, Length7 = 7,
        Length8 = 8, Length9 = 9,
         Status20 = 32, Status21 = 33,
            Status22 = 34,
        Status23 = 35, Status24 = 36,
        Status25 = 37, Status26 = 38,
        Status27 = 39, Status28 = 40,
        Status29 = 41, Status2A = 42,
        Status2B = 43,
        Reply70 = 112,
    Reply71 = 113, Reply72 = 114, Reply73 = 115, Reply74 = 116, Reply75 = 117,
    Command80 = 128, Command81 = 129,
        Command82 = 130, Command83 = 131, Command84 = 132, Command85 = 133, Command86 = 134, Command87 = 135, Command88 = 136, Command89 = 137,
    Command8A = 138, Command8B = 139, Command8C = 140,
    Command8D = 141, Command90 = 144, Command91 = 145, Command92 = 146, Command93 = 147, CommandF0 = 240, CommandFF = 255, PacketOverhead = 4;


        /// <summary>
        /// The set of command bytes that IsValidCommand accepts. It must list the same commands as
        /// the keys of maxLengths and minLengths.
        /// </summary>
        private static readonly HashSet<byte> commands = new HashSet<byte>
    { Command80, Command81, Command82, Command83, Command84, Command85, Command86, Command87, Command88, Command89, Command8A, Command8B, Command8C, Command8D, Command90, Command91, Command92, Command93, CommandF0, CommandFF };

        //maps each Command value to the maximum data length allowed for it
        private static readonly Dictionary<byte, byte> maxLengths = new Dictionary<byte, byte>
    {
      {Command80, Length5 },{Command81, Length9} , {Command82, Length4} , {Command83, Length4}  , {Command84, Length4}  , {Command85, Length4}  , {Command86, Length8} , {Command87, MaxDataLength}, {Command88, MaxDataLength}, {Command89, MaxDataLength} , {Command8A, MaxDataLength}, {Command8B, Length1}  , {Command8C, Length6}, {Command8D, MaxDataLength} , {Command90, Length8}  , {Command91, MaxDataLength}  , {Command92, MaxDataLength}, {Command93, Length1} , {CommandF0, Length5}  , {CommandFF, Length1} 
    };

        //maps each Command value to the minimum data length allowed for it
        private static readonly Dictionary<byte, byte> minLengths = new Dictionary<byte, byte>
    {
        {Command80, Length5 }, {Command81, Length9} , {Command82, Length4} , {Command83, Length4}  , {Command84, Length4}  , {Command85, Length4} , {Command86, Length8} , {Command87, Length1}, {Command88, Length1}, {Command89, Length1} , {Command8A, Length1} , {Command8B, Length1}  , {Command8C, Length6}, {Command8D, Length1} , {Command90, Length8} , {Command91, Length1} , {Command92, Length1} , {Command93, Length1} , {CommandF0, Length5}  , {CommandFF, Length1} 
    };


        //verifies that a Command value is known
        public static bool IsValidCommand(byte command) { return commands.Contains(command); }

        //verifies that the data length is within the range allowed for the Command
        public static bool IsValidLength(byte command, byte length)
        {// {{{
            // Both lookups throw KeyNotFoundException for a byte missing from the tables, so this
            // method expects a command that IsValidCommand accepts. For fixed-size commands the
            // minimum equals the maximum: Command80 allows exactly 5 bytes, so length 4 or 6
            // fails. Command87 allows 1 to 252, so length 0 fails.
            if (length > maxLengths[command]) { return false; }
            if (length < minLengths[command]) { return false; }
            return true;
        }// }}}
    }
    public class UnitAddress
    {
        public const byte Unit0 = 0, Unit1 = 1, Unit2 = 2, UnitFF = 255;

    }
} // }}}
