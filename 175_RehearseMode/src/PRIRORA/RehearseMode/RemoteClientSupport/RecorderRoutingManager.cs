/*
 * Keeps a table of the eight channel block ids, each mapped to the recorder host that owns it or
 * to RecorderHostId.None, and keeps that table in step with the Recorder objects and the project
 * file. SetChannelBlocksOwnership is the only method that changes an owner after construction: it
 * frees the host's old blocks, takes the requested blocks from their previous owners, stores the
 * first requested block on the host's recorder, and then raises RecorderNameChanged for each
 * changed block. Recorder creation and rename events, and sample rate changes from the client
 * passed to Initialise, become name events and per-block channel count events for listeners.
 * Project load sends saved ownership back through SetChannelBlocksOwnership, grouped by host, and
 * Save copies the table into a memento. Every access to the table is guarded by syncRoot.
 */
using ProtoBuf;
using ProtoBuf.Meta;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Strings;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace PRIRORA.RehearseMode.RemoteClientSupport
{
	/// <summary>
	/// This class manages ownership of each element in a mapping between 
	/// number sets called Channel Blocks and the 'Recorders'(ChannelBlocks),
	/// that can have ownership of a Channel Block.
	/// </summary>
	public class RecorderRoutingManager : Singleton<RecorderRoutingManager>, IProjectItem
	{
		/// <summary>
		/// Carries a channel block id and the name of its owner. SetChannelBlocksOwnership passes
		/// an empty string when a block has been released.
		/// </summary>
		public class ChannelBlockNameEventArgs : EventArgs
		{
			private readonly int channelBlockId;
			private readonly string name;

			internal ChannelBlockNameEventArgs(int channelBlockId, string name)
			{
				this.channelBlockId = channelBlockId;
				this.name = name;
			}

			public int ChannelBlockId
			{
				get { return channelBlockId; }
			}

			public string Name
			{
				get { return name; }
			}
		}

		/// <summary>
		/// Valid ids run from 1 to this value, which matches the eight keys created in the
		/// constructor and the check in IsValidChannelBlockId.
		/// </summary>
		private const int maxChannelBlockId = 8;
        private const int minChannelBlockId = 1;

        /// <summary>
        /// Holds one entry for every id from 1 to 8 from construction onward, and
        /// RecorderHostId.None marks a free block. Callers must pass ids in that range, because the
        /// indexer in SetChannelBlocksOwnership throws KeyNotFoundException for any other key.
        /// </summary>
        private readonly Dictionary<int, RecorderHostId> channelBlockOwners;
        private RehearseModeClient rehearseModeClient;

        public event EventHandler<ChannelBlockNameEventArgs> RecorderNameChanged;

        private void RaiseRecorderNameChanged(int channelBlockId, string name)
        {
            RecorderNameChanged?.Invoke(this, new ChannelBlockNameEventArgs(channelBlockId, name));
        }

        public event EventHandler<IntValueEventArgs> PerChannelBlockCountChanged;

        private void RaisePerChannelBlockCountChanged(ushort perChannelBlockCount)
        {
            PerChannelBlockCountChanged?.Invoke(this, new IntValueEventArgs(perChannelBlockCount));
        }

        #region RecorderRoutingMemento Class

        /// <summary>
        /// Registered as subtype 100 of ProjectMemento in CreateTypeModel, so it can be serialized
        /// through the base type.
        /// </summary>
        [ProtoContract]
		public class RecorderRoutingMemento : ProjectMemento
		{
			private readonly Dictionary<int, RecorderHostId> channelBlockOwnersByChannelBlockId = new Dictionary<int, RecorderHostId>();

			private RecorderRoutingMemento()
			{
			}

			public RecorderRoutingMemento(Dictionary<int, RecorderHostId> channelBlockOwnersByChannelBlockId)
			{
				PriroraAssert.Assert(ChannelBlockOwnersByChannelBlockId != null, "ChannelBlockOwnersByChannelBlockId is null.");

				// Builds each RecorderHostId again from its three parts into the memento's own
				// dictionary, so later writes to the live table do not change a memento that has
				// already been saved.
				foreach (KeyValuePair<int, RecorderHostId> kvp in channelBlockOwnersByChannelBlockId)
				{
					ChannelBlockOwnersByChannelBlockId.Add(kvp.Key, new RecorderHostId(
						kvp.Value.RecorderRegularity, kvp.Value.RecorderRegular, kvp.Value.RecorderIndex));
				}
			}

			/// <summary>
			/// The property has no setter, so protobuf-net fills the existing dictionary through
			/// the getter when it deserializes.
			/// </summary>
			[ProtoMember(1)] 
			public Dictionary<int, RecorderHostId> ChannelBlockOwnersByChannelBlockId
			{
				get { return channelBlockOwnersByChannelBlockId; }
			}
		}

		#endregion

		private const int dataMajorVersion = 1;
        private const int dataMinorVersion = 0;

        /// <summary>
        /// Set by SetUnsavedData on every ownership write, reported by Save, and reset only through
        /// ClearUnsavedDataFlag.
        /// </summary>
        private bool unsavedData;
        private readonly HostID localHostId = NetManager.Instance.LocalId;
        /// <summary>
        /// Stays at 1 until Initialise reads the client's sample rate. GetChannelNumberRange uses
        /// it.
        /// </summary>
        private ushort perChannelBlockCount = 1;
        private readonly object syncRoot = new object();
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("RecorderRoutingManager", SourceLevels.Information);

		/// <summary>
		/// Registers with the project before it fills the table. It then subscribes to the static
		/// Recorder events for the rest of its lifetime.
		/// </summary>
		public RecorderRoutingManager()
		{
			AddToProject();

			lock (syncRoot)
			{
				channelBlockOwners = new Dictionary<int, RecorderHostId>
				{
					{ 1, RecorderHostId.None },
					{ 2, RecorderHostId.None },
					{ 3, RecorderHostId.None },
					{ 4, RecorderHostId.None },
					{ 5, RecorderHostId.None },
					{ 6, RecorderHostId.None },
					{ 7, RecorderHostId.None },
					{ 8, RecorderHostId.None }
				};
			}

			Recorder.RecorderCreated += OnRecorderCreated;
			Recorder.RecorderRemoved += OnRecorderRemoved;
		}

		public ushort PerChannelBlockCount
		{
			get { return perChannelBlockCount; }
			// Raises PerChannelBlockCountChanged only when the value actually changes, so two
			// sample rates that map to the same count produce a single event.
			private set
			{
				if (perChannelBlockCount == value)
				{
					return;
				}
				
				perChannelBlockCount = value;
				RaisePerChannelBlockCountChanged(perChannelBlockCount);
			}
		}

		/// <summary>
		/// Must be called once, because it asserts that no client is set yet. It reads the count
		/// straight away, since the SampleRateChanged handler only runs on later changes.
		/// </summary>
		public void Initialise(RehearseModeClient rehearseModeClient)
		{
			PriroraAssert.Assert(this.rehearseModeClient == null);

			this.rehearseModeClient = rehearseModeClient;
			this.rehearseModeClient.SampleRateChanged += OnSampleRateChanged;

			PerChannelBlockCount = RehearseModeClient.ConvertSampleRateToChannelCount(this.rehearseModeClient.SampleRate);
		}

		private void OnSampleRateChanged(object sender, EventArgs eventArgs)
		{
			PerChannelBlockCount = RehearseModeClient.ConvertSampleRateToChannelCount(rehearseModeClient.SampleRate);
		}

		/// <summary>
		/// A block can already belong to this recorder's host id before the recorder exists, for
		/// example after Load assigned it and only logged a warning. Such blocks get their name
		/// event here.
		/// </summary>
		private void OnRecorderCreated(object sender, RecorderEventArgs recorderEventArgs)
		{
			PriroraAssert.Assert(recorderEventArgs != null, "recorderEventArgs is null.");
            PriroraAssert.Assert(recorderEventArgs.Recorder != null, "Recorder is null.");

			lock (syncRoot)
			{
				// This event is raised while syncRoot is held, unlike in OnRecorderNameChanged, so
				// handlers run under the lock.
				channelBlockOwners.Where(kvp => recorderEventArgs.Recorder.RecorderHostId.Equals(kvp.Value)).ForEach(
					kvp => RaiseRecorderNameChanged(kvp.Key, recorderEventArgs.Recorder.Name));
			}

			// Lets later renames reach the blocks this recorder owns. OnRecorderRemoved removes
			// the subscription again.
			recorderEventArgs.Recorder.NameChanged += OnRecorderNameChanged;
		}

		private void OnRecorderRemoved(object sender, RecorderEventArgs recorderEventArgs)
		{
			PriroraAssert.Assert(recorderEventArgs != null, "recorderEventArgs is null.");
            PriroraAssert.Assert(recorderEventArgs.Recorder != null, "Recorder is null.");

            recorderEventArgs.Recorder.NameChanged -= OnRecorderNameChanged;
		}

		/// <summary>
		/// Collects the ids owned by the renamed recorder while holding the lock, and then raises
		/// the events after releasing it.
		/// </summary>
		private void OnRecorderNameChanged(object sender, EventArgs e)
		{
			if (!(sender is Recorder recorder))
			{
				return;
			}

			List<int> disposedIds = null;

			lock (syncRoot)
			{
				disposedIds = channelBlockOwners.Where(kvp => kvp.Value.Equals(recorder.RecorderHostId)).
					Select(kvp => kvp.Key).ToList();
			}

			foreach (int channelBlockId in disposedIds)
			{
				RaiseRecorderNameChanged(channelBlockId, recorder.Name);
			}
		}

        /// <summary>
        /// Passing RecorderHostId.None returns an empty array and does not list the free blocks.
        /// </summary>
        public int[] GetChannelBlockIds(RecorderHostId hostId)
		{
			var ownedChannelBlockIds = new List<int>();

			lock (syncRoot)
			{
				if (hostId != RecorderHostId.None)
				{
					foreach (int channelBlockId in channelBlockOwners.Keys)
                    {
                        if (hostId == channelBlockOwners[channelBlockId])
                        {
                            ownedChannelBlockIds.Add(channelBlockId);
                        }
                    }
				}
			}

			return ownedChannelBlockIds.ToArray();
		}

		/// <summary>
		/// Returns every id from 1 to 8. The name is null wherever no recorder in
		/// Recorder.Recorders has the owning host id.
		/// </summary>
		public Dictionary<int, string> GetChannelBlockOwners()
		{
			Dictionary<int, string> channelBlockIdAndOwnerNameDictionary;

			lock (syncRoot)
			{
				channelBlockIdAndOwnerNameDictionary = channelBlockOwners.ToDictionary(
					kvp => kvp.Key,
					kvp => Recorder.Recorders.FirstOrDefault(recorder => recorder.RecorderHostId == kvp.Value)?.Name);
			}

			return channelBlockIdAndOwnerNameDictionary;
		}

        /// <summary>
        /// For example, host A owns block 3 and asks for [5, 6]. Step one frees 3 and records it
        /// with an empty name. Step two gives 5 and 6 to A and sets a previous owner's recorder
        /// ChannelBlockId to 0. Step three sets A's recorder to block 5 and records its name. The
        /// events are then 3 with "" and 5 with A's name, and block 6 gets no event. Passing
        /// RecorderHostId.None skips step one and releases each listed block with an empty name.
        /// </summary>
        public void SetChannelBlocksOwnership(int[] channelBlockIds, RecorderHostId newOwnerRecorderHostId)
		{
			PriroraAssert.Assert(channelBlockIds != null, "newChannelBlockIds is null.");

			if (traceSource.Switch.ShouldTrace(TraceEventType.Verbose))
			{
				traceSource.TraceEvent(TraceEventType.Verbose, 0,
					$"{"SetChannelBlocksOwnership"} called to set Channel Blocks: [{StringUtils.ArrayToString(channelBlockIds, " ")}] to new owner RecorderHostId: [{newOwnerRecorderHostId}].");
			}

			// channelBlockId to recorder name, an empty name to change the ownership back to 'NoOwner'
			var changedIndicies = new Dictionary<int, string>();

				lock (syncRoot)
			{
				// Remove old ids for the host
				if (newOwnerRecorderHostId != RecorderHostId.None)
				{
					// Copies the keys so the dictionary can be written while the loop runs.
					foreach (int channelBlockId in channelBlockOwners.Keys.ToArray())
					{
						if (channelBlockOwners[channelBlockId] == newOwnerRecorderHostId)
						{
							channelBlockOwners[channelBlockId] = RecorderHostId.None;
							SetUnsavedData();
							changedIndicies[channelBlockId] = string.Empty;
						}
					}
				}

                // Set the new ids for the host
                foreach (int channelBlockId in channelBlockIds) // Do after, since we may have just removed ids above
				{
					// The block now changes hands, so its previous owner's recorder has its
					// ChannelBlockId reset to 0.
					if (channelBlockOwners[channelBlockId] != RecorderHostId.None)
					{
						var recorder = Recorder.Recorders.Where(r => r.RecorderHostId == channelBlockOwners[channelBlockId]).FirstOrDefault();
						if (recorder != null)
						{
							recorder.ChannelBlockId = 0; // Set old owner of the id back to 'NotInUse'
							traceSource.TraceEvent(TraceEventType.Information, 0,
								$"New channelBlockId {channelBlockId} currently owned by " + 
								$"another host {channelBlockOwners[channelBlockId]}, setting that recorder to channel block id 'NotInUse'.");
						}
						else
						{
							traceSource.TraceEvent(TraceEventType.Warning, 0,
								$"New channelBlockId {channelBlockId} currently owned by " +
								$"another host {channelBlockOwners[channelBlockId]}, could not retrieve recorder of old recorder host.");
						}
					}

					// Written and marked unsaved even when the owner does not change.
					channelBlockOwners[channelBlockId] = newOwnerRecorderHostId;
					SetUnsavedData();
					if (newOwnerRecorderHostId == RecorderHostId.None)
					{
						changedIndicies[channelBlockId] = string.Empty;
					}
				}
			}

			// Runs after the lock is released, so the recorder's property is set outside syncRoot.
			if (newOwnerRecorderHostId != RecorderHostId.None)
			{
				var recorder = Recorder.Recorders.Where(r => r.RecorderHostId == newOwnerRecorderHostId).FirstOrDefault();
				if (recorder != null)
				{
					// Only the first requested block is stored on the recorder. An empty array
					// yields 0, and no name is then raised for it.
					recorder.ChannelBlockId = channelBlockIds.FirstOrDefault(); // Recorders only support one channel block id
					if (IsValidChannelBlockId(recorder.ChannelBlockId))
					{
						changedIndicies[recorder.ChannelBlockId] = recorder.Name;
					}
				}
				else
				{
					traceSource.TraceEvent(TraceEventType.Warning, 0, 
						$"No recorder host found for the provided {newOwnerRecorderHostId}.");
				}
			}
			
			// Raised after the lock is released, with at most one event per block id because later
			// entries overwrite earlier ones.
			changedIndicies.ForEach(kvp => RaiseRecorderNameChanged(kvp.Key, kvp.Value));
		}

		/// <summary>
		/// MakeRecorderRoutes, ClearDestinations and ClearAll each find the first recorder with the
		/// given host id and forward the call to it. When there is no match, they only log an
		/// error.
		/// </summary>
		public void MakeRecorderRoutes(RecorderHostId recorderHostId)
		{
			PriroraAssert.Assert(recorderHostId != RecorderHostId.None, "recorderHostId is RecorderHostId.None.");

			var recorder = Recorder.Recorders.Where(r => r.RecorderHostId == recorderHostId).FirstOrDefault();
			if(recorder != null)
			{
				recorder.MakeRoutes();
			}
			else
			{
				traceSource.TraceEvent(TraceEventType.Error, 0,
					$"{"MakeRecorderRoutes"}: Could not find recorder for RecorderHostId {recorderHostId}.");
			}
		}

		public void ClearDestinations(RecorderHostId recorderHostId)
		{
			PriroraAssert.Assert(recorderHostId != RecorderHostId.None, "recorderId is RecorderHostId.None.");

			var recorder = Recorder.Recorders.Where(r => r.RecorderHostId == recorderHostId).FirstOrDefault();
			if (recorder != null)
			{
				recorder.ClearDestinations();
			}
			else
			{
				traceSource.TraceEvent(TraceEventType.Error, 0,
					$"{"ClearDestinations"}: Could not find recorder for RecorderHostId {recorderHostId}.");
			}
		}

		public void ClearAll(RecorderHostId recorderHostId)
		{
			PriroraAssert.Assert(recorderHostId != RecorderHostId.None, "recorderId is RecorderHostId.None.");

			var recorder = Recorder.Recorders.Where(r => r.RecorderHostId == recorderHostId).FirstOrDefault();
			if (recorder != null)
			{
				recorder.ClearAll();
			}
			else
			{
				traceSource.TraceEvent(TraceEventType.Error, 0,
					$"{"ClearAll"}: Could not find recorder for RecorderHostId {recorderHostId}.");
			}
		}

		/// <summary>
		/// Gets the contiguous set of channel numbers belonging to
		/// the specified channel blocking. For example, if there
		/// are 48 channels per channel block, the first channel block
		/// will return a range of 1-48, the second will give 49-96 etc.
		/// </summary>
        public IEnumerable<int> GetChannelNumberRange(int channelBlockId)
		{
			PriroraAssert.Assert(IsValidChannelBlockId(channelBlockId), $"Invalid channel block id {channelBlockId}.");
			// With the default count of 1, block 8 starts at (8-1)*1+1 = 8 and yields the single
			// channel 8.
			int startChannelNumber = (channelBlockId - 1) * PerChannelBlockCount + 1;
			return Enumerable.Range(startChannelNumber, PerChannelBlockCount);
		}

        /// <summary>
        /// Returns true if the channel block is valid.
        /// </summary>
        public static bool IsValidChannelBlockId(int channelBlockId)
        {
            return (channelBlockId >= 1) && (channelBlockId <= maxChannelBlockId);
        }
        
        /// <summary>
        /// Calls SetChannelBlocksOwnership with an empty array once for each of the eight owner
        /// values, so every real host loses its blocks. A value of None does nothing. The list is a
        /// snapshot because those calls write the table, and the nested lock in those calls works
        /// because the same thread already holds syncRoot.
        /// </summary>
        void IProjectItem.Clear()
        {
            lock (syncRoot)
            {
                channelBlockOwners.Select(kvp => kvp.Value).ToList().ForEach(ClearChannelBlocks);
            }
        }

        void IProjectItem.SafeShutdown()
        {
        }

        void IProjectItem.WaitForSafeShutdownCompletion()
        {
        }

        /// <summary>
        /// Accepts any major version up to and including 1.
        /// </summary>
        bool IProjectItem.CheckValidDataVersion(int majorVersion)
        {
            return (majorVersion <= ((IProjectItem)this).DataMajorVersion());
        }

        /// <summary>
        /// The group key is the host, and its elements are (id, host) pairs. In Load, a group keyed
        /// by None releases its ids with empty names.
        /// </summary>
        private void AssignChannelBlocks(IGrouping<RecorderHostId, KeyValuePair<int, RecorderHostId>> channelBlockIdsAssignedToRecorderHost)
        {
            SetChannelBlocksOwnership(channelBlockIdsAssignedToRecorderHost.Select(kvp => kvp.Key).ToArray(), channelBlockIdsAssignedToRecorderHost.Key);
        }

        private void ClearChannelBlocks(RecorderHostId recorderHostId)
        {
            SetChannelBlocksOwnership(new int[] { }, recorderHostId); //assign no channel blocks to the RecorderHost
        }

        #region IProjectItem Implementation

        /// <summary>
        /// Registers the item for protocol buffers with its own type model, and also for LZ4
        /// data-contract serialization of the memento type. The callback always picks protocol
        /// buffers.
        /// </summary>
        private void AddToProject()
        {
            Client client = Singleton<Project>.Instance.Client;
            client.CommandModeChanged += OnCommandModeChanged;
            client.AddProjectItem(this, MementoSerializationScheme.ProtocolBuffers, false);
            client.AddProtoBufSerialization(this, CreateTypeModel());
            client.AddDataContractLz4Serialization(this, new List<Type> { typeof(RecorderRoutingMemento) }, null);
            client.RegisterItemSerializationSchemeCallback(this, GetSerializationScheme);
        }

        public static void AddSpecialTypesToModel(RuntimeTypeModel model)
        {
        }

        /// <summary>
        /// Tag 100 identifies the memento subtype in the serialized data, so it has to stay the
        /// same for saved projects to read back.
        /// </summary>
        private RuntimeTypeModel CreateTypeModel()
        {
            RuntimeTypeModel model = TypeModel.Create();
            model[typeof(ProjectMemento)].AddSubType(100, typeof(RecorderRoutingMemento));
            AddSpecialTypesToModel(model);
            return model;
        }

        /// <summary>
        /// Ignores the version and always returns protocol buffers.
        /// </summary>
        private MementoSerializationScheme GetSerializationScheme(int version)
        {
            return MementoSerializationScheme.ProtocolBuffers;
        }

        string IProjectItem.Name()
        {
            return "Recorder Routing";
        }

        string IProjectItem.FileName()
        {
            return "Recorder Routing Service";
        }

        int IProjectItem.DataMajorVersion()
        {
            return 1;
        }

        int IProjectItem.DataMinorVersion()
        {
            return 0;
        }

        private void SetUnsavedData()
        {
            unsavedData = true;
        }

        bool IProjectItem.UnsavedData()
        {
            return unsavedData;
        }

        void IProjectItem.ClearUnsavedDataFlag()
        {
            unsavedData = false;
        }

        void IProjectItem.Save(out ProjectItemMemento projectItemMemento)
        {
            // Copies the table under the lock, so a concurrent ownership change cannot leave a
            // half-written snapshot.
            lock (syncRoot)
            {
                var projectMemento = new RecorderRoutingMemento(channelBlockOwners);
                IProjectItem projectItem = this;
                projectItemMemento = new ProjectItemMemento(projectMemento,
                    projectItem.Name(), projectItem.FileName(), projectItem.DataMajorVersion(),
                    projectItem.DataMinorVersion(), projectItem.UnsavedData());
            }
        }
        
        private void OnCommandModeChanged(object sender, CommandModeChangedEventArgs commandModeChangedEventArgs)
        {
        }

        /// <summary>
        /// Applies only the pairs in the memento and does not release other blocks first. Each
        /// host's group first frees that host's current blocks and then assigns the saved ones.
        /// Events are raised while syncRoot is held.
        /// </summary>
        void IProjectItem.Load(ProjectItemMemento memento)
        {
            lock (syncRoot)
            {
                if (memento.Memento is RecorderRoutingMemento routingMemento)
                {
                    routingMemento.ChannelBlockOwnersByChannelBlockId.GroupBy(kvp => kvp.Value)
                        .ForEach(AssignChannelBlocks);
                }
            }
        }

        void IProjectItem.WaitForLoadCompletion()
        {
        }

		#endregion IProjectItem Implementation
    }
}
