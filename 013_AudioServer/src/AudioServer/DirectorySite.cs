/*
 * Models a mix pass: an array of TeltanexService entries, where each entry starts a chain linked
 * through NextPacket and may be null, plus a name, creation time, user notes, two stored state
 * dictionaries and a rollback count. Every instance takes a unique Uid from a shared static
 * counter. Changing the name, time or notes updates the field and then hands this instance to the
 * automation system's MixPassStore in two calls. BatchBuildComponent turns the array into a
 * protobuf ServerLoader that holds indices into a shared packet list, and JoinEditor rebuilds an
 * instance from one. FormatAssistant and ChangeBuilder print diagnostics to the console.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using ProtoBuf;
using PRIRORA.AudioServer.Automation;
using NetworkTypes = PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    internal class DirectorySite
    {

        /// <summary>
        /// The array is stored as given, not copied. Uid comes from Interlocked.Increment, so the
        /// first instance gets 1 and instances built at the same time on different threads still
        /// get distinct values. When no creation time is supplied, DateTime.Now (local time) is
        /// used.
        /// </summary>
        public DirectorySite(TeltanexService[] mixData, string mixPassName, DateTime? creationDateTime = null, int unstoredRollbackPassCount = 1)
        {
            PriroraAssert.Assert(mixData != null, "Attempt to create MixPass with null mixData");
            uid = Interlocked.Increment(ref DirectorySite.uidCounter);
            autoPackets = mixData;
            MixPassName = mixPassName;
            DateTime? d = creationDateTime;
            CreationDateTime = ((d == null) ? DateTime.Now : d.GetValueOrDefault());
            UserNotes = string.Empty;
            UnstoredRollbackPassCount = unstoredRollbackPassCount;
        }


        /// <summary>
        /// Takes a new Uid but copies the name, time, rollback count and notes from source. The two
        /// instances share the same dictionary objects until one of them replaces its own through
        /// CleanProcess or CloseProject.
        /// </summary>
        public DirectorySite(TeltanexService[] mixData, DirectorySite source)
            : this(mixData, source.MixPassName, new DateTime?(source.CreationDateTime), source.UnstoredRollbackPassCount)
        {
            UserNotes = source.UserNotes;
            storedAutomationModes = source.storedAutomationModes;
            storedProtectStates = source.storedProtectStates;
        }


        /// <summary>
        /// Backs RebuildPartition: the result refers to the same TeltanexService array as source,
        /// so a change to an element shows in both.
        /// </summary>
        private DirectorySite(DirectorySite source)
            : this(source.autoPackets, source)
        {
        }


        /// <summary>
        /// Gives the backing array itself, typed as read-only; JoinEditor and BatchBuildComponent
        /// rely on its Count matching the array length.
        /// </summary>
        public IReadOnlyList<TeltanexService> ConnectPane
        {
            get
            {
                return autoPackets;
            }
        }




        public string MixPassName
        {
            get
            {
                return mixPassName;
            }
            private set
            {
                mixPassName = value;
            }
        }




        public int Uid
        {
            get
            {
                return uid;
            }
        }




        public DateTime CreationDateTime
        {
            get
            {
                return creationDateTime;
            }
            private set
            {
                creationDateTime = value;
            }
        }




        public string UserNotes
        {
            get
            {
                return userNotes;
            }
            private set
            {
                userNotes = value;
            }
        }




        /// <summary>
        /// Null until CleanProcess is given a dictionary, and null again after CleanProcess(null).
        /// </summary>
        public IReadOnlyDictionary<NetworkTypes.AutoBlock, NetworkTypes.AutomationMode> ProcessDrive
        {
            get
            {
                return storedAutomationModes;
            }
        }




        public IReadOnlyDictionary<NetworkTypes.AssignerRegularity, bool[]> ReduceAction
        {
            get
            {
                return storedProtectStates;
            }
        }




        public int UnstoredRollbackPassCount
        {
            get
            {
                return unstoredRollbackPassCount;
            }
            private set
            {
                unstoredRollbackPassCount = value;
            }
        }


        /// <summary>
        /// Whitespace-only or null names are ignored with a warning and nothing reaches the store.
        /// Otherwise the name is set first, so both store calls already see the new name.
        /// </summary>
        public void UnregisterXmlFile(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                DirectorySite.traceSource.TraceEvent(TraceEventType.Warning, 0, "SetName given blank name - ignoring.");
                return;
            }
            MixPassName = name;
            ActivityLayout mixPassStore = AutomationSystem.TheAutomationSystem.MixPassStore;
            mixPassStore.DisableActivator(this);
            mixPassStore.ProcessPlugin(this);
        }


        /// <summary>
        /// Accepts any value without checks and notifies the store in the same order as
        /// UnregisterXmlFile.
        /// </summary>
        public void IncreaseDeployment(DateTime creationDateTime)
        {
            CreationDateTime = creationDateTime;
            ActivityLayout mixPassStore = AutomationSystem.TheAutomationSystem.MixPassStore;
            mixPassStore.DisableActivator(this);
            mixPassStore.ProcessPlugin(this);
        }


        /// <summary>
        /// Null notes become an empty string after the assert fires, so UserNotes is never set to
        /// null here. Unlike the name and time setters, this calls DisconnectContext before
        /// ProcessPlugin.
        /// </summary>
        public void RegisterAssistant(string notes)
        {
            if (notes == null)
            {
                notes = string.Empty;
                PriroraAssert.Assert(false, "MixPass.SetUserNotes given null notes string.");
            }
            UserNotes = notes;
            ActivityLayout mixPassStore = AutomationSystem.TheAutomationSystem.MixPassStore;
            mixPassStore.DisconnectContext(this);
            mixPassStore.ProcessPlugin(this);
        }


        /// <summary>
        /// Copies the pairs into a new Dictionary, so later edits to the caller's dictionary do not
        /// reach this instance. Null clears the stored modes.
        /// </summary>
        public void CleanProcess(IReadOnlyDictionary<NetworkTypes.AutoBlock, NetworkTypes.AutomationMode> automationModes)
        {
            if (automationModes == null)
            {
                storedAutomationModes = null;
                return;
            }
            storedAutomationModes = automationModes.ToDictionary((KeyValuePair<NetworkTypes.AutoBlock, NetworkTypes.AutomationMode> pair) => pair.Key, (KeyValuePair<NetworkTypes.AutoBlock, NetworkTypes.AutomationMode> pair) => pair.Value);
        }


        public void CloseProject(IReadOnlyDictionary<NetworkTypes.AssignerRegularity, bool[]> protectStates)
        {
            if (protectStates == null)
            {
                storedProtectStates = null;
                return;
            }
            // Only the dictionary is copied; each bool[] value stays the caller's array, so
            // changing its elements changes the stored state too.
            storedProtectStates = protectStates.ToDictionary((KeyValuePair<NetworkTypes.AssignerRegularity, bool[]> pair) => pair.Key, (KeyValuePair<NetworkTypes.AssignerRegularity, bool[]> pair) => pair.Value);
        }


        /// <summary>
        /// Unlike the name, time and notes setters, this does not notify the MixPassStore.
        /// </summary>
        public void NavigateDomain(int count = 0)
        {
            UnstoredRollbackPassCount = count;
        }


        public DirectorySite RebuildPartition()
        {
            return new DirectorySite(this);
        }


        /// <summary>
        /// Builds one index per ConnectPane entry. Discarded positions and null entries both become
        /// -1; any other entry must be a key in packetListIndices, or an error is traced and
        /// ArgumentException is thrown. Example: entries [A, null, B] with indices {A:4, B:7} and
        /// discarded {2} give [4, -1, -1].
        /// </summary>
        public DirectorySite.ServerLoader BatchBuildComponent(Dictionary<TeltanexService, int> packetListIndices, HashSet<int> discardedIndices)
        {
            int num = ConnectPane.Count;
            List<int> list = new List<int>(num);
            for (int i = 0; i < num; i++)
            {
                int item;
                if (!discardedIndices.Contains(i))
                {
                    TeltanexService autoPacket = ConnectPane[i];
                    if (autoPacket == null)
                    {
                        item = -1;
                    }
                    else if (!packetListIndices.TryGetValue(autoPacket, out item))
                    {
                        DirectorySite.traceSource.TraceEvent(TraceEventType.Error, 0, "GenerateMemento failed to find packet list index for an entry when saving \"{0}\".", new object[]
                        {
                            MixPassName
                        });
                        throw new ArgumentException("MixPass.GenerateMemento can't find packet list index");
                    }
                }
                else
                {
                    item = -1;
                    // Checking the switch first avoids building the argument array when verbose
                    // tracing is off.
                    if (DirectorySite.traceSource.Switch.ShouldTrace(TraceEventType.Verbose))
                    {
                        DirectorySite.traceSource.TraceEvent(TraceEventType.Verbose, 0, "GenerateMemento setting autoPacketListIndex to NoPacketIndex for MixData index {0} in MixPass \"{1}\" as it's discarded.", new object[]
                        {
                            i,
                            MixPassName
                        });
                    }
                }
                list.Add(item);
            }
            // The memento gets the current dictionary references, not copies, along with the new
            // index list.
            return new DirectorySite.ServerLoader(MixPassName, list, CreationDateTime, UserNotes, storedAutomationModes, storedProtectStates, UnstoredRollbackPassCount);
        }


        /// <summary>
        /// Reverses BatchBuildComponent. The marker -1 restores a null entry; any other index must
        /// fall in 0..packetList.Length-1, or ArgumentException is thrown. Example: indices [4, -1]
        /// with a five-item list give [packetList[4], null], while index 5 throws. With an empty
        /// packetList, every index except -1 throws.
        /// </summary>
        public static DirectorySite JoinEditor(DirectorySite.ServerLoader memento, TeltanexService[] packetList)
        {
            List<int> mixDataAutoPacketListIndices = memento.MixDataAutoPacketListIndices;
            int count = mixDataAutoPacketListIndices.Count;
            TeltanexService[] array = new TeltanexService[count];
            int num = packetList.Length - 1;
            for (int i = 0; i < count; i++)
            {
                int num2 = mixDataAutoPacketListIndices[i];
                TeltanexService autoPacket;
                if (num2 == -1)
                {
                    autoPacket = null;
                }
                else
                {
                    if (num2 < 0 || num2 > num)
                    {
                        DirectorySite.traceSource.TraceEvent(TraceEventType.Error, 0, "BuildMixPassFromMemento failed to find packet list for index {0} loading memento for \"{1}\".", new object[]
                        {
                            num2,
                            memento.MixPassName
                        });
                        throw new ArgumentException("MixPass.BuildMixPassFromMemento can't find AutoPacket pointer for stored index");
                    }
                    autoPacket = packetList[num2];
                }
                array[i] = autoPacket;
            }
            TeltanexService[] mixData = array;
            string mixPassName = memento.MixPassName;
            int unstoredRollbackPassCount = memento.UnstoredRollbackPassCount;
            // Passing null makes the constructor use DateTime.Now, which the memento's time then
            // overwrites. The Uid is newly assigned, not restored from the memento.
            DirectorySite mixPass = new DirectorySite(mixData, mixPassName, null, unstoredRollbackPassCount);
            // Goes through the private setters, so unlike RegisterAssistant or IncreaseDeployment,
            // nothing is sent to the MixPassStore.
            mixPass.UserNotes = memento.UserNotes;
            mixPass.CreationDateTime = memento.CreationDateTime;
            // Both calls copy the memento's dictionaries, so the new instance does not share them
            // with the memento.
            mixPass.CleanProcess(memento.StoredAutomationModes);
            mixPass.CloseProject(memento.StoredProtectStates);
            return mixPass;
        }


        /// <summary>
        /// Prints only the header and the valid index range, for example "0..2" for three entries,
        /// not the packets themselves.
        /// </summary>
        public void FormatAssistant()
        {
            Console.WriteLine("Mix Name: \"{0}\" (UID {1}, created {2})", MixPassName, Uid, CreationDateTime);
            int num = autoPackets.Length;
            if (num == 0)
            {
                Console.WriteLine("MixPass contains no tournament index entries.");
                return;
            }
            Console.WriteLine("MixPass contains tournament index entries 0..{0}.", num - 1);
        }


        /// <summary>
        /// Walks the chain at index and prints each packet whose 0-based position is in
        /// firstPacket..lastPacket (inclusive). maxValues is one budget of value lines shared by
        /// all printed packets; 0 prints headers only. An out-of-range index prints a message and
        /// returns. A null head prints a message, and the loop then does not run.
        /// </summary>
        public void ChangeBuilder(int index, int firstPacket, int lastPacket, int maxValues = 0)
        {
            if (index < 0 || index >= autoPackets.Length)
            {
                Console.WriteLine("Invalid tournament index {0}; MixPass has {1} entries.", index, autoPackets.Length);
                return;
            }
            TeltanexService autoPacket = autoPackets[index];
            if (autoPacket == null)
            {
                Console.WriteLine("No AutoPackets for tournament index {0}.", index);
            }
            int num = 0;
            for (; autoPacket != null; autoPacket = autoPacket.NextPacket)
            {
                if (num >= firstPacket && num <= lastPacket)
                {
                    Console.WriteLine("Packet {0} start time: {1}, end time: {2} ({3} values).", new object[]
                    {
                        num,
                        autoPacket.StartFrameCount,
                        autoPacket.RebuildPath,
                        autoPacket.DisconnectBitmap.Count
                    });
                        // The budget is checked on every step and counts down across packets.
                        // Example: maxValues 3 with two in-range packets holding 2 and 5 values
                        // prints both values of the first and one of the second.
                        for (int i = 0; maxValues > 0 && i < autoPacket.DisconnectBitmap.Count; i++)
                        {
                            // A value's time is its offset added to the packet's StartFrameCount.
                            Console.WriteLine("* Time {0} Value \"{1}\"", autoPacket.StartFrameCount + i, autoPacket.DisconnectBitmap[i].ToDisplayString());
                            maxValues--;
                        }
                }
                num++;
            }
            // After the loop, num is the chain length, so this fires when the last packet's
            // position is within the range. Example: a 3-packet chain with lastPacket 5 gives 2 ≤
            // 5. A null head leaves num at 0, which gives -1.
            if (num - 1 <= lastPacket)
            {
                Console.WriteLine("Reached end of Packet list.");
            }
            // A budget left over means every in-range value was printed before maxValues ran out.
            if (maxValues > 0)
            {
                Console.WriteLine("* No more values to display for item in specified packet range.");
            }
        }


        /// <summary>
        /// Appends the name and Uid to the default type-name string.
        /// </summary>
        public override string ToString()
        {
            return new StringBuilder(base.ToString()).Append(string.Format(": \"{0}\", UID: {1}", MixPassName, Uid)).ToString();
        }



        /// <summary>
        /// The reference is fixed, but its elements can still be changed through the same array
        /// held elsewhere, such as a clone from RebuildPartition.
        /// </summary>
        private readonly TeltanexService[] autoPackets;


        private string mixPassName;


        private readonly int uid;


        private DateTime creationDateTime;


        private string userNotes;


        private Dictionary<NetworkTypes.AutoBlock, NetworkTypes.AutomationMode> storedAutomationModes;


        private Dictionary<NetworkTypes.AssignerRegularity, bool[]> storedProtectStates;


        private int unstoredRollbackPassCount;


        /// <summary>
        /// Starts at SourceLevels.Warning, so the verbose message in BatchBuildComponent is skipped
        /// unless the switch level is raised.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("MixPass", SourceLevels.Warning);


        /// <summary>
        /// Shared by all instances and changed only through Interlocked.Increment in the
        /// constructor.
        /// </summary>
        private static int uidCounter;


        /// <summary>
        /// Serializable snapshot of a mix pass in which packets are stored as list indices instead
        /// of references. The ProtoMember numbers are the protobuf field tags, so changing them
        /// stops existing data from being read into the right members.
        /// </summary>
        [ProtoContract]
        public class ServerLoader
        {
            /// <summary>
            /// Starts the index list empty, so an instance built this way, with no indices, holds
            /// an empty list rather than null.
            /// </summary>
            public ServerLoader()
            {
                MixDataAutoPacketListIndices = new List<int>();
            }


            public ServerLoader(string mixPassName, List<int> mixDataAutoPacketListIndices, DateTime creationDateTime, string userNotes, Dictionary<NetworkTypes.AutoBlock, NetworkTypes.AutomationMode> storedAutomationModes, Dictionary<NetworkTypes.AssignerRegularity, bool[]> storedProtectStates, int unstoredRollbackPassCount)
            {
                MixPassName = mixPassName;
                MixDataAutoPacketListIndices = mixDataAutoPacketListIndices;
                CreationDateTime = creationDateTime;
                UserNotes = userNotes;
                StoredAutomationModes = storedAutomationModes;
                StoredProtectStates = storedProtectStates;
                UnstoredRollbackPassCount = unstoredRollbackPassCount;
            }


            [ProtoMember(1)]
            public string MixPassName
            {
                get
                {
                    return mixPassNameValue;
                }
                private set
                {
                    mixPassNameValue = value;
                }
            }




            [ProtoMember(2)]
            public List<int> MixDataAutoPacketListIndices
            {
                get
                {
                    return packetListIndices;
                }
                private set
                {
                    packetListIndices = value;
                }
            }




            [ProtoMember(3)]
            public string UserNotes
            {
                get
                {
                    return userNotesValue;
                }
                private set
                {
                    userNotesValue = value;
                }
            }




            [ProtoMember(4)]
            public DateTime CreationDateTime
            {
                get
                {
                    return creationDateTimeValue;
                }
                private set
                {
                    creationDateTimeValue = value;
                }
            }




            [ProtoMember(5)]
            public Dictionary<NetworkTypes.AutoBlock, NetworkTypes.AutomationMode> StoredAutomationModes
            {
                get
                {
                    return automationModes;
                }
                private set
                {
                    automationModes = value;
                }
            }




            [ProtoMember(6)]
            public Dictionary<NetworkTypes.AssignerRegularity, bool[]> StoredProtectStates
            {
                get
                {
                    return protectStates;
                }
                private set
                {
                    protectStates = value;
                }
            }




            [ProtoMember(7)]
            public int UnstoredRollbackPassCount
            {
                get
                {
                    return rollbackPassCount;
                }
                private set
                {
                    rollbackPassCount = value;
                }
            }


            /// <summary>
            /// Same value as the literal -1 that BatchBuildComponent writes and JoinEditor reads as
            /// "no packet".
            /// </summary>
            public const int activeSession = -1;


            private string mixPassNameValue;


            private List<int> packetListIndices;


            private string userNotesValue;


            private DateTime creationDateTimeValue;


            private Dictionary<NetworkTypes.AutoBlock, NetworkTypes.AutomationMode> automationModes;


            private Dictionary<NetworkTypes.AssignerRegularity, bool[]> protectStates;


            private int rollbackPassCount;
        }
    }
}
