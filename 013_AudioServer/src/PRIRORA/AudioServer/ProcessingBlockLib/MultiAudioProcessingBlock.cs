/*
 * Groups one master BitmapSettings and an ordered list of slaves into a single snapshottable unit,
 * maps flat line and patch indices onto the slave that owns them, and forwards user-input events
 * from every child. Storing creates a nested memento that holds a master Snapshot plus one
 * Snapshot per slave, and each child writes into its own sub-snapshot. Recall, edit, merge, roll
 * and purge walk those sub-snapshots in the same master-then-slave order. Slave sub-snapshots are
 * matched to children only by list index, so most slave steps are skipped when the counts differ.
 * The block tracks a current memento and an edit memento, which the nested memento sets and clears
 * on its owner, and SelectNode dissolves the group.
 */
using AudioServer;
using PRIRORA.AudioServer;

namespace PRIRORA.AudioServer.ProcessingBlockLib
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;
	using System.Runtime.Serialization;
	using AudioEngineLib;
	using AudioServer.Common.ProcessingBlockLib;
	using GenericFunctionLib;
	using NetworkTypes;
	using ProtoBuf;
	using Severity;
	using AudioServer.Snapshots;

	internal class MultiAudioProcessingBlock : VectorList, ISnapshottable
	{
		/// <summary>
		/// The block group mementos are known to the snapshots' serializers (presets, show files).
		/// </summary>
		static MultiAudioProcessingBlock()
		{
			Snapshots.Snapshot.RegisterKnownMementoType(typeof(MultiAudioProcessingBlockMemento));
		}

		/// <summary>
		/// Only the two snapshot fields carry member attributes, so after deserialization the
		/// owner, instance id and visitor id are defaults. ShowBitmap must be called to rebind an
		/// owner before the owner-forwarding methods do anything beyond tracing an error.
		/// </summary>
		[DataContract]
		[ProtoContract]
		public class MultiAudioProcessingBlockMemento : ISnapshotMemento, ICloneable
		{
			private static readonly SeverityTraceSource CT = new SeverityTraceSource("MultiAudioProcessingBlockMemento");
			/// <summary>
			/// Not serialized. It is set by the owner constructor, copied by Clone and
			/// MemberwiseClone, and rebound by ShowBitmap.
			/// </summary>
			private MultiAudioProcessingBlock m_owner;

			/// <summary>
			/// Kept only for diagnostics in Show and is not serialized. It copies the owner's
			/// UncheckControl, which is the id assigned to that group when it was constructed.
			/// </summary>
			private int m_ownerInstanceId;
			/// <summary>
			/// The protobuf tags 1 and 2 identify the fields in stored presets and show files, so
			/// renumbering them changes how existing data is read.
			/// </summary>
			[DataMember, ProtoMember(1)] private Snapshot m_masterSnap;
			[DataMember, ProtoMember(2)] private List<Snapshot> m_slaveSnaps;

			/// <summary>
			/// Clone does not copy this value, so a clone starts at 0. RollAdd's MemberwiseClone
			/// does carry it over.
			/// </summary>
			private int m_visitorId;

			/// <summary>
			/// Used by Clone, which fills every field itself.
			/// </summary>
			private MultiAudioProcessingBlockMemento()
			{
			}

			/// <summary>
			/// Creates one empty Snapshot per current slave, so slave snapshot i lines up with the
			/// owner's slave i. For example, a group with 3 slaves yields SlaveSnapshots of count
			/// 3.
			/// </summary>
			public MultiAudioProcessingBlockMemento(MultiAudioProcessingBlock owner)
			{
				m_owner = owner;
				m_ownerInstanceId = m_owner.UncheckControl;
				m_masterSnap = new Snapshot();
				m_slaveSnaps = new List<Snapshot>(m_owner.DisposeQueue());

				for (int i = 0; i < m_owner.DisposeQueue(); i++)
				{
					m_slaveSnaps.Add(new Snapshot());
				}
			}

			public Snapshot MasterSnapshot
			{
				get { return m_masterSnap; }
			}

			public List<Snapshot> SlaveSnapshots
			{
				get { return m_slaveSnaps; }
			}

			/// <summary>
			/// Deep-copies the master and each slave snapshot through Snapshot.Clone but shares the
			/// same owner reference. Edits to the clone's snapshots do not reach the source.
			/// </summary>
			public object Clone()
			{
				MultiAudioProcessingBlockMemento newMem = new MultiAudioProcessingBlockMemento();

				newMem.m_owner = m_owner;
				newMem.m_ownerInstanceId = m_ownerInstanceId;
				newMem.m_masterSnap = (Snapshot) m_masterSnap.Clone();
				newMem.m_slaveSnaps = new List<Snapshot>(m_slaveSnaps.Count);
				foreach (var slave in m_slaveSnaps)
				{
					newMem.m_slaveSnaps.Add((Snapshot) slave.Clone());
				}

				return newMem;
			}

			/// <summary>
			/// Makes this memento the owner's current memento before asking the owner to push its
			/// sub-snapshots into the children. The owner reads m_theMemento, so the assignment
			/// must come first.
			/// </summary>
			public void InjectIncoming()
			{
				if (m_owner != null)
				{
					m_owner.m_theMemento = this;
					m_owner.InjectIncomingMemento();
				}
				else
					CT.TraceEvent(TraceEventType.Error, 0,
						"InjectIncoming: NULL processing block!");
			}

			/// <summary>
			/// Same ordering as InjectIncoming, but the children only record their mementos as
			/// current instead of applying incoming values.
			/// </summary>
			public void SetCurrentMemento()
			{
				if (m_owner != null)
				{
					m_owner.m_theMemento = this;
					m_owner.SetCurrentMementoOnChildren();
				}
				else
					CT.TraceEvent(TraceEventType.Error, 0,
						"SetCurrentMemento: NULL processing block!");
			}

			/// <summary>
			/// Clears the owner's current memento and every child's, whether or not this memento
			/// was the current one.
			/// </summary>
			public void ClearSnapshottablesCurrentMemento()
			{
				if (m_owner != null)
					((ISnapshottable) m_owner).ClearCurrentMemento();
				else
					BlockCT.TraceEvent(TraceEventType.Error, 0,
						"ClearSnapshottablesCurrentMemento: NULL processing block!");
			}

			public void Reconnect(bool tryReconnectSlaves)
			{
				CT.TraceEvent(TraceEventType.Error, 0, "Reconnect: Does nothing.");
			}

			public void ReconnectToThis(int regular, AssignerRegularity regularity, bool warningNotExpected = true)
			{
				CT.TraceEvent(TraceEventType.Error, 0,
					"ReconnectToThis: Does nothing.");
			}

			/// <summary>
			/// Applies the version conversion to the master and then to each slave snapshot,
			/// skipping whichever list is null.
			/// </summary>
			public void UpgradeDowngrade(ISnapshot snapshot, int automationVersion,
				GenericFunctionLib.UpgradeDowngrade upgradeDowngrade, List<UpgradeDowngradeMetadata> upgradeDowngradeMetadata)
			{
				if (m_masterSnap != null)
				{
					m_masterSnap.AllUpgradeDowngrade(upgradeDowngrade, automationVersion, upgradeDowngradeMetadata);
				}

				if (m_slaveSnaps != null)
				{
					foreach (Snapshot slaveSnap in m_slaveSnaps)
					{
						slaveSnap.AllUpgradeDowngrade(upgradeDowngrade, automationVersion, upgradeDowngradeMetadata);
					}
				}
			}

			/// <summary>
			/// Rebinds the owner. When asked, it also re-targets every sub-snapshot at the matching
			/// child's Regular and Regularity through ReconnectItems.
			/// </summary>
			public void ShowBitmap(MultiAudioProcessingBlock owner, bool tryReconnectSlaves)
			{
				m_owner = owner;
				if (tryReconnectSlaves)
					m_owner.ReconnectItems(this);
			}

			/// <summary>
			/// Only records this memento as the owner's edit memento. The children are prepared
			/// later, in the owner's FireEditMemento.
			/// </summary>
			public void InjectForEdit()
			{
				if (m_owner != null)
					m_owner.m_editMemento = this;
				else
					CT.TraceEvent(TraceEventType.Error, 0,
						"InjectForEdit: NULL processing block!");
			}

			public void ClearEditMemento()
			{
				if (m_owner != null)
					m_owner.m_editMemento = null;
				else
					CT.TraceEvent(TraceEventType.Error, 0,
						"ClearEditMemento: NULL processing block!");
			}

			/// <summary>
			/// Delegates to the owner's Merge with this memento as the incoming data. Without an
			/// owner it returns silently.
			/// </summary>
			public void MergeChanges(ISnapshot mergeSnapshot, ISnapshotFilter filter, StoreMode storeMode)
			{
				if (m_owner != null)
					m_owner.Merge(this, filter, mergeSnapshot, storeMode);
			}

			/// <summary>
			/// Any two memento objects of this type count as the same identity, and excludeRegular
			/// has no effect on the result.
			/// </summary>
			public bool SameIdentity(ISnapshotMemento memento, bool excludeRegular)
			{
				if (!(memento is MultiAudioProcessingBlockMemento))
					return false;

				return true;
			}

			/// <summary>
			/// Compares the slave count first, then the master, then each slave pairwise by index.
			/// It returns at the first difference, and nested comparisons get no diagnostic
			/// preamble.
			/// </summary>
			public bool SameIdentityAndValue(ISnapshotMemento memento, string diagPreamble = null)
			{
				if (diagPreamble != null)
					Console.WriteLine("{0}MultiAudioProcessingBlock SameIdentityAndValue checking {1} against {2}", diagPreamble, this, memento);

				MultiAudioProcessingBlockMemento m2 = memento as MultiAudioProcessingBlockMemento;
				if (m2 == null)
					return false;

				if (!SameIdentity(m2, false))
					return false;

				if (m_slaveSnaps.Count != m2.m_slaveSnaps.Count)
					return false;

				if (!m_masterSnap.AllSameIdentityAndValue(m2.m_masterSnap, null))
					return false;

				for (int slaveIndex = 0; slaveIndex < m_slaveSnaps.Count; slaveIndex++)
				{
					if (!m_slaveSnaps[slaveIndex].AllSameIdentityAndValue(m2.m_slaveSnaps[slaveIndex], null))
						return false;
				}

				return true;
			}

			public int VisitorId
			{
				get => m_visitorId;
				set => m_visitorId = value;
			}

			/// <summary>
			/// The master rolls up with false and the slaves with true as the fourth argument. When
			/// the slave counts differ, only the master is rolled.
			/// </summary>
			public void RollModify(ISnapshotMemento rollMem, ISnapshotFilter snapFilt,
				SnapshotFilterArgs filterArgs, bool combineMode)
			{
				MultiAudioProcessingBlockMemento mem = rollMem as MultiAudioProcessingBlockMemento;
				if (mem != null)
				{
					m_masterSnap.RollUp(mem.m_masterSnap, snapFilt, filterArgs, false, combineMode);

					if (m_slaveSnaps.Count == mem.m_slaveSnaps.Count)
					{
						for (int slaveIndex = 0; slaveIndex < m_slaveSnaps.Count; slaveIndex++)
						{
							m_slaveSnaps[slaveIndex].RollUp(mem.m_slaveSnaps[slaveIndex],
								snapFilt, filterArgs, true, combineMode);
						}
					}
				}
			}

			/// <summary>
			/// MemberwiseClone keeps the owner and ids but would share the snapshot objects, so
			/// both snapshot fields are replaced with fresh empty ones. These are then rolled up
			/// from this memento, and the result is added to the given snapshot and returned.
			/// </summary>
			public ISnapshotMemento RollAdd(ISnapshot snapshot, ISnapshotFilter snapFilt,
				SnapshotFilterArgs filterArgs, bool combineMode)
			{
				MultiAudioProcessingBlockMemento output = (MultiAudioProcessingBlockMemento) MemberwiseClone();
				output.m_masterSnap = new Snapshot();
				output.m_slaveSnaps = new List<Snapshot>(m_slaveSnaps.Count);
				for (int i = 0; i <  m_slaveSnaps.Count; i++)
				{
					output.m_slaveSnaps.Add(new Snapshot());
				}
				output.m_masterSnap.RollUp(m_masterSnap, snapFilt, filterArgs, false, combineMode);
				for (int i = 0; i < m_slaveSnaps.Count; i++)
				{
					output.m_slaveSnaps[i].RollUp(m_slaveSnaps[i], snapFilt, filterArgs, true, combineMode);
				}
				snapshot.Add(output);
				return output;
			}

			/// <summary>
			/// Returns true only if the master and every slave report true. Every slave is still
			/// visited after a false result.
			/// </summary>
			public bool RollRemove(ISnapshotFilter snapFilt, SnapshotFilterArgs filterArgs)
			{
				bool output = m_masterSnap.AllRollRemove(snapFilt, filterArgs);
				foreach (Snapshot slave in m_slaveSnaps)
				{
					if (!slave.AllRollRemove(snapFilt, filterArgs))
						output = false;
				}
				return output;
			}

			/// <summary>
			/// The marker after the instance id is "!" with no owner, "*" when this is the owner's
			/// current memento, "&amp;" when it is the owner's edit memento, and "+" otherwise.
			/// </summary>
			public void Show(string preamble)
			{
				string lineHbChar;
				if (m_owner == null)
					lineHbChar = "!";
				else if (m_owner.m_theMemento == this)
					lineHbChar = "*";
				else if (m_owner.m_editMemento == this)
					lineHbChar = "&";
				else
					lineHbChar = "+";
				Console.WriteLine("{0}MultiAudioProcessingBlock[{1} {2}]", preamble, m_ownerInstanceId, lineHbChar);

				if (m_masterSnap == null)
					Console.WriteLine("{0}  Master: NULL!", preamble);
				else
				{
					Console.WriteLine("{0}  Master:", preamble);
					m_masterSnap.ShowMementos(preamble + "    ");
				}

				if (m_slaveSnaps == null)
					Console.WriteLine("{0}  Slaves: NULL!", preamble);
				else
				{
					Console.WriteLine("{0}  Slaves ({1}):", preamble, m_slaveSnaps.Count);
					for (int i = 0; i < m_slaveSnaps.Count; i++)
					{
						Console.WriteLine("{0}Slave {1}:", preamble + "    ", i);
						if (m_slaveSnaps[i] == null)
							Console.WriteLine("{0}Null!", preamble + "    ");
						else
							m_slaveSnaps[i].ShowMementos(preamble + "      ");
					}
				}
			}

			/// <summary>
			/// Forwards to the owner's FireEditMemento, which fires whatever edit memento the owner
			/// currently holds, not necessarily this one.
			/// </summary>
			public void FireEditMemento()
			{
				if (m_owner != null)
					((ISnapshottable) m_owner).FireEditMemento();
				else
					CT.TraceEvent(TraceEventType.Error, 0,
						"FireEditMemento: NULL processing block!");
			}

			public void RemoveAllMementosWhichMatchThisMementosIdentity(ISnapshotMemento mementoToMatch)
			{
				m_masterSnap.RemoveAllMementosWhichMatchThisMementosIdentity(mementoToMatch);
				foreach (Snapshot slave in m_slaveSnaps)
				{
					slave.RemoveAllMementosWhichMatchThisMementosIdentity(mementoToMatch);
				}
			}

			/// <summary>
			/// Has an effect only when this is the owner's current memento. It then detaches itself
			/// and lets every child memento in the master and slave snapshots know it is going.
			/// </summary>
			public void MementoGoing()
			{
				if (m_owner != null && m_owner.m_theMemento == this)
				{
					m_owner.m_theMemento = null;
					m_masterSnap.AllMementoGoing();
					foreach (Snapshot slave in SlaveSnapshots)
					{
						slave.AllMementoGoing();
					}
				}
			}

			/// <summary>
			/// Returns the total number purged across the master and all slaves. The master is
			/// purged with false and the slaves with true.
			/// </summary>
			public int PurgeDuplicates()
			{
				int purged = m_masterSnap.AllPurgeDuplicates(false);
				if (m_slaveSnaps != null)
				{
					foreach (Snapshot slave in m_slaveSnaps)
					{
						purged += slave.AllPurgeDuplicates(true);
					}
				}
				return purged;
			}

			public int PurgeDefaultValues()
			{
				int purged = m_masterSnap.AllPurgeDefaultValues();
				if (m_slaveSnaps != null)
				{
					foreach (Snapshot slave in m_slaveSnaps)
					{
						purged += slave.AllPurgeDefaultValues();
					}
				}
				return purged;
			}

			public int PurgeInvalidMementos()
			{
				int purged = m_masterSnap.AllPurgeInvalidMementos();
				if (m_slaveSnaps != null)
				{
					foreach (Snapshot slave in m_slaveSnaps)
					{
						purged += slave.AllPurgeInvalidMementos();
					}
				}
				return purged;
			}

			/// <summary>
			/// True as soon as the master or any slave snapshot reports an invalid value.
			/// </summary>
			public bool IsInvalid()
			{
				if (m_masterSnap.AnyInvalidValues())
					return true;

				if (m_slaveSnaps != null)
				{
					foreach (Snapshot slave in m_slaveSnaps)
					{
						if (slave.AnyInvalidValues())
							return true;
					}
				}
				return false;
			}

			/// <summary>
			/// True only when the master and every slave snapshot hold default values.
			/// </summary>
			public bool IsDefaultValue()
			{
				if (!m_masterSnap.AllDefaultValues())
					return false;

				if (m_slaveSnaps != null)
				{
					foreach (Snapshot slave in m_slaveSnaps)
					{
						if (!slave.AllDefaultValues())
							return false;
					}
				}
				return true;
			}

			/// <summary>
			/// The master is subtracted before the slave counts are compared. On a count mismatch
			/// the master result stays in place and only the slaves are skipped. Nested diagnostics
			/// are indented two more spaces.
			/// </summary>
			public void Subtract(ISnapshotMemento subtractMemento, string diagPreamble = null)
			{
				MultiAudioProcessingBlockMemento mem = subtractMemento as MultiAudioProcessingBlockMemento;
				if (mem != null)
				{
					m_masterSnap.Subtract(mem.MasterSnapshot, diagPreamble == null ? null : diagPreamble + "  ");
					if (m_slaveSnaps.Count == mem.SlaveSnapshots.Count)
					{
						for (int i = 0; i < m_slaveSnaps.Count; i++)
						{
							m_slaveSnaps[i].Subtract(mem.SlaveSnapshots[i], diagPreamble == null ? null : diagPreamble + "  ");
						}
					}
					else
						BlockCT.TraceEvent(TraceEventType.Error, 0, "Subtract: Different slave snap counts!");
				}
				else
					BlockCT.TraceEvent(TraceEventType.Error, 0, "Subtract: Subtract memeto is not the same type.");
			}

			/// <summary>
			/// Visits the master first and then the slaves in order, skipping null snapshots.
			/// </summary>
			public void ForEveryMemento(Action<ISnapshotMemento> callback)
			{
				if (m_masterSnap != null)
					m_masterSnap.ForEveryMemento(callback);

				if (m_slaveSnaps != null)
				{
					foreach (Snapshot slave in m_slaveSnaps)
					{
						if (slave != null)
							slave.ForEveryMemento(callback);
					}
				}
			}

			/// <summary>
			/// Folds the other memento's child mementos into this one. A missing master or slave
			/// list is created first, with an error trace.
			/// </summary>
			public void AddThisMementosMementos(MultiAudioProcessingBlockMemento other)
			{
				if (m_masterSnap == null && other.m_masterSnap != null)
				{
					BlockCT.TraceEvent(TraceEventType.Error, 0,
						"AddThisMementosMementos: Had to create master which was not expeted.");
					m_masterSnap = new Snapshot();
				}

				if (m_masterSnap != null && other.m_masterSnap != null)
					m_masterSnap.AddMementosFromSnapshot(other.m_masterSnap);

				// Slaves are created only when the other side actually has some. For example,
				// other with 2 slaves produces two empty snapshots here, which are then filled
				// below.
				if (m_slaveSnaps == null && other.m_slaveSnaps != null && other.m_slaveSnaps.Count > 0)
				{
					BlockCT.TraceEvent(TraceEventType.Error, 0,
						"AddThisMementosMementos: Had to create slaves which was not expected.");
					m_slaveSnaps = new List<Snapshot>(other.m_slaveSnaps.Count);
					for (int i = 0; i < other.m_slaveSnaps.Count; i++)
					{
						m_slaveSnaps.Add(new Snapshot());
					}
				}

				// Slaves are combined by index only when the counts match exactly. Otherwise
				// nothing is combined and an error is traced.
				if (m_slaveSnaps != null && other.m_slaveSnaps != null && other.m_slaveSnaps.Count > 0)
				{
					if (m_slaveSnaps.Count == other.m_slaveSnaps.Count)
					{
						for (int i = 0; i < m_slaveSnaps.Count; i++)
						{
							m_slaveSnaps[i].AddMementosFromSnapshot(other.m_slaveSnaps[i]);
						}
					}
					else
						BlockCT.TraceEvent(TraceEventType.Error, 0,
							"AddThisMementosMementos: Mismatched number of slaves means data cannot be combined..");
				}
			}
		}

		/// <summary>
		/// Shared by the block and by its nested memento for error and information traces.
		/// </summary>
		private static readonly SeverityTraceSource BlockCT =
			new SeverityTraceSource("MultiAudioProcessingBlockIsnapshottable");

		/// <summary>
		/// Guards m_master and m_slaves. Monitor locks are re-entrant, so public methods that hold
		/// it can call FindBlockElement, which takes it again.
		/// </summary>
		private readonly object m_lock = new object();
		/// <summary>
		/// Order matters. Index i is the target of block index i in the lookups and of slave
		/// snapshot i in every memento.
		/// </summary>
		private readonly List<BitmapSettings> m_slaves;
		private bool m_storeEnabled = true;
		/// <summary>
		/// Number of line offsets per slave, used to map line indices and to size RebuildTemplate.
		/// </summary>
		private readonly int m_elementSize;
		private bool m_fireEnabled = true;
		/// <summary>
		/// Divisor used to map patch indices to a slave in FindBlockWithElementOffset, and used to
		/// size DisconnectDirectory.
		/// </summary>
		private readonly int m_blocksPerElement;
		/// <summary>
		/// Incremented once per construction, so instance ids start at 1.
		/// </summary>
		private static int s_instanceCount;
		private static int s_lastInstanceId;
		private readonly int m_instanceId;

		private BitmapSettings m_master;

		/// <summary>
		/// The memento recalled or stored as current. It is cleared by PrepareForFire,
		/// ClearCurrentMemento and MementoGoing.
		/// </summary>
		private MultiAudioProcessingBlockMemento m_theMemento;
		/// <summary>
		/// The memento that FireEditMemento applies. It is created on demand by Merge for the
		/// StoreModifyAbs and StoreModifyRel modes.
		/// </summary>
		private MultiAudioProcessingBlockMemento m_editMemento;


		/// <summary>
		/// Copies the slave list so later changes to the caller's list do not affect the group.
		/// Each slave is tied to the master with SetGroupingMaster, and every child's UserInput is
		/// forwarded through OnChildUserInput.
		/// </summary>
		public MultiAudioProcessingBlock(BitmapSettings master, List<BitmapSettings> slaves, int elementSize,
			int blocksPerElement)
		{
			m_elementSize = elementSize;
			m_blocksPerElement = blocksPerElement;
			m_master = master;
			((ISnapshottable) m_master).UserInput += OnChildUserInput;
			m_slaves = new List<BitmapSettings>(slaves);

			s_lastInstanceId = m_instanceId = ++s_instanceCount;
			foreach (var slave in m_slaves)
			{
				slave.SetGroupingMaster(master, false, false);
				((ISnapshottable) slave).UserInput += OnChildUserInput;
			}
		}

		/// <summary>
		/// True from construction until SelectNode clears the master.
		/// </summary>
		public bool ClearBuilder
		{
			get { return m_master != null; }
		}

		/// <summary>
		/// Returns a fresh list with the master at index 0 followed by the slaves, so callers can
		/// enumerate it without holding the lock.
		/// </summary>
		public IEnumerable<BitmapSettings> RegisterActivity
		{
			get
			{
				lock (m_lock)
				{
					var result = new List<BitmapSettings>(m_slaves);
					if (m_master != null)
					{
						result.Insert(0, m_master);
					}
					return result;
				}
			}
		}

		public BitmapSettings ToggleGroup
		{
			get
			{
				lock (m_lock)
				{
					return m_master;
				}
			}
		}

		public IEnumerable<BitmapSettings> EditAssistant
		{
			get
			{
				lock (m_lock)
					return new List<BitmapSettings>(m_slaves);
			}
		}

		/// <summary>
		/// The per-instance id from the static counter. Mementos copy it for Show diagnostics.
		/// </summary>
		public int UncheckControl
		{
			get { return m_instanceId; }
		}

		/// <summary>
		/// Dissolves the group. It returns the master and a copy of the slaves, detaches each slave
		/// from the master and from event forwarding, then nulls the master and empties the list.
		/// Afterwards, queries that check for a master return their defaults.
		/// </summary>
		public void SelectNode(out BitmapSettings master, out List<BitmapSettings> slaves)
		{
			master = m_master;
			slaves = new List<BitmapSettings>(m_slaves);
			foreach (var slave in slaves)
			{
				slave.RemoveGroupingMaster(m_master, false);
				((ISnapshottable) slave).UserInput -= OnChildUserInput;
			}

			lock (m_lock)
			{
				((ISnapshottable) m_master).UserInput -= OnChildUserInput;
				m_master = null;
				m_slaves.Clear();
			}
		}

		/// <summary>
		/// Maps a flat index to a slave by integer division and remainder. For example, vectorId 19
		/// with perElement 8 gives slave 2 at offset 3. An index past the last slave traces an
		/// error and returns null. perElement must be non-zero, since integer division by zero
		/// throws.
		/// </summary>
		private BitmapSettings FindBlockElement(int vectorId, int perElement, out int offsetInElement)
		{
			BitmapSettings blk = null;
			offsetInElement = 0;
			lock (m_lock)
			{
				if (m_master != null)
				{
					int relativeBlockId = vectorId / perElement;
					offsetInElement = vectorId % perElement;
					if (relativeBlockId < m_slaves.Count)
					{
						blk = m_slaves[relativeBlockId];
					}
					else
					{
						BlockCT.TraceEvent(TraceEventType.Error, 0,
							"FindBlockElement failed to find block for element {0} with {1} blocks per element ({2} slaves).",
							vectorId, perElement, m_slaves.Count);
					}
				}
			}

			return blk;
		}

		private BitmapSettings FindLineBlock(int lineIdx, out int offsetInPpb)
		{
			return FindBlockElement(lineIdx, m_elementSize, out offsetInPpb);
		}

		/// <summary>
		/// Picks the slave using m_blocksPerElement but shifts the offset past the first
		/// m_elementSize offsets. For example, with blocksPerElement 4 and elementSize 8, patchIdx
		/// 9 maps to slave 2 with a final offset of 1 + 8 = 9.
		/// </summary>
		private BitmapSettings FindBlockWithElementOffset(int patchIdx, out int offsetInElement)
		{
			int offsetInLb;
			BitmapSettings blk = FindBlockElement(patchIdx, m_blocksPerElement, out offsetInLb);
			offsetInElement = offsetInLb + m_elementSize;
			return blk;
		}

		/// <summary>
		/// Uses m_elementSize as the divisor, the same mapping as FindLineBlock.
		/// </summary>
		private BitmapSettings FindPatchBlock(int patchIdx, out int offsetInElement)
		{
			return FindBlockElement(patchIdx, m_elementSize, out offsetInElement);
		}

		/// <summary>
		/// Returns false when there is no master or the line index maps past the last slave.
		/// Otherwise it returns the slave's own result for the offset inside that slave.
		/// </summary>
		public bool ToggleConnection(int lineIdx, int direction)
		{
			bool result = false;
			lock (m_lock)
			{
				if (m_master != null)
				{
					int offsetInPpb;
					BitmapSettings blk = FindLineBlock(lineIdx, out offsetInPpb);
					if (blk != null)
					{
						result = blk.ToggleConnection(direction, offsetInPpb);
					}
				}
			}

			return result;
		}

		/// <summary>
		/// direction stays FixedRoutes.SILENCE whenever no slave is found for the index.
		/// </summary>
		public bool ExitComponent(int lineIdx, out int direction)
		{
			bool result = false;
			direction = FixedRoutes.SILENCE;
			lock (m_lock)
			{
				if (m_master != null)
				{
					int offsetInPpb;
					BitmapSettings blk = FindLineBlock(lineIdx, out offsetInPpb);
					if (blk != null)
					{
						result = blk.ExitComponent(out direction, offsetInPpb);
					}
				}
			}

			return result;
		}


		/// <summary>
		/// Same as ToggleConnection, but addressed through the patch mapping of
		/// FindBlockWithElementOffset.
		/// </summary>
		public bool DisableToolbox(int patchIdx, int direction)
		{
			bool result = false;
			lock (m_lock)
			{
				if (m_master != null)
				{
					int offsetInElement;
					BitmapSettings blk = FindBlockWithElementOffset(patchIdx, out offsetInElement);
					if (blk != null)
					{
						result = blk.ToggleConnection(direction, offsetInElement);
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Uses the offset from FindBlockWithElementOffset. direction stays FixedRoutes.SILENCE
		/// when no slave is found.
		/// </summary>
		public bool ProcessComponent(int patchIdx, out int direction)
		{
			bool result = false;
			direction = FixedRoutes.SILENCE;
			lock (m_lock)
			{
				if (m_master != null)
				{
					int offsetInElement;
					BitmapSettings blk = FindBlockWithElementOffset(patchIdx, out offsetInElement);
					if (blk != null)
					{
						result = blk.ExitComponent(out direction, offsetInElement);
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Unlike ProcessComponent, this uses FindPatchBlock, so the offset is not shifted by
		/// m_elementSize.
		/// </summary>
		public bool EditContext(int patchIdx, out int direction)
		{
			direction = FixedRoutes.SILENCE;
			bool result = false;

			lock (m_lock)
			{
				if (m_master != null)
				{
					int offsetInElement;
					BitmapSettings blk = FindPatchBlock(patchIdx, out offsetInElement);
					if (blk != null)
					{
						result = blk.EditContext(out direction, offsetInElement);
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Total line count across the group. For example, elementSize 8 with 3 slaves gives 24,
		/// and it gives 0 once the group has no master.
		/// </summary>
		public int RebuildTemplate()
		{
			int result = 0;
			lock (m_lock)
			{
				if (m_master != null)
					result = m_elementSize * m_slaves.Count;
			}

			return result;
		}

		/// <summary>
		/// m_blocksPerElement times the slave count. For example, 4 with 3 slaves gives 12, and it
		/// gives 0 without a master.
		/// </summary>
		public int DisconnectDirectory()
		{
			int result = 0;
			lock (m_lock)
			{
				if (m_master != null)
					result = m_blocksPerElement * m_slaves.Count;
			}

			return result;
		}

		/// <summary>
		/// Slave count, read without the lock. The memento constructor uses it to size the slave
		/// snapshot list.
		/// </summary>
		public int DisposeQueue()
		{
			return m_slaves.Count;
		}

		/// <summary>
		/// Reports the master's Regularity and Regular, or 0 for both when there is no master.
		/// </summary>
		public void OpenTemplate(out AssignerRegularity regular, out int regularNum)
		{
			lock (m_lock)
			{
				if (m_master != null)
				{
					regular = m_master.Regularity;
					regularNum = m_master.Regular;
				}
				else
				{
					regular = 0;
					regularNum = 0;
				}
			}
		}

		/// <summary>
		/// Regularity comes from the first slave only, while regulars lists every slave's Regular
		/// in slave order. With no slaves, regularity is 0 and the list is empty.
		/// </summary>
		public void ResolveDomain(out AssignerRegularity regularity, out List<int> regulars)
		{
			lock (m_lock)
			{
				regulars = new List<int>();
				if (m_slaves.Count != 0)
				{
					regularity = m_slaves[0].Regularity;
					regulars.AddRange(m_slaves.Select(s => s.Regular));
				}
				else
				{
					regularity = 0;
				}
			}
		}

		/// <summary>
		/// Produces one entry per slave in order. An entry holds the value from InsertDeployment
		/// when it returns true, otherwise null.
		/// </summary>
		public void UncheckMemory(out int?[] slaveArray)
		{
			lock (m_lock)
			{
				int numSlaves = m_slaves.Count;
				slaveArray = new int?[numSlaves];

				for (int i = 0; i < numSlaves; i++)
				{
					int mt;
					if (m_slaves[i].InsertDeployment(out mt))
						slaveArray[i] = mt;
					else
						slaveArray[i] = null;
				}
			}
		}

		public event EventHandler UserInput;

		/// <summary>
		/// Re-raises the child's event with the child as sender. Copying the delegate to a local
		/// first keeps an unsubscribe on another thread from affecting this call.
		/// </summary>
		private void OnChildUserInput(object sender, EventArgs e)
		{
			EventHandler handler = UserInput;
			handler?.Invoke(sender, e);
		}

		/// <summary>
		/// Drops the group's current memento and then asks the master and every slave to drop
		/// theirs.
		/// </summary>
		void ISnapshottable.ClearCurrentMemento()
		{
			m_theMemento = null;
			lock (m_lock)
			{
				((ISnapshottable) m_master).ClearCurrentMemento();
				foreach (BitmapSettings slave in m_slaves)
				{
					((ISnapshottable) slave).ClearCurrentMemento();
				}
			}
		}

		void ISnapshottable.ClearEditMemento()
		{
			m_editMemento = null;
			lock (m_lock)
			{
				((ISnapshottable) m_master).ClearEditMemento();
				foreach (BitmapSettings slave in m_slaves)
				{
					((ISnapshottable) slave).ClearEditMemento();
				}
			}
		}

		/// <summary>
		/// For the master, then each slave in index order, it re-targets the sub-snapshot at that
		/// child, clears stale edit mementos, injects the sub-snapshot's mementos for edit, fires
		/// them, and clears them again. Slaves are skipped entirely when the slave count differs
		/// from the memento's.
		/// </summary>
		void ISnapshottable.FireEditMemento()
		{
			if (m_editMemento != null)
			{
				m_editMemento.MasterSnapshot.AllReconnectToThis(m_master.Regular,
					m_master.Regularity, true);
				m_editMemento.MasterSnapshot.AllClearEditMemento();
				m_editMemento.MasterSnapshot.AllInjectForEdit();
				m_editMemento.MasterSnapshot.AllFireEditMemento();
				m_editMemento.MasterSnapshot.AllClearEditMemento();

				if (m_editMemento.SlaveSnapshots.Count == m_slaves.Count)
				{
					for (int i = 0; i < m_editMemento.SlaveSnapshots.Count; i++)
					{
						m_editMemento.SlaveSnapshots[i].AllReconnectToThis(m_slaves[i].Regular, m_slaves[i].Regularity, true);
						m_editMemento.SlaveSnapshots[i].AllClearEditMemento();
						m_editMemento.SlaveSnapshots[i].AllInjectForEdit();
						m_editMemento.SlaveSnapshots[i].AllFireEditMemento();
						m_editMemento.SlaveSnapshots[i].AllClearEditMemento();
					}
				}
			}
			else
			{
				BlockCT.TraceEvent(TraceEventType.Error, 0,
					"FireEditMemento: edit memento is NULL!");
			}
		}

		/// <summary>
		/// Has each child write into its own sub-snapshot of the memento. Slaves write only when
		/// the memento has exactly one snapshot per slave.
		/// </summary>
		private void StoreMasterAndSlaves(MultiAudioProcessingBlockMemento newMem, GenericFunctionLib.StoreMode storeMode,
			ISnapshotFilter filter)
		{
			if (newMem != null)
			{
				((ISnapshottable) m_master).StoreInSnapshot(newMem.MasterSnapshot, storeMode, filter);
				if (newMem.SlaveSnapshots != null)
				{
					if (newMem.SlaveSnapshots.Count == m_slaves.Count)
					{
						for (int slaveIdx = 0; slaveIdx < m_slaves.Count; slaveIdx++)
						{
							((ISnapshottable) m_slaves[slaveIdx])
								.StoreInSnapshot(newMem.SlaveSnapshots[slaveIdx], storeMode, filter);
						}
					}
				}
			}
			else
			{
				BlockCT.TraceEvent(TraceEventType.Error, 0,
					"Store master and slaves but memento is NULL...");
			}
		}

		/// <summary>
		/// Does nothing when storing is disabled or for store modes not handled below. In every
		/// branch, the memento is added to the snapshot before the children fill its sub-snapshots.
		/// </summary>
		void ISnapshottable.StoreInSnapshot(ISnapshot snapshot, GenericFunctionLib.StoreMode storeMode, ISnapshotFilter filter)
		{
			if (m_storeEnabled)
			{
				if (storeMode == GenericFunctionLib.StoreMode.StoreChangesFromCurrent)
				{
					lock (m_lock)
					{
						// A memento is created only when some child differs from the current
						// snapshot.
						bool changesPending = false;
						((ISnapshottable) this).PendingChanges(ref changesPending, filter, PendingChangesMode.FromCurrentSnapshot);
						if (changesPending)
						{
							MultiAudioProcessingBlockMemento newMem = new MultiAudioProcessingBlockMemento(this);
							snapshot.Add(newMem);
							StoreMasterAndSlaves(newMem, storeMode, filter);
						}
					}
				}
				else if (storeMode == GenericFunctionLib.StoreMode.StoreNewCurrent)
				{
					lock (m_lock)
					{
						// Compares against defaults. m_theMemento becomes the new memento, or null
						// when nothing differs from default, so a previous current memento is
						// always replaced.
						MultiAudioProcessingBlockMemento newTheMemento = null;
						bool changesPending = false;
						((ISnapshottable) this).PendingChanges(ref changesPending, filter, PendingChangesMode.FromDefault);
						if (changesPending)
						{
							snapshot.Add(newTheMemento = new MultiAudioProcessingBlockMemento(this));
							StoreMasterAndSlaves(newTheMemento, storeMode, filter);
						}

						m_theMemento = newTheMemento;
					}
				}
				else if (storeMode == GenericFunctionLib.StoreMode.StoreNew ||
						 storeMode == GenericFunctionLib.StoreMode.StoreNewAll)
				{
					lock (m_lock)
					{
						// StoreNew and StoreNewAll always add a memento, even when nothing has
						// changed.
						MultiAudioProcessingBlockMemento newMem = new MultiAudioProcessingBlockMemento(this);
						snapshot.Add(newMem);
						StoreMasterAndSlaves(newMem, storeMode, filter);
					}
				}
				else if (storeMode == GenericFunctionLib.StoreMode.StoreUpdateCurrent)
				{
					lock (m_lock)
					{
						// Reuses the current memento when one exists, so repeated updates fill the
						// same memento instead of adding new ones. An information trace notes when
						// a new one joins a snapshot that already has mementos.
						bool diffState = false;
						((ISnapshottable) this).PendingChanges(ref diffState, filter, PendingChangesMode.FromCurrentSnapshot);

						if (diffState)
						{
							if (m_theMemento == null)
							{
								if (((Snapshot) snapshot).NumMementos > 0)
								{
									BlockCT.TraceEvent(TraceEventType.Information, 0,
										"StoreInSnapshot: Already have {0} mementos.", ((Snapshot) snapshot).NumMementos);
								}

								snapshot.Add(m_theMemento = new MultiAudioProcessingBlockMemento(this));
							}

							StoreMasterAndSlaves(m_theMemento, storeMode, filter);
						}
					}
				}
			}
		}

		/// <summary>
		/// mergeInMemento supplies the changes and mergeMemento is the edit memento receiving them.
		/// Each target sub-snapshot's mementos are injected for edit just around its merge and then
		/// cleared. Slaves are merged only when the counts match.
		/// </summary>
		private void MergeIntoEditMemento(MultiAudioProcessingBlockMemento mergeInMemento, MultiAudioProcessingBlockMemento mergeMemento,
			ISnapshotFilter filter, StoreMode storeMode)
		{
			mergeMemento.MasterSnapshot.AllInjectForEdit();
			mergeInMemento.MasterSnapshot.AllMergeChanges(mergeMemento.MasterSnapshot, filter, storeMode);
			mergeMemento.MasterSnapshot.AllClearEditMemento();

			if (mergeInMemento.SlaveSnapshots != null && mergeInMemento.SlaveSnapshots.Count == mergeMemento.SlaveSnapshots.Count)
			{
				int i = 0;
				foreach (Snapshot slaveSnapshot in mergeInMemento.SlaveSnapshots)
				{
					mergeMemento.SlaveSnapshots[i].AllInjectForEdit();
					slaveSnapshot.AllMergeChanges(mergeMemento.SlaveSnapshots[i], filter, storeMode);
					mergeMemento.SlaveSnapshots[i].AllClearEditMemento();
					++i;
				}
			}
		}

		/// <summary>
		/// Merges each sub-snapshot into the matching sub-snapshot of m_theMemento, without the
		/// edit inject and clear steps. Slaves are merged only when the counts match.
		/// </summary>
		private void MergeIntoCurrentMemento(MultiAudioProcessingBlockMemento mergeMem, ISnapshotFilter filter, StoreMode storeMode)
		{
			mergeMem.MasterSnapshot.AllMergeChanges(m_theMemento.MasterSnapshot, filter, storeMode);
			if (mergeMem.SlaveSnapshots != null && mergeMem.SlaveSnapshots.Count == m_theMemento.SlaveSnapshots.Count)
			{
				int index = 0;
				foreach (Snapshot slaveSnapshot in mergeMem.SlaveSnapshots)
				{
					slaveSnapshot.AllMergeChanges(m_theMemento.SlaveSnapshots[index++], filter, storeMode);
				}
			}
		}

		/// <summary>
		/// The StoreModifyAbs and StoreModifyRel modes merge into the edit memento, and
		/// StoreModifyCurAbs merges into the current memento. A missing target is created and added
		/// to mergeSnapshot first. Other modes only trace an error.
		/// </summary>
		private void Merge(MultiAudioProcessingBlockMemento mergeMem, ISnapshotFilter filter, ISnapshot mergeSnapshot,
			StoreMode storeMode)
		{
			BlockCT.TraceEvent(TraceEventType.Information, 0,
				"FormatAwareMerge for {0}", this);
			if (storeMode == GenericFunctionLib.StoreMode.StoreModifyAbs ||
			    storeMode == GenericFunctionLib.StoreMode.StoreModifyRel)
			{
				if (m_editMemento == null)
					mergeSnapshot.Add(m_editMemento = new MultiAudioProcessingBlockMemento(this));

				MergeIntoEditMemento(mergeMem, m_editMemento, filter, storeMode);
			}
			else if (storeMode == GenericFunctionLib.StoreMode.StoreModifyCurAbs)
			{
				if (m_theMemento == null)
					mergeSnapshot.Add(m_theMemento = new MultiAudioProcessingBlockMemento(this));

				MergeIntoCurrentMemento(mergeMem, filter, storeMode);
			}
			else
			{
				BlockCT.TraceEvent(TraceEventType.Error, 0,
					"Merge: Bad store mode {0}.", storeMode);
			}
		}


		/// <summary>
		/// Drops the current memento before the children prepare, so a fire starts with no current
		/// memento on the group.
		/// </summary>
		void ISnapshottable.PrepareForFire(int fireMs)
		{
			m_theMemento = null;
			((ISnapshottable) m_master).PrepareForFire(fireMs);
			foreach (BitmapSettings slave in m_slaves)
			{
				((ISnapshottable) slave).PrepareForFire(fireMs);
			}
		}

		/// <summary>
		/// Passes false as the last argument, unlike the inject, set-current and fire-edit paths,
		/// which pass true. Slaves are re-targeted only when the counts match.
		/// </summary>
		private void ReconnectItems(MultiAudioProcessingBlockMemento newMem)
		{
			newMem.MasterSnapshot.AllReconnectToThis(m_master.Regular, m_master.Regularity,
				false);

			if (newMem.SlaveSnapshots.Count == m_slaves.Count)
			{
				for (int i = 0; i < newMem.SlaveSnapshots.Count; i++)
				{
					newMem.SlaveSnapshots[i].AllReconnectToThis(m_slaves[i].Regular, m_slaves[i].Regularity, false);
				}
			}
		}

		/// <summary>
		/// Each sub-snapshot is re-targeted at its child before injecting, so recalled values reach
		/// the children of this group. This covers the master, then the slaves by index when the
		/// counts match.
		/// </summary>
		private void InjectIncomingMemento()
		{
			if (m_theMemento != null)
			{
				m_theMemento.MasterSnapshot.AllReconnectToThis(m_master.Regular,
					m_master.Regularity, true);
				m_theMemento.MasterSnapshot.AllInjectIncoming();
				if (m_theMemento.SlaveSnapshots.Count == m_slaves.Count)
				{
					for (int i = 0; i < m_theMemento.SlaveSnapshots.Count; i++)
					{
						m_theMemento.SlaveSnapshots[i].AllReconnectToThis(m_slaves[i].Regular, m_slaves[i].Regularity, true);
						m_theMemento.SlaveSnapshots[i].AllInjectIncoming();
					}
				}
			}
		}

		/// <summary>
		/// Same re-target-then-apply order as InjectIncomingMemento, but the children only record
		/// their mementos as current.
		/// </summary>
		private void SetCurrentMementoOnChildren()
		{
			if (m_theMemento != null)
			{
				m_theMemento.MasterSnapshot.AllReconnectToThis(m_master.Regular,
					m_master.Regularity, true);
				m_theMemento.MasterSnapshot.AllSetCurrentMemento();
				if (m_theMemento.SlaveSnapshots.Count == m_slaves.Count)
				{
					for (int i = 0; i < m_theMemento.SlaveSnapshots.Count; i++)
					{
						m_theMemento.SlaveSnapshots[i].AllReconnectToThis(m_slaves[i].Regular, m_slaves[i].Regularity, true);
						m_theMemento.SlaveSnapshots[i].AllSetCurrentMemento();
					}
				}
			}
		}

		/// <summary>
		/// Fires the master first and then the slaves in list order.
		/// </summary>
		void ISnapshottable.Fire()
		{
			if (m_fireEnabled)
			{
				((ISnapshottable) m_master).Fire();
				m_slaves.ForEach(s => ((ISnapshottable) s).Fire());
			}
		}

		void ISnapshottable.FirePercentage(double percentage)
		{
		}

		void ISnapshottable.FireToCrossfade(ISnapshotCrossfadeCollection output, SnapshotFilterArgs filterArgs)
		{
			if (m_fireEnabled)
			{
				((ISnapshottable) m_master).FireToCrossfade(output, filterArgs);
				m_slaves.ForEach(slave => ((ISnapshottable) slave).FireToCrossfade(output, filterArgs));
			}
		}

		/// <summary>
		/// Stops at the first child that sets the flag, so later children are not queried. A flag
		/// already true on entry returns right after the master's check.
		/// </summary>
		void ISnapshottable.PendingChanges(ref bool changesPending, ISnapshotFilter filter, PendingChangesMode mode)
		{
			lock (m_lock)
			{
				if (m_master != null)
				{
					((ISnapshottable) m_master).PendingChanges(ref changesPending, filter, mode);
					if (changesPending)
						return;
				}

				if (m_slaves != null)
				{
					foreach (BitmapSettings slave in m_slaves)
					{
						((ISnapshottable) slave).PendingChanges(ref changesPending, filter, mode);
						if (changesPending)
							return;
					}
				}
			}
		}

		void ISnapshottable.SetFilter(ISnapshotFilter filter, FilterSetMode mode, SnapshotFilterArgs filterArgs)
		{
		}
	}
}
