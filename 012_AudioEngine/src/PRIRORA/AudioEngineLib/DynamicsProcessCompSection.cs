/*
 * Holds the compressor settings of a DynamicsProcess as a helper object it owns. Each setter
 * passes a ClientCollection code, the new value and its own backing field as an out argument to a
 * parent method chosen by value type: UnregisterToolbox for flags, Join for group numbers,
 * FreeFile for enums and SearchQueue for floats. A field therefore changes only through what the
 * parent writes to it, and the getters just return the fields. LoadNetwork sets the defaults
 * directly, without going through the parent.
 */
using AudioEngine;
using PRIRORA.RalneRen;

namespace PRIRORA.AudioEngineLib
{
	// Not a process block, but helper class for DynamicsProcess
	public class DynamicsProcessCompSection : IInOutProcess
	{
		/// <summary>
		/// The owning process; every setter routes through it, and LoadNetwork reads its Num.
		/// </summary>
		private readonly DynamicsProcess parent;
		private bool inState;
		private bool useExternalKey;
		private int writeGroup;
		private int readGroup;
		private bool muteSidechain;
		private bool filterInState;
		private DynamicsDspFilterType dspFilterType;
		private float filterFreqHz;
		private float filterBandwidthOct;
		private DynamicsCompSidechainType sidechainType;
		private float thresholdDb;
		private float ratio;
		private float kneeDb;
		private float attackMs;
		private float holdMs;
		private float releaseMs;
		private float makeUpGainDb;

		public DynamicsProcessCompSection(DynamicsProcess dynamicsProcess)
		{
			parent = dynamicsProcess;
		}

		/// <summary>
		/// Restores the defaults by assigning the fields directly, so no parent call is made for
		/// them. Both sidechain groups start at the parent's Num: for example, Num 3 gives write
		/// group 3 and read group 3.
		/// </summary>
		internal void LoadNetwork()
		{
			inState = false;
			useExternalKey = false;
			writeGroup = parent.Num;
			readGroup = writeGroup;
			muteSidechain = false;
			filterInState = false;
			dspFilterType = DynamicsDspFilterType.Lp12;
			filterFreqHz = 1000f;
			filterBandwidthOct = 1.0f;
			sidechainType = DynamicsCompSidechainType.FeedForwardRms;
			thresholdDb = 0.0f;
			ratio = 1.0f;
			kneeDb = 3.0f;
			attackMs = 10.0f;
			holdMs = 0.0f;
			releaseMs = 100.0f;
			makeUpGainDb = 0.0f;
		}

		// ---- IInOutProcess setter/getters ----
		public bool InState
		{
			get { return this.inState; }
			// Because inState is an out argument, the parent method must assign it, and the field
			// holds whatever that method writes.
			set { this.parent.UnregisterToolbox(ClientCollection.keywords, value, out this.inState); }
		}

		public bool UseExternalKey
		{
			get { return this.useExternalKey; }
			set { this.parent.UnregisterToolbox(ClientCollection.parentData, value, out this.useExternalKey); }
		}

		public int WriteGroup
		{
			get { return this.writeGroup; }
			set { this.parent.Join(ClientCollection.handlerAvailable, value, out this.writeGroup); }
		}

		public int ReadGroup
		{
			get { return this.readGroup; }
			set { this.parent.Join(ClientCollection.optionsCache, value, out this.readGroup); }
		}

		public bool MuteSidechain
		{
			get { return this.muteSidechain; }
			set { this.parent.UnregisterToolbox(ClientCollection.nameInstance, value, out this.muteSidechain); }
		}

		public bool FilterInState
		{
			get { return this.filterInState; }
			set { this.parent.UnregisterToolbox(ClientCollection.generatorList, value, out this.filterInState); }
		}

		public DynamicsDspFilterType DspFilterType
		{
			get { return this.dspFilterType; }
			set { this.parent.FreeFile(ClientCollection.uriInitialized, value, out this.dspFilterType); }
		}

		public float FilterFreqHz
		{
			get { return this.filterFreqHz; }
			set { this.parent.SearchQueue(ClientCollection.lockInitialized, value, out this.filterFreqHz); }
		}

		public float FilterBandwidthOct
		{
			get { return this.filterBandwidthOct; }
			set { this.parent.SearchQueue(ClientCollection.propStoreInstance, value, out this.filterBandwidthOct); }
		}

		public DynamicsCompSidechainType SidechainType
		{
			get { return this.sidechainType; }
			set { this.parent.FreeFile(ClientCollection.lineLength, value, out this.sidechainType); }
		}

		public float ThresholdDb
		{
			get { return this.thresholdDb; }
			set { this.parent.SearchQueue(ClientCollection.activeOptions, value, out this.thresholdDb); }
		}

		public float Ratio
		{
			get { return this.ratio; }
			set { this.parent.SearchQueue(ClientCollection.logAvailable, value, out this.ratio); }
		}

		public float KneeDb
		{
			get { return this.kneeDb; }
			// Values below 0.01 are raised to 0.01 before they reach the parent, so 0 or -3 become
			// 0.01 while 3 passes unchanged. NaN fails the comparison and is passed as is.
			set { this.parent.SearchQueue(ClientCollection.firstGenerator, (value < 0.01f) ? 0.01f : value, out this.kneeDb); }
		}

		public float AttackMs
		{
			get { return this.attackMs; }
			set { this.parent.SearchQueue(ClientCollection.addressPosition, value, out this.attackMs); }
		}

		public float HoldMs
		{
			get { return this.holdMs; }
			set { this.parent.SearchQueue(ClientCollection.syncObject, value, out this.holdMs); }
		}

		public float ReleaseMs
		{
			get { return this.releaseMs; }
			set { this.parent.SearchQueue(ClientCollection.previousOutput, value, out this.releaseMs); }
		}

		public float MakeUpGainDb
		{
			get { return this.makeUpGainDb; }
			set { this.parent.SearchQueue(ClientCollection.generatorHandle, value, out this.makeUpGainDb); }
		}
	}
}
