/*
 * Holds the de-esser settings of a DynamicsProcess as a helper object. Each setter passes a
 * ClientCollection code, the new value and its backing field as an out argument to the parent:
 * UnregisterToolbox for flags, FreeFile for the filter type and SearchQueue for floats. The fields
 * therefore change only through the parent. DeployCommand writes the defaults straight into the
 * fields without any parent call.
 */
using AudioEngine;
using PRIRORA.RalneRen;

namespace PRIRORA.AudioEngineLib
{
	// Not a process block, but helper class for DynamicsProcess
	public class DynamicsProcessDeEsserSection
	{
		private readonly DynamicsProcess parent;
		private bool usePeakDetector;
		private bool split;
		private DynamicsDspFilterType dspFilterType;
		private float freqHz;
		private float bandwidthOct;
		private float absoluteThresholdDb;
		private float relativeThresholdDb;
		private float ratio;

		public DynamicsProcessDeEsserSection(DynamicsProcess dynamicsProcess)
		{
			parent = dynamicsProcess;
		}

		/// <summary>
		/// Unlike the comp and gate sections, this section has no in state or sidechain group.
		/// These defaults bypass the parent, so nothing is forwarded for them.
		/// </summary>
		internal void DeployCommand()
		{
			usePeakDetector = false;
			split = true;
			dspFilterType = DynamicsDspFilterType.HpLr2;
			freqHz = 1000f;
			bandwidthOct = 1f;
			absoluteThresholdDb = -60f;
			relativeThresholdDb = 0f;
			ratio = 1f;
		}

		public bool UsePeakDetector
		{
			get { return this.usePeakDetector; }
			set { this.parent.UnregisterToolbox(ClientCollection.lastValues, value, out this.usePeakDetector); }
		}

		public bool Split
		{
			get { return this.split; }
			set { this.parent.UnregisterToolbox(ClientCollection.currentData, value, out this.split); }
		}

		public DynamicsDspFilterType DspFilterType
		{
			get { return this.dspFilterType; }
			set { this.parent.FreeFile(ClientCollection.uriHandle, value, out this.dspFilterType); }
		}

		public float FreqHz
		{
			get { return this.freqHz; }
			set { this.parent.SearchQueue(ClientCollection.filterPosition, value, out this.freqHz); }
		}

		public float BandwidthOct
		{
			get { return this.bandwidthOct; }
			set { this.parent.SearchQueue(ClientCollection.queryInitialized, value, out this.bandwidthOct); }
		}

		public float AbsoluteThresholdDb
		{
			get { return this.absoluteThresholdDb; }
			set { this.parent.SearchQueue(ClientCollection.fontHeader, value, out this.absoluteThresholdDb); }
		}

		public float RelativeThresholdDb
		{
			get { return this.relativeThresholdDb; }
			set { this.parent.SearchQueue(ClientCollection.currentWindow, value, out this.relativeThresholdDb); }
		}

		public float Ratio
		{
			get { return this.ratio; }
			set { this.parent.SearchQueue(ClientCollection.versionHandle, value, out this.ratio); }
		}
	}
}
