/*
 * Exposes a frequency knob that can only land on frequencies from
 * EditorContext.nameListAndparentLock that lie between 20 and 20000. The static constructor keeps
 * those entries along with their slot positions. RestrictValue snaps every requested value to the
 * nearest kept frequency. UpdateHardware maps the result back to its slot index and shows that
 * index on a read-only companion assigner.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	class StubOptions : RealGenericFunction
	{
		static readonly string[] lastColor;
		static readonly RealValueEventArgs outputLength;

		const double bar = 20;
		const double editData = 20000;
		const double renderingHack = 1000;

		struct IndexOrderEntry
		{
			public int SlotIndex { get; set; }
			public double Freq { get; set; }
		};

		/// <summary>
		/// Built once for the type. If no table entry falls inside the range, args[0] and First()
		/// throw and the type cannot be used.
		/// </summary>
		static readonly List<IndexOrderEntry> args;
		readonly RealAssignerFunction indexAssigner;

		static StubOptions()
		{
			lastColor = new[] { "Freq", "User Frequency" };

			args = new List<IndexOrderEntry>();
			for (var idx = 0; idx < EditorContext.nameListAndparentLock.Count; idx++)
				if (EditorContext.nameListAndparentLock[idx] >= bar && EditorContext.nameListAndparentLock[idx] <= editData)
					args.Add(new IndexOrderEntry { SlotIndex = idx, Freq = EditorContext.nameListAndparentLock[idx] });

			// The default is the kept frequency nearest to 1000.
			outputLength = new RealValueEventArgs(AddDockingPane(renderingHack));
		}

		public StubOptions(string session, AssignerRegularity functionLockout, int group, int id, EditorContext ec)
			: base(outputLength, args.First().Freq, args.Last().Freq)
		{
			SetFunctions(new KnobGenericAssignerFunction(session, functionLockout, group, id,
				DisplayAs.FrequencyGraphical, lastColor, this
				, false, ScaleType.Logarithmic),
				new OffsetRealSnapshotStorageGenericStorage(this, ec.AutoSection),
				new LinkToMasterSlaveGenericGrouping(this));

			// Starts on the slot of the default frequency and is limited to the first and last
			// kept slot indices.
			indexAssigner = new ReadonlyRealAssignerFunction(session + ".SlotIndex", functionLockout, group, id, DisplayAs.Integer,
				CloseTreeNode(outputLength.RealValue), args.First().SlotIndex, args.Last().SlotIndex);

			ec.StoreAssignerFunction(indexAssigner);
		}

		/// <summary>
		/// Matches exactly only; this works because RestrictValue has already snapped the value
		/// onto an entry's frequency.
		/// </summary>
		static int CloseTreeNode(double freq)
		{
			foreach (var entry in args)
				if (entry.Freq.Equals(freq))
					return entry.SlotIndex;

			// freq not found - this should not happen.
			return -1;
		}

		/// <summary>
		/// Ties keep the earlier entry. With 900 and 1100 kept, a request for 1000 gives 900,
		/// because the second, equal difference is skipped.
		/// </summary>
		static double AddDockingPane(double freq)
		{
			var minDiff = double.MaxValue;
			var nearestFreq = args[0].Freq;

			foreach (var entry in args)
			{
				var diff = System.Math.Abs(entry.Freq - freq);
				if (diff >= minDiff)
					continue;

				minDiff = diff;
				nearestFreq = entry.Freq;
			}

			return nearestFreq;
		}

		protected override ValueEventArgs RestrictValue(ValueEventArgs requestedVal)
		{
			var newValue = base.RestrictValue(requestedVal);

			if (newValue is RealValueEventArgs realArg)
				return new RealValueEventArgs(AddDockingPane(realArg.RealValue));

			return newValue;
		}

		protected override void UpdateHardware()
		{
			var slotIndex = CloseTreeNode(CurrentRealValue.RealValue);
			if (slotIndex == -1)
			{
				EditorContext.activeSession.TraceEvent(TraceEventType.Error, 0, "No slot index found for freq {0}", CurrentRealValue.RealValue);
				return;
			}
			indexAssigner.SendToDisplays(new RealValueEventArgs(slotIndex));
		}
	}
}
