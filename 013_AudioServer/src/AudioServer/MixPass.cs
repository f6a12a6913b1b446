using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using ProtoBuf;
using PRIRORA.AudioServer.Automation;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;
using DockingPaneProvider = AudioServer.AutoPacket;

namespace AudioServer
{
	/// <summary>
	/// Represents a MixPass - an entity that holds the recorded packets for each tournament index, together with
	/// automation and protection state.
	/// </summary>
	internal class MixPass
	{
		#region Private Class Data
		/// <summary>
		/// Packet slots - one per tournament index. We hold a reference to this so we can't
		/// accidently mess with another MixPass's packets, as an array cannot be changed once created.
		/// </summary>
		private readonly DockingPaneProvider[] mixData;

		private string mixPassName;
		private readonly int uid;

		/// <summary>
		/// Creation date/time.
		/// </summary>
		private DateTime creationDateTime;

		private string userNotes;
		private Dictionary<AutoBlock, AutomationMode> storedAutomationModes;
		private Dictionary<AssignerRegularity, bool[]> storedProtectStates;
		private int unstoredRollbackPassCount;
		#endregion

		#region Private Static Data
		/// <summary>
		/// Source for debugging trace messages.
		/// </summary>
		private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("MixPass", SourceLevels.Warning);

		/// <summary>
		/// The last unique MixPass ID generated.
		/// </summary>
		private static int lastUid = 0;
		#endregion

		#region Constructors
		/// <summary>
		/// Initialize a new instance of the <see cref="MixPass"/> class from the minimal information that is
		/// absolutely necessary - tournament index slots containing Packets and a mix name.
		/// Other values are initialized to defaults.
		/// </summary>
		/// <param name="mixData">Packet list, one per tournament index.</param>
		/// <param name="mixPassName">Name of mix pass (can be changed later) - needn't be unique.</param>
		/// <param name="creationDateTime">An optional creation date/time - now if not specified.</param>
		/// <param name="unstoredRollbackPassCount">Initial value for number of unstored roll-back passes required (defaults to 1).</param>
		public MixPass(DockingPaneProvider[] mixData, string mixPassName, DateTime? creationDateTime = null, int unstoredRollbackPassCount = 1)
		{
			PriroraAssert.Assert(mixData != null, "Attempt to create MixPass with null mixData");

			// Interlocked.Increment keeps IDs distinct when passes are built on several threads at
			// once; the first pass gets 1, and the counter is never reset or reused.
			this.uid = Interlocked.Increment(ref MixPass.lastUid);

			// The array is kept by reference, and Clone passes the same array on, so a copy's
			// slots are the source's slots.
			this.mixData = mixData;
			this.MixPassName = mixPassName;
			this.CreationDateTime = creationDateTime ?? DateTime.Now;
			this.UserNotes = String.Empty;
			this.UnstoredRollbackPassCount = unstoredRollbackPassCount;
		}

		/// <summary>
		/// Initialize a new instance of the <see cref="MixPass"/> class by specifying the packet list and an existing MixPass.
		/// </summary>
		/// <param name="mixData">Packet list, one per tournament index.</param>
		/// <param name="source">The existing <see cref="MixPass"/> from which to copy all settings other than the packet list.</param>
		public MixPass(DockingPaneProvider[] mixData, MixPass source)
			: this(mixData, source.MixPassName, source.CreationDateTime, source.UnstoredRollbackPassCount)
		{
			this.UserNotes = source.UserNotes;

			// These dictionaries are shared with the source by reference, not copied, so a clone
			// and its source hold the same instances until one of them is given new tables through
			// a setter.
			this.storedAutomationModes = source.storedAutomationModes;
			this.storedProtectStates = source.storedProtectStates;
		}

		/// <summary>
		/// Initialize a new instance of the <see cref="MixPass"/> class (basically clone) - for use by Clone.
		/// </summary>
		/// <param name="source"><see cref="MixPass"/> to copy.</param>
		private MixPass(MixPass source)
			: this(source.mixData, source)
		{
		}
		#endregion

		#region Public Properties

		/// <summary>
		/// Gets packet list, one per tournament index.
		/// </summary>
        public IReadOnlyList<DockingPaneProvider> MixData
		{
			get { return this.mixData; }
		}

		/// <summary>
		/// Gets the name for this <see cref="MixPass"/> (can be changed).
		/// </summary>
		public string MixPassName
		{
			get { return this.mixPassName; }
			private set { this.mixPassName = value; }
		}

		/// <summary>
		/// Gets a unique integer identifier for this object.
		/// </summary>
		public int Uid
		{
			get { return this.uid; }
		}

		/// <summary>
		/// Gets the date and time at which this MixPass was created.
		/// </summary>
		public DateTime CreationDateTime
		{
			get { return this.creationDateTime; }
			private set { this.creationDateTime = value; }
		}

		/// <summary>
		/// Gets user notes for the MixPass.
		/// </summary>
		public string UserNotes
		{
			get { return this.userNotes; }
			private set { this.userNotes = value; }
		}

		/// <summary>
		/// Gets a dictionary containing a user-defined <see cref="AutomationMode"/> value for each <see cref="AutoBlock"/> for which the MixPass
		/// holds a value. To replace this value, use the <see cref="MixPass.SetStoredAutomationModes"/> method.
		/// </summary>
		public IReadOnlyDictionary<AutoBlock, AutomationMode> StoredAutomationModes
		{
			get { return this.storedAutomationModes; }
		}

		/// <summary>
		/// Gets a dictionary containing an array of user-defined protect status values for each <see cref="AssignerRegularity"/>'s associated IOs.
		/// To store changes made to this array, use the <see cref="MixPass.SetStoredProtectStates"/> method.
		/// </summary>
		public IReadOnlyDictionary<AssignerRegularity, bool[]> StoredProtectStates
		{
			get { return this.storedProtectStates; }
		}

		/// <summary>
		/// Gets the number of unstored mix passes that can be left before an automatic save to disk occurs.
		/// </summary>
		public int UnstoredRollbackPassCount
		{
			get { return this.unstoredRollbackPassCount; }
			private set { this.unstoredRollbackPassCount = value; }
		}
		#endregion

		#region Public Instance Methods

		/// <summary>
		/// Sets the name of the MixPass.
		/// </summary>
		/// <param name="name">New name.</param>
		public void SetName(string name)
		{
			if (String.IsNullOrWhiteSpace(name))
			{
				MixPass.traceSource.TraceEvent(TraceEventType.Warning, 0, "SetName given blank name - ignoring.");
			}
			else
			{
				this.MixPassName = name;

				// The pass is removed from the store and added back after the rename, so anything
				// the store keys or orders by name sees the new value.
				QueueInvoker store = AutomationSystem.TheAutomationSystem.MixPassStore;
				store.RemoveResource(this);
				store.AllocateToolbar(this);
			}
		}

		/// <summary>
		/// Sets the date/time when the MixPass was created.
		/// </summary>
		/// <param name="creationDateTime">Date/time to use.</param>
		public void SetCreationDateTime(DateTime creationDateTime)
		{
			this.CreationDateTime = creationDateTime;

			// The creation time is removed and re-added for the same reason as a rename, since the
			// store may order passes by this value.
			QueueInvoker store = AutomationSystem.TheAutomationSystem.MixPassStore;
			store.RemoveResource(this);
			store.AllocateToolbar(this);
		}

		/// <summary>
		/// Sets new user notes for the MixPass.
		/// </summary>
		/// <param name="notes">New user notes. If <paramref name="notes"/> is <c>null</c>, the assertion dialog box appears (debug build only) - in runtime build,
		/// null is treated as an empty string.</param>
		public void SetUserNotes(string notes)
		{
			if (notes == null)
			{
				// Null becomes empty before the assert, so a build that continues past the assert
				// still stores a non-null string.
				notes = String.Empty;
				PriroraAssert.Assert(false, "MixPass.SetUserNotes given null notes string.");
			}

			this.UserNotes = notes;

			QueueInvoker store = AutomationSystem.TheAutomationSystem.MixPassStore;
			// Notes take a different store call from name and time before the pass is allocated
			// again.
			store.RebuildBookmark(this);
			store.AllocateToolbar(this);
		}

		/// <summary>
		/// Sets the MixPass automation mode table.
		/// </summary>
		/// <param name="modes">Dictionary mapping <see cref="AutoBlock"/> to <see cref="AutomationMode"/>.
		/// Use setting <c>null</c> to clear the memorized data.</param>
		public void SetStoredAutomationModes(IReadOnlyDictionary<AutoBlock, AutomationMode> modes)
		{
			if (modes == null)
			{
				this.storedAutomationModes = null;
			}
			else
			{
				// The entries are copied into a dictionary of our own, so later changes to the
				// caller's table are not seen here; the bool arrays in protect states, however,
				// are still shared.
				this.storedAutomationModes = modes.ToDictionary(entry => entry.Key, entry => entry.Value);
			}
		}

		/// <summary>
		/// Set the protect state to be remembered for each <see cref="AssignerRegularity"/> of this MixPass - each array corresponds to one AssignerRegularity.
		/// </summary>
		/// <param name="protectStates">A dictionary mapping AssignerRegularity to bool array, or null to clear all data.</param>
		public void SetStoredProtectStates(IReadOnlyDictionary<AssignerRegularity, bool[]> protectStates)
		{
			if (protectStates == null)
			{
				this.storedProtectStates = null;
			}
			else
			{
				// Only the dictionary is copied; each bool[] value stays the caller's array, so
				// writing to it changes the stored state.
				this.storedProtectStates = protectStates.ToDictionary(entry => entry.Key, entry => entry.Value);
			}
		}

		/// <summary>
		/// Sets the <see cref="MixPass.UnstoredRollbackPassCount"/>.
		/// </summary>
		/// <param name="count">The new <see cref="MixPass.UnstoredRollbackPassCount"/> (1 for conventional mode, other values for multiple backups), or
		/// 0 for all passes stored to disk.</param>
		public void SetUnstoredRollbackPassCount(int count = 0)
		{
			this.UnstoredRollbackPassCount = count;
		}

		/// <summary>
		/// Makes a copy of this instance. The copy shares the packet list and copies the name, user notes and stored settings.
		/// </summary>
		/// <returns>A new MixPass, with the configured settings of this instance.</returns>
		public MixPass Clone()
		{
			return new MixPass(this);
		}

		public Memento GenerateMemento(Dictionary<DockingPaneProvider, int> packetIndices, HashSet<int> discardedIndices)
		{
			// Each slot becomes an index into the shared packet list so that the saved form holds
			// no object references. For example, slots [A, null, B] with A→0 and B→5 give [0, -1,
			// 5].
			int count = this.MixData.Count;
			var indices = new List<int>(count);

			// Scan through our packet list turning pointers into indices in the packet list. Use value -1
			// to indicate a null packet.
			for (int i = 0; i < count; i++)
			{
				int packetIndex;
				// A discarded slot is saved as empty even when it holds a packet, and its packet
				// need not be in packetIndices.
				if (discardedIndices.Contains(i))
				{
					packetIndex = Memento.NoPacketIndex;
					if (MixPass.traceSource.Switch.ShouldTrace(TraceEventType.Verbose))
						MixPass.traceSource.TraceEvent(TraceEventType.Verbose, 0, "GenerateMemento setting autoPacketListIndex to NoPacketIndex for MixData index {0} in MixPass \"{1}\" as it's discarded.", i, this.MixPassName);
				}
				else
				{
                    DockingPaneProvider packet = this.MixData[i];
					if (packet == null)
					{
						packetIndex = Memento.NoPacketIndex;
					}
					else if (!packetIndices.TryGetValue(packet, out packetIndex))
					{
						MixPass.traceSource.TraceEvent(TraceEventType.Error, 0, "GenerateMemento failed to find packet list index for an entry when saving \"{0}\".", new object[] { this.MixPassName });
						throw new ArgumentException("MixPass.GenerateMemento can't find packet list index");
					}
				}

				indices.Add(packetIndex);
			}

			// The dictionaries are passed by reference and are not copied here.
			return new Memento(this.MixPassName, indices, this.CreationDateTime, this.UserNotes, this.storedAutomationModes, this.storedProtectStates, this.UnstoredRollbackPassCount);
		}

		public static MixPass BuildMixPassFromMemento(Memento memento, DockingPaneProvider[] packets)
		{
			int count = memento.MixDataAutoPacketListIndices.Count;
			DockingPaneProvider[] mixData = new DockingPaneProvider[count];

			int maxIndex = packets.Length - 1;

			for (int i = 0; i < count; ++i)
			{
				int index = memento.MixDataAutoPacketListIndices[i];
				DockingPaneProvider packet;
				// -1 matches Memento.NoPacketIndex and restores an empty slot.
				if (index == -1)
				{
				    packet = null;
				}
				else
				{
				    // Any other negative index, or one past the end of the packet array, means the
				    // memento and the packet list do not match, so loading stops.
				    if (index < 0 || index > maxIndex)
				    {
                        MixPass.traceSource.TraceEvent(TraceEventType.Error, 0, "BuildMixPassFromMemento failed to find packet list for index {0} loading memento for \"{1}\".", new object[] { index, memento.MixPassName });
				        throw new ArgumentException("MixPass.BuildMixPassFromMemento can't find AutoPacket pointer for stored index");
				    }

				    packet = packets[index];
				}

			    mixData[i] = packet;
			}

			// Passing null as the time only satisfies the constructor; the initializer then
			// replaces it with the saved time, and the empty notes with the saved notes.
			var mixPass = new MixPass(mixData, memento.MixPassName, null, memento.UnstoredRollbackPassCount)
			{
				UserNotes = memento.UserNotes,
				CreationDateTime = memento.CreationDateTime
			};

			// The setters copy the memento's dictionaries, so the new pass does not share them
			// with the memento; bool arrays are still shared.
			mixPass.SetStoredAutomationModes(memento.StoredAutomationModes);
			mixPass.SetStoredProtectStates(memento.StoredProtectStates);

			return mixPass;
		}

		/// <summary>
		/// Prints summary information about the <see cref="MixPass"/> to the standard output.
		/// </summary>
		public void PrintSummary()
		{
			Console.WriteLine("Mix Name: \"{0}\" (UID {1}, created {2})", this.MixPassName, this.Uid, this.CreationDateTime);

			int numPackets = this.mixData.Length;
			if (numPackets == 0)
			{
				Console.WriteLine("MixPass contains no tournament index entries.");
			}
			else
			{
				Console.WriteLine("MixPass contains tournament index entries 0..{0}.", numPackets - 1);
			}
		}

		/// <summary>
		/// Prints information about the specified range of Packets in the specified tournament index.
		/// </summary>
		/// <param name="index">The tournament index to view.</param>
		/// <param name="start">First packet to display.</param>
		/// <param name="end">Last packet to display.</param>
		/// <param name="valueMax">Optional maximum number of packet values to display.</param>
		public void PrintPackets(int index, int start, int end, int valueMax = 0)
		{
			if (index < 0 || index >= this.mixData.Length)
			{
				Console.WriteLine("Invalid tournament index {0}; MixPass has {1} entries.", index, this.mixData.Length);
				return;
			}

			DockingPaneProvider packet = this.mixData[index];
			if (packet == null)
			{
				Console.WriteLine("No AutoPackets for tournament index {0}.", index);
			}

			int packetIndex = 0;
			int remainingValueMax = valueMax;

			// Packets for a slot form a chain through NextPacket. The walk goes to the end of the
			// chain even after passing end, so that packetIndex ends up holding the chain length.
			while (packet != null)
			{
				if (packetIndex >= start && packetIndex <= end)
				{
					Console.WriteLine("Packet {0} start time: {1}, end time: {2} ({3} values).",
						packetIndex, packet.StartFrameCount, packet.EndFrameCount, packet.Values.Count);

					// valueMax is a total across all packets printed, not per packet. The default
					// of 0 prints headers only.
					for (int i = 0; remainingValueMax > 0 && i < packet.Values.Count; ++i)
					{
						Console.WriteLine("* Time {0} Value \"{1}\"", packet.StartFrameCount + i, packet.Values[i].ToDisplayString());
						--remainingValueMax;
					}
				}

				packetIndex++;
				packet = packet.NextPacket;
			}

			// packetIndex - 1 is the last packet in the chain; when it is at or before end, the
			// chain ran out inside the requested range.
			if (packetIndex - 1 <= end)
			{
				Console.WriteLine("Reached end of Packet list.");
			}

			if (remainingValueMax > 0)
			{
				Console.WriteLine("* No more values to display for item in specified packet range.");
			}
		}
		#endregion

		#region Public Overrides

		/// <summary>
		/// Returns a string representation of this instance (returns a string containing the MixPass name and UID).
		/// </summary>
		/// <returns>A string representation of this instance.</returns>
		public override string ToString()
		{
			return new StringBuilder(base.ToString()).Append(String.Format(": \"{0}\", UID: {1}", this.MixPassName, this.Uid)).ToString();
		}
		#endregion

		#region Serializable Memento Class
		/// <summary>
		/// Serializable <see cref="MixPass"/> state used to save <see cref="MixPass"/>es to disk in memory engine
		/// storage format. The member properties of this class are those that are saved in the memento.
		/// </summary>
		[ProtoContract]
		public class Memento
		{
			/// <summary>
			/// Treat tournament index values equal to this as memos of <c>null</c>.
			/// </summary>
			public const int NoPacketIndex = -1;

			#region Private Fields
			private string mixPassName;
			private List<int> mixDataAutoPacketListIndices;
			private string userNotes;
			private DateTime creationDateTime;
			private Dictionary<AutoBlock, AutomationMode> storedAutomationModes;
			private Dictionary<AssignerRegularity, bool[]> storedProtectStates;
			private int unstoredRollbackPassCount;
			#endregion

			#region Constructors
			/// <summary>
			/// Initializes a new instance of the <see cref="MixPass.Memento"/> class. Parameterless constructor for deserialization.
			/// </summary>
			public Memento()
			{
				// The list is created here so that a deserialized memento with no indices holds an
				// empty list, not null.
				this.MixDataAutoPacketListIndices = new List<int>();
			}

			/// <summary>
			/// Initializes a new instance of the <see cref="MixPass.Memento"/> class with the specified mix pass data.
			/// </summary>
			/// <param name="mixPassName">The <see cref="MixPass.MixPassName">MixPass name</see>.</param>
			/// <param name="mixDataAutoPacketListIndices">Tournament index slots' packets to store as a list of memory engine store indices.</param>
			/// <param name="creationDateTime">The <see cref="MixPass.CreationDateTime">creation date and time</see>.</param>
			/// <param name="userNotes">MixPass <see cref="MixPass.UserNotes">user notes</see>.</param>
			/// <param name="storedAutomationModes">The <see cref="MixPass.StoredAutomationModes">automation modes</see>.</param>
			/// <param name="storedProtectStates">The <see cref="MixPass.StoredProtectStates">protect states</see>.</param>
			/// <param name="unstoredRollbackPassCount">How many unstored MixPasses can we accumulate before a disk save occurs.</param>
			public Memento(string mixPassName, List<int> mixDataAutoPacketListIndices, DateTime creationDateTime, string userNotes, Dictionary<AutoBlock, AutomationMode> storedAutomationModes, Dictionary<AssignerRegularity, bool[]> storedProtectStates, int unstoredRollbackPassCount)
			{
				this.MixPassName = mixPassName;
				this.MixDataAutoPacketListIndices = mixDataAutoPacketListIndices;
				this.CreationDateTime = creationDateTime;
				this.UserNotes = userNotes;
				this.StoredAutomationModes = storedAutomationModes;
				this.StoredProtectStates = storedProtectStates;
				this.UnstoredRollbackPassCount = unstoredRollbackPassCount;
			}
			#endregion

			#region Serializable Properties
			/// <summary>
			/// Gets the MixPass name.
			/// </summary>
			[ProtoMember(1)]
			public string MixPassName
			{
				get { return this.mixPassName; }
				private set { this.mixPassName = value; }
			}

			/// <summary>
			/// Gets a List of memory engine store indices corresponding to each MixData instance's tournament index list - these are the autopackets that need to be saved.
			/// </summary>
			[ProtoMember(2)]
			public List<int> MixDataAutoPacketListIndices
			{
				get { return this.mixDataAutoPacketListIndices; }
				private set { this.mixDataAutoPacketListIndices = value; }
			}

			/// <summary>
			/// Gets the mix pass's user notes.
			/// </summary>
			[ProtoMember(3)]
			public string UserNotes
			{
				get { return this.userNotes; }
				private set { this.userNotes = value; }
			}

			/// <summary>
			/// Gets the date/time of creation of this MixPass.
			/// </summary>
			[ProtoMember(4)]
			public DateTime CreationDateTime
			{
				get { return this.creationDateTime; }
				private set { this.creationDateTime = value; }
			}

			/// <summary>
			/// Gets a dictionary containing a user-defined <see cref="AutomationMode"/> value for each <see cref="AutoBlock"/> for which the MixPass holds a value.
			/// </summary>
			[ProtoMember(5)]
			public Dictionary<AutoBlock, AutomationMode> StoredAutomationModes
			{
				get { return this.storedAutomationModes; }
				private set { this.storedAutomationModes = value; }
			}

			/// <summary>
			/// Gets a dictionary containing an array of user-defined protect status values for each <see cref="AssignerRegularity"/>'s associated IOs.
			/// </summary>
			[ProtoMember(6)]
			public Dictionary<AssignerRegularity, bool[]> StoredProtectStates
			{
				get { return this.storedProtectStates; }
				private set { this.storedProtectStates = value; }
			}

			/// <summary>
			/// Gets how many unstored MixPasses can we accumulate before a disk save occurs.
			/// </summary>
			[ProtoMember(7)]
			public int UnstoredRollbackPassCount
			{
				get { return this.unstoredRollbackPassCount; }
				private set { this.unstoredRollbackPassCount = value; }
			}
			#endregion
		}
		#endregion
	}
}
