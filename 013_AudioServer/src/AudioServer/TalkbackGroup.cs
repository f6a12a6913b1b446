/*
 * Models the audio server's talkback groups. EmulatorInfo builds one DriveQueue for each
 * talkback-group number and looks groups up by number. Each DriveQueue keeps a lock-guarded set of
 * ClientDictionary members. Whenever that set changes, it republishes the members' stream ids as a
 * path list, and it keeps its momentary talkback input valid only while the set has members. When
 * a group's talkback switches, EnableResource passes the change on to each member, but it holds
 * back a switch-off for any member that another talking group still contains. WindowAttribute
 * supplies each group's editable name text.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// Text function holding the name of a talkback group.
    /// </summary>
    class WindowAttribute : TextGenericFunction
    {
        /// <summary>
        /// Shared by every group name function as the label path handed to its assigner function.
        /// </summary>
        private static readonly string[] labelPath = new[] { "Name", "TB Group Name" };

        /// <summary>
        /// The starting text is built from the group number, so group 3 starts as "Group 3". The
        /// function is wired to an assigner function, showfile storage and no grouping.
        /// </summary>
        public WindowAttribute(string name, AssignerRegularity regularity, int groupNumber, int index)
            : base(new TextValueEventArgs("Group " + groupNumber), true)
        {
            this.SetFunctions(new TextGenericAssignerFunction(name, regularity, groupNumber,
                                                               index, labelPath, this),
                         new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Misc),
                         new NoGenericGrouping(this));
        }

        /// <summary>
        /// No hardware for talkback group atom.
        /// </summary>
        protected override void UpdateHardware()
        {
        }
    }

    /// <summary>
    /// Processing block for talkback groups.
    /// </summary>
    class DriveQueue : ProcessingBlock
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("TalkbackGroupProcessingBlock",SourceLevels.Warning);

        private readonly int groupNumber;

        private const AssignerRegularity regularity = AssignerRegularity.PerTalkbackGroup;

        /// <summary>
        /// Reads and writes of this set happen only while syncObject is held. Callers that need to
        /// iterate outside the lock use AssignedClientsSnapshot.
        /// </summary>
        private readonly HashSet<ClientDictionary> assignedClients;
        private readonly Object syncObject;

        private readonly AssistantList talkbackIn;
        private readonly GroupList assignedPaths;

        /// <summary>
        /// Every constructed group adds itself here, and nothing removes it. EnableResource scans
        /// this list to find other groups that share a member.
        /// </summary>
        private static readonly List<DriveQueue> allGroups = new List<DriveQueue>();

        public DriveQueue(int groupNumber)
            : base(AssignerRegularity.PerTalkbackGroup, groupNumber, AutoSection.Talkback, LedColourType.Orange, true, false)
        {
            this.assignedClients = new HashSet<ClientDictionary>();
            this.syncObject = new Object();

            this.groupNumber = groupNumber;

            this.StoreFunction(new WindowAttribute("PathLabel", AssignerRegularity.PerTalkbackGroup, groupNumber, 0));

            this.StoreAssignerFunction(this.assignedPaths = new GroupList("TalkbackGroupAssignedPaths", AssignerRegularity.PerTalkbackGroup, groupNumber, 0));
            this.StoreFunction(this.talkbackIn = new AssistantList("TalkbackGroupIn", AssignerRegularity.PerTalkbackGroup, groupNumber, 0, this));
            // A new group has no members, so its talkback input starts invalid. QuoteGroup makes
            // it valid when a member is added, and SortComponent makes it invalid again when the
            // last member leaves.
            this.talkbackIn.GenericAssignerFunction.SetValidity(false);
            new LatchToMomentarySwitch(this.talkbackIn.GenericAssignerFunction.Id, "Momentary.TalkbackGroupIn",
                                                                true, null);

            // Registration happens last, after the group's functions exist, because other groups
            // read talkbackIn through IsTalkbackActive.
            allGroups.Add(this);
        }

        private bool IsTalkbackActive
        {
            get
            {
                return this.talkbackIn.CurrentBoolValue.BoolValue;
            }
        }

        /// <summary>
        /// Return a snapshot of the clients assigned to the group.
        /// </summary>
        private HashSet<ClientDictionary> AssignedClientsSnapshot
        {
            get
            {
                HashSet<ClientDictionary> users;
                lock (syncObject)
                {
                    // Copying under the lock lets EnableResource loop over members and take other
                    // groups' locks without holding this group's lock.
                    users = new HashSet<ClientDictionary>(assignedClients);
                }
                return users;
            }
        }

        /// <summary>
        /// Assigns a ClientDictionary to the talkback group.
        /// </summary>
        /// <param name="client">The Client Dictionary to assign.</param>
        /// <returns>true if the Client Dictionary was not already assigned.</returns>
        public bool QuoteGroup(ClientDictionary client)
        {
            Boolean added;

            lock (syncObject)
            {
                trace.TraceEvent(TraceEventType.Information, 0,
                                          "Assigning {0} to talkback group {1}.",
                                          client.FindStream, this.groupNumber);
                added = this.assignedClients.Add(client);
            }

            // Only a real change republishes the paths. Adding a client that is already a member
            // returns false and leaves everything unchanged.
            if (added)
            {
                this.PublishAssignedPaths();
                this.talkbackIn.GenericAssignerFunction.SetValidity(true);
            }
            return added;
        }

        /// <summary>
        /// Remove a Client Dictionary from the talkback group.
        /// </summary>
        /// <param name="client">The Client Dictionary to remove.</param>
        /// <returns>true if the Client Dictionary was in the group and removed.</returns>
        public Boolean SortComponent(ClientDictionary client)
        {
            Boolean completed;

            lock (syncObject)
            {
                trace.TraceEvent(TraceEventType.Information, 0,
                                          "Deassigning {0} from talkback group {1}.",
                                          client.FindStream, this.groupNumber);
                completed = this.assignedClients.Remove(client);
            }

            // A result of 0 from the publish means the last member has just gone. Talkback is
            // forced off before the input is made invalid, so an empty group cannot stay talking.
            if (completed && this.PublishAssignedPaths() == 0)
            {
                this.talkbackIn.SetValue(BoolValueEventArgs.False, false, FunctionNewValueOrigin.Unknown);
                this.talkbackIn.GenericAssignerFunction.SetValidity(false);
            }
            return completed;
        }

        /// <summary>
        /// Builds the path list under the lock, then deploys it outside the lock. Returns how many
        /// paths were published, which equals the member count because the set holds no duplicates.
        /// </summary>
        private int PublishAssignedPaths()
        {
            PathListValueEventArgs past = null;

            lock (this.syncObject)
            {
                // An empty group publishes null rather than an empty list, and that null is what
                // makes the return value 0.
                if (this.assignedClients.Count > 0)
                {
                    List<PathListValueEventArgs.PathId> list = new List<PathListValueEventArgs.PathId>(this.assignedClients.Count);
                    foreach (var client in this.assignedClients)
                    {
                        FunctionId id = client.FindStream;
                        // Each path id is taken from the client's FindStream id, using its
                        // Regularity and Regular.
                        list.Add(new PathListValueEventArgs.PathId(id.Regularity, id.Regular));
                    }
                    past = new PathListValueEventArgs(list);
                }
            }

            this.assignedPaths.DeployLine(past);
            return past == null ? 0 : past.PathIds.Count;
        }

        /// <summary>
        /// Switching on is always passed to every member. Switching off is passed only to members
        /// that no other group with active talkback also contains.
        /// </summary>
        public void EnableResource(Boolean active)
        {
            Boolean complete;
            foreach (var user in this.AssignedClientsSnapshot)
            {
                bool consequently = false;
                if (active)
                {
                    consequently = true;
                }
                else
                {

                    // For example, a client is in groups 1 and 2 and group 2 is talking. When
                    // group 1 switches off, the loop finds group 2, complete becomes false, and
                    // the client is not told to go inactive.
                    complete = true;
                    foreach (var group in allGroups)
                    {
                        // The group being switched is skipped, because its own talkback state is
                        // the one that is changing.
                        if (group == this)
                        {
                            continue;
                        }
                        if (group.IsTalkbackActive)
                        {
                            if (group.AssignedClientsSnapshot.Contains(user))
                            {
                                complete = false;
                            }
                        }
                    }
                    if (complete)
                    {
                        consequently = true;
                    }
                }
                if (consequently)
                {
                    user.CloseResource(active);
                }
            }
        }
    }

    /// <summary>
    /// Holds all talkback groups.
    /// </summary>
    class EmulatorInfo
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("TalkbackGroups",SourceLevels.Warning);
        /// <summary>
        /// Returns the group for a known number. For any other number it logs an error and returns
        /// null, so callers must check for null.
        /// </summary>
        public DriveQueue CheckComponent(int groupNumber)
        {
            DriveQueue result;
            if (this.groups.TryGetValue(groupNumber, out result))
            {
                return result;
            }
            trace.TraceEvent(TraceEventType.Error, 0,
                                      "GetTalkbackGroup given invalid group num {0}.", groupNumber);
            return null;
        }

        private readonly Dictionary<int, DriveQueue> groups = new Dictionary<int, DriveQueue>();

        public EmulatorInfo()
        {
            // Creates one group for each number that the PerTalkbackGroup regularity defines. Each
            // constructor also registers its group in DriveQueue's shared list.
            foreach (var groupNumber in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerTalkbackGroup))
            {
                this.groups[groupNumber] = new DriveQueue(groupNumber);
            }
        }
    }
}
