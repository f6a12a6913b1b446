namespace PRIRORA.AudioServer.Interop
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Runtime.Serialization;

	using global::AudioServer;
	using PRIRORA.AudioServer.SystemCapabilities;
	using PRIRORA.AudioServer.Settings;
	using PRIRORA.NetworkTypes;
	using PRIRORA.ProjectLib;
	using PRIRORA.Severity;
	using PRIRORA.UtilsLib;

	using KeysToHashSets = System.Collections.Generic.Dictionary<InteropDisableListStore.InteropDisableSetKey, System.Collections.Generic.Dictionary<PRIRORA.NetworkTypes.AssignerRegularity, System.Collections.Generic.HashSet<int>>>;
	using Regularities = System.Collections.Generic.Dictionary<PRIRORA.NetworkTypes.AssignerRegularity, System.Collections.Generic.HashSet<int>>;
	using SystemModel = PRIRORA.AudioServer.SystemCapabilities.SystemModel;

	/// <summary>
	/// Stores disables that should be applied when in interop mode.<br />
	/// Register as a project item to implement requirement that interop disables need to be session persistent.
	/// </summary>
	internal class InteropDisableListStore : IProjectItem
	{
		#region Data
		/// <summary>
		///     The sync object
		/// </summary>
		private readonly object syncObject = new object();
		/// <summary>
		/// Memento minor versions: below 2, stored keys may lack a sample rate and are expanded on
		/// load.
		/// </summary>
		private const int MEMENTO_MINORVERSION_SUPPORT_STATE_KEYS = 1;
		private const int MEMENTO_MINORVERSION_SUPPORT_DISABLES_REGULARITIES_WITH_SAMPLE_RATE = 2;
		private const int MINOR_VERSION = 2;
		private const int MAJOR_VERSION = 2;
		private const int PROCESSINGPACK_MINORVERSION = 2;
		private const int MEMENTO_MINORVERSION = 1;

		private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("InteropDisableListStore", SourceLevels.Information);

		/// <summary>
		/// Iff true, there is unsaved data.
		/// </summary>
		private bool sessionWasCleared;

		/// <summary>
		/// Maps each known model to the interop disables to apply to that model.
		/// </summary>
		private Dictionary<InteropDisableSetKey, Dictionary<AssignerRegularity, HashSet<int>>> disabledRegularitiesModelSetMap = new Dictionary<InteropDisableSetKey, Dictionary<AssignerRegularity, HashSet<int>>>();
		private readonly AssistantDesigner interopStateAssigner;
		/// <summary>
		/// Maps a control variant to the model whose stored disables it may reuse when it has none
		/// of its own.
		/// </summary>
		private static readonly Dictionary<Model, Model> modelUpgradeMap = new Dictionary<Model, Model>
			{
			};
		#endregion Data

		#region Constructors
		/// <summary>
		/// Initialises a new instance of the <see cref="InteropDisableListStore"/> class.
		/// </summary>
		/// <param name="interopStateAssigner">
		/// The interop session state assigner.
		/// </param>
		public InteropDisableListStore(AssistantDesigner interopStateAssigner)
		{
			this.interopStateAssigner = interopStateAssigner;
			Singleton<Project>.Instance.Client.AddProjectItem(this, MementoSerializationScheme.DataContractLz4);
			// Both memento types are registered so older session files holding the model-only
			// Memento can still be read.
			Singleton<Project>.Instance.Client.AddDataContractLz4Serialization(this, new System.Collections.Generic.List<System.Type> {typeof(Memento), typeof(MementoEx)});
		}
		#endregion Constructors

		#region Properties
		/// <summary>
		///     Gets the broadcast family flag that indicates this model is one of the broadcast family (S and L Sub compatible) models.
		/// </summary>
		private bool IsBroadcastFamily
		{
			get
			{
				return Options.Options.IsBroadcastFamily;
			}
		}
		#endregion Properties

		#region Methods
		/// <summary>
		/// Marks the data as unsaved.
		/// </summary>
		public void CleanMemory()
		{
			this.sessionWasCleared = true;
		}

		#region Helper Methods
		/// <summary>
		///     Builds the set key.
		/// </summary>
		/// <returns>The set key.</returns>
		private InteropDisableSetKey BuildSetKey()
		{
			// Sample rate is part of the key only on the broadcast family; other models always key
			// with a null rate.
			Model model = Singleton<SystemModel>.Instance.CurrentModel;
			return new InteropDisableSetKey(
				model,
				this.IsBroadcastFamily ? (SampleRate?)Singleton<SystemSampleRate>.Instance.CurrentSampleRate : null,
				Singleton<SystemAudioProcessingPack>.Instance.CurrentPack);
		}

		/// <summary>
		/// Returns a copy of the current interop disables for the current model.
		/// </summary>
		public Regularities ListServer()
		{
			InteropDisableSetKey setKey = this.BuildSetKey();
			Regularities presentRegularities;
			lock (this.syncObject)
			{
				// Hands back a new outer dictionary so callers cannot change the stored map,
				// though the inner sets are shared.
				presentRegularities = this.disabledRegularitiesModelSetMap.TryGetValue(
					setKey,
					out presentRegularities) ? new Regularities(presentRegularities) : new Regularities();
			}

			return presentRegularities;
		}

		/// <summary>
		/// Returns the set of regularies that are valid to have interop disables applied, the set of interop disabled regularities.
		/// </summary>
		/// <returns>The interop disabled regularities.</returns>
		private Regularities GetDisabledRegularities()
		{
			var enabledRegularities = new Regularities();
			foreach (var regularity in this.interopStateAssigner.UpdateConfig())
			{
				var presentSet = new HashSet<int>();
				foreach (int index in regularity.AllRegulars())
				{
					if (this.interopStateAssigner.InsertToolbar(regularity, index))
					{
						presentSet.Add(index);
					}
				}

				// Regularities with no qualifying index are left out, so an empty result means
				// nothing is disabled.
				if (presentSet.Count > 0)
				{
					enabledRegularities.Add(regularity, presentSet);
				}
			}

			return enabledRegularities;
		}
		#endregion Helper Methods

		/// <summary>
		///     Gets the name.
		/// </summary>
		string IProjectItem.Name()
		{
			return "InteropDisables";
		}

		/// <summary>
		///     Gets the name of the file.
		/// </summary>
		string IProjectItem.FileName()
		{
			return "InteropDisables";
		}

		int IProjectItem.DataMajorVersion()
		{
			// Major version returned is PROCESSINGPACK_MINORVERSION, which CheckValidDataVersion
			// compares against.
			return PROCESSINGPACK_MINORVERSION;
		}

		int IProjectItem.DataMinorVersion()
		{
			return MINOR_VERSION;
		}

		/// <summary>
		///     Gets the data has changed flag.
		/// </summary>
		bool IProjectItem.UnsavedData()
		{
			return this.sessionWasCleared;
		}

		/// <summary>
		///     Gets the memento.
		/// </summary>
		/// <param name="data">The memento packed with version information.</param>
		void IProjectItem.Save(out ProjectItemMemento data)
		{
			Regularities presentRegularities = null;

			InteropDisableSetKey setKey = this.BuildSetKey();
			// Gathered outside the lock; then only the current key is replaced or, when ViewStore
			// is off, removed, leaving other keys' entries intact.
			bool newSaveData = this.interopStateAssigner.ViewStore;
			if (newSaveData)
			{
				presentRegularities = this.GetDisabledRegularities();
			}

			lock (this.syncObject)
			{
				if (newSaveData)
				{
					this.disabledRegularitiesModelSetMap[setKey] = presentRegularities;
				}
				else
				{
					this.disabledRegularitiesModelSetMap.Remove(setKey);
				}

				// The memento wraps the live map rather than a copy, so it is built while still
				// holding the lock.
				var memento = new MementoEx(this.disabledRegularitiesModelSetMap);
				IProjectItem projectItem = this;
				data = new ProjectItemMemento(
					memento,
					projectItem.Name(),
					projectItem.FileName(),
					projectItem.DataMajorVersion(),
					projectItem.DataMinorVersion(),
					projectItem.UnsavedData());
			}
		}

		/// <summary>
		///     Clears dirty flags.
		/// </summary>
		void IProjectItem.ClearUnsavedDataFlag()
		{
			this.sessionWasCleared = false;
		}

		/// <summary>
		///     Sets the memento.
		/// </summary>
		/// <param name="data">The memento packed with version information.</param>
		void IProjectItem.Load(ProjectItemMemento data)
		{
			if (data == null)
			{
				traceSource.TraceEvent(TraceEventType.Warning, 0, "No project data for project item {0}", ((IProjectItem)this).Name());
				return;
			}

			if (data.Memento == null)
			{
				// A present item with no memento is treated as corrupt, unlike a missing item
				// which only traces a warning.
				throw new System.NullReferenceException("Memento is null.");
			}

			var mementoEx = data.Memento as MementoEx;
			if (mementoEx == null)
			{
				var memento = data.Memento as Memento;
				if (memento != null)
				{
					mementoEx = UpgradeMemento(memento);
				}
				else 
				{ 
					mementoEx = null; 
				}
			}

			if (mementoEx == null)
			{
				throw new System.InvalidCastException(string.Format("Memento is of unsupported type {0}.", data.Memento.GetType()));
			}

			// Upgrades run before the map is swapped in, so readers never see a half-upgraded map.
			var regularitiesModelSetMap = this.UpgradeDisablesIfRequired(data.MementoMinorVersion, mementoEx.DisabledRegulars);
			lock (this.syncObject)
			{
				this.disabledRegularitiesModelSetMap = regularitiesModelSetMap;
			}
			if (Options.Options.SupportsInteropMode)
			{
				InteropDisableSetKey setKey = this.BuildSetKey();

				// Mode is re-entered only when the loaded data holds an entry for the exact
				// current model, rate and pack.
				if (regularitiesModelSetMap.ContainsKey(setKey))
				{
					this.interopStateAssigner.RegisterAssembly();
				}
			}
		}

		/// <summary>
		///     Apply any upgrades required.
		/// </summary>
		/// <param name="memetoMinorVersion">The disables minor version.</param>
		/// <param name="disabledRegularitiesModelSetMap">The disabled regularities for all models and display controllers.</param>
		/// <returns>The upgraded list of disables.</returns>
		private KeysToHashSets UpgradeDisablesIfRequired(int memetoMinorVersion, KeysToHashSets disabledRegularitiesModelSetMap)
		{
			KeysToHashSets upgradedDisables = disabledRegularitiesModelSetMap;
			// Only the sample-rate upgrade is version gated; the shared-model upgrade below runs
			// on every load.
			if (memetoMinorVersion < MEMENTO_MINORVERSION_SUPPORT_DISABLES_REGULARITIES_WITH_SAMPLE_RATE)
			{
				upgradedDisables = this.UpgradeMissingSampleRatesInStoredDisablesIfRequired(memetoMinorVersion, upgradedDisables);
			}

			upgradedDisables = this.UpgradeUsingDifferentModelIfRequired(upgradedDisables);

			#region Traces
			if (traceSource.Switch.ShouldTrace(TraceEventType.Verbose))
			{
				foreach (var pair in disabledRegularitiesModelSetMap)
				{
					traceSource.TraceEvent(TraceEventType.Verbose, "Loaded: {0}: {1} regularities", pair.Key, pair.Value.Count);
				}

				// Reference equality tells whether any upgrade built a new map, since each upgrade
				// returns its input unchanged when it does nothing.
				if (ReferenceEquals(upgradedDisables, disabledRegularitiesModelSetMap))
				{
					traceSource.TraceEvent(TraceEventType.Verbose, "No upgrade required");
				}
				else
				{
					foreach (var pair in upgradedDisables)
					{
						traceSource.TraceEvent(TraceEventType.Verbose, "Upgraded: {0}: {1} regularities", pair.Key, pair.Value.Count);
					}
				}
			}
			#endregion Traces

			return upgradedDisables;
		}

		/// <summary>
		/// Upgrades stored disables without a sample rate to one entry for each sample rate.
		/// </summary>
		/// <param name="memetoMinorVersion">The disables minor version.</param>
		/// <param name="disabledRegularitiesModelSetMap">The disabled regularities for all models and display controllers.</param>
		/// <returns>The upgraded list of disables.</returns>
		private KeysToHashSets UpgradeMissingSampleRatesInStoredDisablesIfRequired(int memetoMinorVersion, KeysToHashSets disabledRegularitiesModelSetMap)
		{
			var upgradedDisables = disabledRegularitiesModelSetMap;
			if (memetoMinorVersion < MEMENTO_MINORVERSION_SUPPORT_DISABLES_REGULARITIES_WITH_SAMPLE_RATE)
			{
				// Non-broadcast models keep a null rate in their keys, so their old entries need
				// no expansion.
				if (this.IsBroadcastFamily)
				{
					upgradedDisables = new KeysToHashSets();
					foreach (var pair in disabledRegularitiesModelSetMap)
					{
						if (!pair.Key.SampleRate.HasValue)
						{
							// A key without a rate becomes two keys, one for 48 and one for 96,
							// both pointing at the same set instance.
							foreach (var sampleRate in new[] { SampleRate.Rate48000, SampleRate.Rate96000 })
							{
								upgradedDisables.Add(
									new InteropDisableSetKey(pair.Key) { SampleRate = sampleRate },
									pair.Value);
							}
						}
						else
						{
							// Add throws if an expanded key duplicates an entry that already
							// carried a rate.
							upgradedDisables.Add(pair.Key, pair.Value);
						}
					}

					#region Traces
					traceSource.TraceEvent(TraceEventType.Information, "UpgradeMissingSampleRatesInStoredDisablesIfRequired upgraded loaded disables");
					#endregion Traces
				}
			}

			return upgradedDisables;
		}
		/// <summary>
		/// Adds disables for the current model, where it has none, from those stored for the model it shares disables with.
		/// </summary>
		/// <param name="disabledRegularitiesModelSetMap">The old list of interop disables.</param>
		/// <returns>The upgraded listed of interop disables.</returns>
		private KeysToHashSets UpgradeUsingDifferentModelIfRequired(KeysToHashSets disabledRegularitiesModelSetMap)
		{
			KeysToHashSets upgradedDisables = disabledRegularitiesModelSetMap;
			InteropDisableSetKey setKey = this.BuildSetKey();
			Model sharedModel;
			// Only fills a gap: an existing entry for the current key is never overwritten by
			// shared data.
			if (!disabledRegularitiesModelSetMap.ContainsKey(setKey)
				&& modelUpgradeMap.TryGetValue(Singleton<SystemModel>.Instance.CurrentModel, out sharedModel))
			{
				var sharedSetKey = new InteropDisableSetKey(setKey) { Model = sharedModel };
				Regularities sharedRegularities;
				if (disabledRegularitiesModelSetMap.TryGetValue(sharedSetKey, out sharedRegularities))
				{
					// Copies the outer map before adding so the caller's map is left unchanged;
					// the shared set itself is not copied.
					upgradedDisables = new KeysToHashSets(disabledRegularitiesModelSetMap);
					upgradedDisables.Add(setKey, sharedRegularities);
				}

				#region Traces
				// Traced whenever a shared model exists, even if no shared entry was found and
				// nothing was added.
				traceSource.TraceEvent(TraceEventType.Information, $"UpgradeUsingDifferentModelIfRequired added an entry using loaded {sharedModel} data.");
				#endregion Traces
			}

			return upgradedDisables;
		}

		/// <summary>
		///     Waits for the loading to complete.
		/// </summary>
		void IProjectItem.WaitForLoadCompletion()
		{
		}

		/// <summary>
		///     Clears the project item's contents.
		/// </summary>
		void IProjectItem.Clear()
		{
			lock (this.syncObject)
			{
				this.disabledRegularitiesModelSetMap.Clear();
			}

			string failureMessage;
			// After clearing, the session tries to re-enable all items and leave interop mode;
			// failures are traced, not thrown.
			if (!this.interopStateAssigner.InsertPane(out failureMessage))
			{
				traceSource.TraceEvent(TraceEventType.Error, 0, "Showfile Clear failed to enable all interop items{0}", string.IsNullOrEmpty(failureMessage) ? "." : " because " + failureMessage + ".");
			}

			if (!this.interopStateAssigner.SplitRegistry())
			{
				traceSource.TraceEvent(TraceEventType.Error, 0, "Showfile Clear failed to leave interop mode.");
			}
		}

		/// <summary>
		///     Safely shuts down any activity.
		/// </summary>
		void IProjectItem.SafeShutdown()
		{
		}

		/// <summary>
		///     Waits for the safe shutdown to complete.
		/// </summary>
		void IProjectItem.WaitForSafeShutdownCompletion()
		{
		}

		bool IProjectItem.CheckValidDataVersion(int major)
		{
			// Files from any equal or lower major version are accepted; higher ones are rejected.
			return major <= ((IProjectItem)this).DataMajorVersion();
		}

		private static MementoEx UpgradeMemento(Memento memento)
		{
			var upgradedDisables = new KeysToHashSets();
			foreach (var pair in memento.DisabledRegulars)
			{
				// Old model-only data gets a null sample rate and pack 0, so it matches keys only
				// after the sample-rate upgrade or on non-broadcast models.
				upgradedDisables.Add(new InteropDisableSetKey(pair.Key, null, 0), pair.Value);
			}

			return new MementoEx(upgradedDisables);
		}
		#endregion Methods


		/// <summary>
		/// Identifies a set of interop disables by model, sample rate and audio processing pack.
		/// </summary>
		[DataContract]
		public class InteropDisableSetKey
		{
			private Model model;
			private SampleRate? sampleRate;
			private AudioProcessingPack? audioProcessingPack;

			/// <summary>
			/// Initialises a new instance of the <see cref="InteropDisableSetKey"/> class.
			/// </summary>
			/// <param name="model">The model.</param>
			/// <param name="sampleRate">The sample rate.</param>
			/// <param name="audioProcessingPack">The audio processing pack.</param>
			public InteropDisableSetKey(Model model, SampleRate? sampleRate, AudioProcessingPack audioProcessingPack)
			{
				Model = model;
				SampleRate = sampleRate;
				AudioProcessingPack = audioProcessingPack;
			}

			/// <summary>
			/// Copy constructor used with an object initializer to derive a key differing in one
			/// field.
			/// </summary>
			public InteropDisableSetKey(InteropDisableSetKey setKey)
				: this(setKey.Model)
			{
				this.SampleRate = setKey.SampleRate;
				this.AudioProcessingPack = setKey.AudioProcessingPack;
			}

			private InteropDisableSetKey(Model model)
			{
				this.Model = model;
			}

			/// <summary>
			/// Gets or sets the model for this disabled set.
			/// </summary>
			[DataMember]
			public Model Model
			{
				get { return this.model; }
				set { this.model = value; }
			}

			/// <summary>
			/// Gets or sets the sample rate for this disabled set.
			/// </summary>
			[DataMember]
			public SampleRate? SampleRate
			{
				get { return this.sampleRate; }
				set { this.sampleRate = value; }
			}

			/// <summary>
			/// Gets or sets the audio processing pack for this set.
			/// </summary>
			[DataMember]
			public AudioProcessingPack? AudioProcessingPack
			{
				get { return this.audioProcessingPack; }
				set { this.audioProcessingPack = value; }
			}

			public bool Equals(InteropDisableSetKey setKey)
			{
				if (ReferenceEquals(this, setKey))
				{
					return true;
				}

				if (!ReferenceEquals(null, setKey) && this.GetType() == setKey.GetType())
				{
					// Nullable comparisons treat two nulls as equal, so null rates and packs match
					// each other.
					return this.Model == setKey.Model && this.SampleRate == setKey.SampleRate && this.AudioProcessingPack == setKey.AudioProcessingPack;
				}

				return false;
			}

			public override bool Equals(object obj)
			{
				return this.Equals(obj as InteropDisableSetKey);
			}

			public override int GetHashCode()
			{
				unchecked
				{
					int hashCode = this.Model.GetHashCode();
					// Uses the same fields as Equals, so equal keys hash alike; 397 is just a
					// mixing multiplier.
					hashCode = (hashCode * 397) ^ (this.SampleRate != null ? this.SampleRate.GetHashCode() : 0);
					hashCode = (hashCode * 397) ^ (this.AudioProcessingPack != null ? this.AudioProcessingPack.GetHashCode() : 0);
					return hashCode;
				}
			}

			public static bool operator ==(InteropDisableSetKey left, InteropDisableSetKey right)
			{
				return object.Equals(left, right);
			}

			public static bool operator !=(InteropDisableSetKey left, InteropDisableSetKey right)
			{
				return !object.Equals(left, right);
			}

			public override string ToString()
			{
				return $"{this.Model}, SampleRate {this.SampleRate?.ToString() ?? "null"}, AudioProcessingPack {this.AudioProcessingPack?.ToString() ?? "null"}";
			}
		}

		[DataContract]
		internal class MementoEx : ProjectMemento
		{
			private KeysToHashSets regularitiesModelSetMap;

			/// <summary>
			/// Initialises a new instance of the <see cref="MementoEx"/> class.
			/// </summary>
			/// <param name="disabledRegulars">The interop disables.</param>
			public MementoEx(KeysToHashSets disabledRegulars)
			{
				this.DisabledRegulars = disabledRegulars;
			}

			/// <summary>
			/// Gets the regularities disabled for use when in interop mode.
			/// </summary>
			[DataMember]
			public KeysToHashSets DisabledRegulars
			{
				get { return this.regularitiesModelSetMap; }
				private set { this.regularitiesModelSetMap = value; }
			}
		}

		/// <summary>
		/// Older memento holding interop disables keyed by model only.
		/// </summary>
		[DataContract]
		internal class Memento : ProjectMemento
		{
			private Dictionary<Model, Regularities> disabledRegularitiesModelSetMap;

			/// <summary>
			/// Initialises a new instance of the <see cref="Memento"/> class.
			/// </summary>
			/// <param name="disabledRegulars">The interop disables.</param>
			public Memento(Dictionary<Model, Regularities> disabledRegulars)
			{
				this.DisabledRegulars = disabledRegulars;
			}

			/// <summary>
			/// Gets the regularities disabled for use when in interop mode.
			/// </summary>
			[DataMember]
			public Dictionary<Model, Regularities> DisabledRegulars
			{
				get { return this.disabledRegularitiesModelSetMap; }
				private set { this.disabledRegularitiesModelSetMap = value; }
			}
		}
	}
}
