/*
 * Holds the gate settings of a DynamicsProcess. It has the same in state, external key, sidechain
 * group, sidechain mute and key filter settings as the compressor section, plus peak detection,
 * inversion, depth and hysteresis. Setters pass a ClientCollection code, the value and the backing
 * field as an out argument to a parent method picked by type: UnregisterToolbox for flags, Join
 * for groups, FreeFile for the filter type and SearchQueue for floats. A field therefore changes
 * only through what the parent writes. LoadNetwork resets every settable field directly, without
 * calling the parent.
 */
using AudioEngine;
using PRIRORA.RalneRen;

namespace PRIRORA.AudioEngineLib
{
	// Not a process block, but helper class for DynamicsProcess
	public class DynamicsProcessGateSection : IInOutProcess
	{
		/// <summary>
		/// Owner of this section; setters route through it, and LoadNetwork reads its Num.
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
		private bool usePeakDetector;
		private bool invert;
		private float thresholdDb;
		private float ratio;
		private float kneeDb;
		private float depthDb;
		private float attackMs;
		private float holdMs;
		private float releaseMs;
		private float hysteresisDb;

		public DynamicsProcessGateSection(DynamicsProcess dynamicsProcess)
		{
			parent = dynamicsProcess;
		}

		/// <summary>
		/// Defaults match the compressor section where the two overlap, with depth 0 dB and
		/// hysteresis 3 dB added. The read group copies the write group, so both start at the
		/// parent's Num.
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
			usePeakDetector = false;
			invert = false;
			thresholdDb = 0.0f;
			ratio = 1.0f;
			kneeDb = 3.0f;
			depthDb = 0.0f;
			attackMs = 10.0f;
			holdMs = 0.0f;
			releaseMs = 100.0f;
			hysteresisDb = 3.0f;
		}

		// ---- IInOutProcess setter/getters ----
		public bool InState
		{
			get { return this.inState; }
			set { this.parent.UnregisterToolbox(ClientCollection.propStoreSet, value, out this.inState); }
		}

		public bool UseExternalKey
		{
			get { return this.useExternalKey; }
			set { this.parent.UnregisterToolbox(ClientCollection.previousFont, value, out this.useExternalKey); }
		}

		public int WriteGroup
		{
			get { return this.writeGroup; }
			// This int setting uses Join, following the type-based choice of parent method used
			// throughout; the out field receives whatever Join assigns.
			set { this.parent.Join(ClientCollection.urlID, value, out this.writeGroup); }
		}

		public int ReadGroup
		{
			get { return this.readGroup; }
			set { this.parent.Join(ClientCollection.sessionPosition, value, out this.readGroup); }
		}

		public bool MuteSidechain
		{
			get { return this.muteSidechain; }
			set { this.parent.UnregisterToolbox(ClientCollection.namesList, value, out this.muteSidechain); }
		}

		public bool FilterInState
		{
			get { return this.filterInState; }
			set { this.parent.UnregisterToolbox(ClientCollection.rootNames, value, out this.filterInState); }
		}

		public DynamicsDspFilterType DspFilterType
		{
			get { return this.dspFilterType; }
			set { this.parent.FreeFile(ClientCollection.activeReason, value, out this.dspFilterType); }
		}

		public float FilterFreqHz
		{
			get { return this.filterFreqHz; }
			set { this.parent.SearchQueue(ClientCollection.optionsDisposed, value, out this.filterFreqHz); }
		}

		public float FilterBandwidthOct
		{
			get { return this.filterBandwidthOct; }
			set { this.parent.SearchQueue(ClientCollection.keywordsAvailable, value, out this.filterBandwidthOct); }
		}

		public bool UsePeakDetector
		{
			get { return this.usePeakDetector; }
			set { this.parent.UnregisterToolbox(ClientCollection.rootQuery, value, out this.usePeakDetector); }
		}

		public bool Invert
		{
			get { return this.invert; }
			set { this.parent.UnregisterToolbox(ClientCollection.currentLog, value, out this.invert); }
		}

		public float ThresholdDb
		{
			get { return this.thresholdDb; }
			set { this.parent.SearchQueue(ClientCollection.namesInstance, value, out this.thresholdDb); }
		}

		public float Ratio
		{
			get { return this.ratio; }
			set { this.parent.SearchQueue(ClientCollection.sessionCache, value, out this.ratio); }
		}

		public float KneeDb
		{
			get { return this.kneeDb; }
			// Clamped like the compressor knee: anything under 0.01, such as 0 or -1, is passed as
			// 0.01. NaN passes through because the comparison is false.
			set { this.parent.SearchQueue(ClientCollection.syncObjectAvailable, (value < 0.01f) ? 0.01f : value, out this.kneeDb); }
		}

		public float DepthDb
		{
			get { return this.depthDb; }
			set { this.parent.SearchQueue(ClientCollection.userDataID, value, out this.depthDb); }
		}

		public float AttackMs
		{
			get { return this.attackMs; }
			set { this.parent.SearchQueue(ClientCollection.handlerHeader, value, out this.attackMs); }
		}

		public float HoldMs
		{
			get { return this.holdMs; }
			set { this.parent.SearchQueue(ClientCollection.pathInitialized, value, out this.holdMs); }
		}

		public float ReleaseMs
		{
			get { return this.releaseMs; }
			set { this.parent.SearchQueue(ClientCollection.valuesPosition, value, out this.releaseMs); }
		}

		public float HysteresisDb
		{
			get { return this.hysteresisDb; }
			// Hysteresis has no clamp, so negative values reach the parent unchanged.
			set { this.parent.SearchQueue(ClientCollection.nextLock, value, out this.hysteresisDb); }
		}
	}
}
