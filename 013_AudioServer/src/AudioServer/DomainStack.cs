using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Linq;
using O = PRIRORA.AudioEngineLib.FixedRoutes;

namespace AudioServer
{
	/// <summary>
	/// Tracks the DSP slot indexes of the monitor section's AFL and PFL sources
	/// and raises an event whenever they change.
	/// </summary>
	internal class DomainStack
	{
		/// <summary>
		/// Each AFL source resolves to exactly this many slot indexes; slots beyond what the
		/// assigner provides are padded with silence.
		/// </summary>
		private const int AflSlotCount = 12;
		private const int PflSlotCount = 2;

		private readonly List<int[]> aflSlotIndexes = new List<int[]>();
		private readonly List<int[]> pflSlotIndexes = new List<int[]>();
		/// <summary>
		/// MainMix has no assigner of its own, so its arrays stay all silence and are never
		/// refreshed.
		/// </summary>
		private readonly int[] mainMixAflSlots = new int[AflSlotCount];
		private readonly int[] mainMixPflSlots = new int[PflSlotCount];

		public DomainStack()
		{
			for (int i = 0; i < mainMixAflSlots.Length; i++)
				mainMixAflSlots[i] = O.SILENCE;

			for (int i = 0; i < mainMixPflSlots.Length; i++)
				mainMixPflSlots[i] = O.SILENCE;

			// List position is the assigner id minus the class minimum, which the change handlers
			// rely on when replacing entries in place.
			foreach (int index in AssignerRegularityHelper.AllRegulars(AssignerRegularity.MonitorAflOutput))
				aflSlotIndexes.Add(GetDspSlotIndexes(AssignerRegularity.MonitorAflOutput, index, AflSlotCount));

			foreach (int index in AssignerRegularityHelper.AllRegulars(AssignerRegularity.MonitorPflOutput))
				pflSlotIndexes.Add(GetDspSlotIndexes(AssignerRegularity.MonitorPflOutput, index, PflSlotCount));

			// Subscribing only after both lists are filled means no handler can index into a list
			// that is still being built.
			HookUpSlotEvents(); // after initialization
		}

		/// <summary>
		/// Returns the DSP slot indexes for the given AFL source.
		/// </summary>
		public int[] ConnectNode(AudioProcessingAssignerArgs.MonitorSectionAFLSource notation)
		{
			switch (notation)
			{
				case AudioProcessingAssignerArgs.MonitorSectionAFLSource.MainMix:
					return mainMixAflSlots;
				// Groups and Mixes assume the first and second regulars of the output class, so
				// the class needs at least two members or this throws.
				case AudioProcessingAssignerArgs.MonitorSectionAFLSource.Groups: return aflSlotIndexes[0];
				case AudioProcessingAssignerArgs.MonitorSectionAFLSource.Mixes: return aflSlotIndexes[1];
				// Unknown sources fall back to the silent MainMix slots rather than failing.
				default: return mainMixAflSlots;
			}
		}

		/// <summary>
		/// Returns the DSP slot indexes for the given PFL source.
		/// </summary>
		public int[] ChangeCommand(AudioProcessingAssignerArgs.MonitorSectionPFLSource notation)
		{
			switch (notation)
			{
				case AudioProcessingAssignerArgs.MonitorSectionPFLSource.MainMix:
					return mainMixPflSlots;
				// Same positional assumption as the AFL lookup, with at least two PFL output
				// regulars required.
				case AudioProcessingAssignerArgs.MonitorSectionPFLSource.Groups: return pflSlotIndexes[0];
				case AudioProcessingAssignerArgs.MonitorSectionPFLSource.Mixes: return pflSlotIndexes[1];
				default: return mainMixPflSlots;
			}
		}

		/// <summary>
		/// Returns the DSP slot indexes of the given assigner's source slots,
		/// filled up with silence to the given count.
		/// </summary>
		/// <param name="assignerClass">The assigner class.</param>
		/// <param name="assignerId">The assigner within the class.</param>
		/// <param name="slotCount">The number of indexes to return.</param>
		/// <returns>The DSP slot indexes for the given assigner.</returns>
		private static int[] GetDspSlotIndexes(AssignerRegularity assignerClass, int assignerId, int slotCount)
		{
			List<MemoryFactory> slots = VectorList.IncreaseDeployment.BatchBuildComponent(assignerClass, assignerId).ExitOutline.ToList();
			int[] dspSlotIndexes = new int[slotCount];
			// A source slot that cannot report a DSP index yields silence in its position, so a
			// result always has slotCount entries, never fewer.
			for (int i = 0; i < slotCount; i++)
			{
				// Extra source slots beyond slotCount are dropped.
				if (i < slots.Count) {
					int dspIndex;
					bool valid = slots[i].RegisterProcess().RegisterContext(out dspIndex);
					dspSlotIndexes[i] = valid ? dspIndex : O.SILENCE;
				} else {
					dspSlotIndexes[i] = O.SILENCE;
				}
			}

			return dspSlotIndexes;
		}

		/// <summary>
		/// Refreshes the AFL slot indexes of the changed output.
		/// </summary>
		private void OnAflOutputChanged(PathFormatter channelElement)
		{
			PriroraAssert.Assert(channelElement != null);
			// The list entry is replaced with a new array, so arrays already handed out by
			// ConnectNode keep their old contents.
			aflSlotIndexes[channelElement.CopyPage.Regular - AssignerRegularityHelper.Min(AssignerRegularity.MonitorAflOutput)] = GetDspSlotIndexes(AssignerRegularity.MonitorAflOutput, channelElement.CopyPage.Regular, AflSlotCount);
			OnAflSlotsChanged();
		}

		/// <summary>
		/// Refreshes the PFL slot indexes of the changed output.
		/// </summary>
		private void OnPflOutputChanged(PathFormatter channelElement)
		{
			PriroraAssert.Assert(channelElement != null);
			pflSlotIndexes[channelElement.CopyPage.Regular - AssignerRegularityHelper.Min(AssignerRegularity.MonitorPflOutput)] = GetDspSlotIndexes(AssignerRegularity.MonitorPflOutput, channelElement.CopyPage.Regular, PflSlotCount);
			OnPflSlotsChanged();
		}

		protected void AflOutputDspSlotChanged(MemoryFactory sourceSlot)
		{
			PriroraAssert.Assert((object) sourceSlot != null);
			// Only TeltanexContext senders can be mapped back to their assigner; any other sender
			// trips the assert below.
			TeltanexContext wispSource = sourceSlot as TeltanexContext;
			if ((object) wispSource != null)
			{
				PathFormatter sourceObj = wispSource.PublishAssembly();
				// A source with no owning path is ignored and no event is raised.
				if (sourceObj != null)
				{
					AssignerRegularity assignerClass = sourceObj.HideXmlFile;
					int assignerId = sourceObj.JoinDirectory;
					// The index uses the owner's own class minimum, so it lines up with
					// aflSlotIndexes only when that owner is a MonitorAflOutput assigner.
					this.aflSlotIndexes[assignerId - AssignerRegularityHelper.Min(assignerClass)] = GetDspSlotIndexes(assignerClass, assignerId, AflSlotCount);
					OnAflSlotsChanged();
				}
			} else
			{
				bool flag = false;
				string str = "MonitorSectionSoloSourceSlots.AflOutputDspSlotChanged called with unexpected sender: ";
				MemoryFactory sourceSlot2 = sourceSlot;
				string str2;
				if (sourceSlot != null)
				{
					str2 = sourceSlot2.ToString();
				} else
				{
					str2 = null;
				}
				PriroraAssert.Assert(flag, str + str2);
			}
		}

		protected void PflOutputDspSlotChanged(MemoryFactory sourceSlot)
		{
			PriroraAssert.Assert((object) sourceSlot != null);
			TeltanexContext wispSource = sourceSlot as TeltanexContext;
			if ((object) wispSource != null)
			{
				PathFormatter sourceObj = wispSource.PublishAssembly();
				if (sourceObj != null)
				{
					AssignerRegularity assignerClass = sourceObj.HideXmlFile;
					int assignerId = sourceObj.JoinDirectory;
					// Same indexing rule as the AFL handler, with the owner expected to be a
					// MonitorPflOutput assigner.
					this.pflSlotIndexes[assignerId - AssignerRegularityHelper.Min(assignerClass)] = GetDspSlotIndexes(assignerClass, assignerId, PflSlotCount);
					OnPflSlotsChanged();
				}
			} else
			{
				bool flag = false;
				string str = "MonitorSectionSoloSourceSlots.PflOutputDspSlotChanged called with unexpected sender: ";
				MemoryFactory sourceSlot2 = sourceSlot;
				string str2;
				if (sourceSlot != null)
				{
					str2 = sourceSlot2.ToString();
				} else
				{
					str2 = null;
				}
				PriroraAssert.Assert(flag, str + str2);
			}
		}

		/// <summary>
		/// Subscribes to the changes of every AFL and PFL assigner and its source slots.
		/// </summary>
		private void HookUpSlotEvents()
		{
			foreach (int index in AssignerRegularityHelper.AllRegulars(AssignerRegularity.MonitorAflOutput))
				VectorList.IncreaseDeployment.BatchBuildComponent(AssignerRegularity.MonitorAflOutput, index).urlInstance += new Action<PathFormatter>(OnAflOutputChanged);

			foreach (int index in AssignerRegularityHelper.AllRegulars(AssignerRegularity.MonitorAflSource))
				VectorList.IncreaseDeployment.FormatAssistant(AssignerRegularity.MonitorAflSource, index).namesHeader += new MemoryFactory.MenuItemSettings(this.AflOutputDspSlotChanged);

			foreach (int index in AssignerRegularityHelper.AllRegulars(AssignerRegularity.MonitorPflOutput))
				VectorList.IncreaseDeployment.BatchBuildComponent(AssignerRegularity.MonitorPflOutput, index).urlInstance += new Action<PathFormatter>(OnPflOutputChanged);

			foreach (int index in AssignerRegularityHelper.AllRegulars(AssignerRegularity.MonitorPflSource))
				VectorList.IncreaseDeployment.FormatAssistant(AssignerRegularity.MonitorPflSource, index).namesHeader += new MemoryFactory.MenuItemSettings(this.PflOutputDspSlotChanged);
		}

		/// <summary>
		/// Raises valuesPosition for the AFL slots.
		/// </summary>
		private void OnAflSlotsChanged()
		{
			RegisterAssistant();
		}

		public event EventHandler valuesPosition;
		public void RegisterAssistant()
		{
			// Copying the delegate first keeps a concurrent unsubscribe from nulling it between
			// the check and the call.
			EventHandler assignerEvent = valuesPosition;
			if (assignerEvent != null)
				assignerEvent(this, EventArgs.Empty);
		}

		/// <summary>
		/// Raises firstPath for the PFL slots.
		/// </summary>
		private void OnPflSlotsChanged()
		{
			CloseProject();
		}

		public event EventHandler firstPath;
		public void CloseProject()
		{
			EventHandler assignerEvent = firstPath;
			if (assignerEvent != null)
				assignerEvent(this, EventArgs.Empty);
		}
	}
}
