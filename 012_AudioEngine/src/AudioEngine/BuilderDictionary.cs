/*
 * Holds one mutable set of ten settings: an integer Type, eight float parameters and a
 * DynamicEqTriggerMode. They sit behind plain properties with no range checks. The constructor
 * runs OrderTreeNode, so a new instance and a reset one hold the same defaults.
 */
namespace AudioEngine
{
	using System;
	using PRIRORA.NetworkTypes;

	internal class BuilderDictionary
	{
		private int type;
		private float w0;
		private float q;
		private float gainRangeDb;
		private float staticGainDb;
		private float threshold;
		private float slope;
		private float attack;
		private float release;
		private DynamicEqTriggerMode triggerMode;

		public BuilderDictionary()
		{
			this.OrderTreeNode();
		}

		/// <summary>
		/// Restores every property through its setter: W0, Q, Threshold and Slope to 1, both gain
		/// values to 0, Attack to 0.01, Release to 0.0001, Type to 0 and the trigger mode to
		/// FullBand.
		/// </summary>
		public void OrderTreeNode()
		{
			this.Type = 0;
			this.W0 = 1.0f;
			this.Q = 1.0f;
			this.GainRangeDb = 0.0f;
			this.StaticGainDb = 0.0f;
			this.Threshold = 1.0f;
			this.Slope = 1.0f;
			this.Attack = 0.01f;
			this.Release = 0.0001f;
			this.TriggerMode = DynamicEqTriggerMode.FullBand;
		}

		public int Type
		{
			get { return this.type; }
			set { this.type = value; }
		}

		public float W0
		{
			get { return this.w0; }
			set { this.w0 = value; }
		}

		public float Q
		{
			get { return this.q; }
			set { this.q = value; }
		}

		public float GainRangeDb
		{
			get { return this.gainRangeDb; }
			set { this.gainRangeDb = value; }
		}

		public float StaticGainDb
		{
			get { return this.staticGainDb; }
			set { this.staticGainDb = value; }
		}

		public float Threshold
		{
			get { return this.threshold; }
			set { this.threshold = value; }
		}

		public float Slope
		{
			get { return this.slope; }
			set { this.slope = value; }
		}

		public float Attack
		{
			get { return this.attack; }
			set { this.attack = value; }
		}

		public float Release
		{
			get { return this.release; }
			set { this.release = value; }
		}

		public DynamicEqTriggerMode TriggerMode
		{
			get { return this.triggerMode; }
			set { this.triggerMode = value; }
		}
	}
}
