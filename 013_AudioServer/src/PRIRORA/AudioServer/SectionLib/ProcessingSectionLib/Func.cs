/*
 * Defines processing blocks and assigner functions for a path's signal chain. The graphic EQ block
 * builds 32 fixed-frequency band functions with formatted labels, pushes the selected gain range
 * to every band and converts its input gain to a multiplier for its GUI process. The fader
 * grouping block keeps one switch per master VCA in step with a shared grouping database, and
 * defers refused groupings until message processing completes. The insert block owns an insert DSP
 * process, optional send and return meters and a rack slot function. The meter function gathers
 * meter sources from its own block or from grouped slave blocks, and a bool function selects its
 * parent on a shared core when it turns on.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using PRIRORA.AssignerLib;
using static PRIRORA.AudioServer.AudioUtilsLib.DspEngine;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.AudioServer.ProcessingBlockLib;
using PRIRORA.DisplayUtils;
using PRIRORA.DspIO;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.AudioEngineLib;
using PRIRORA.UtilsLib;
using static PRIRORA.AudioServer.Common.ProcessingBlockLib.ProcessingBlockUtils;

namespace PRIRORA.AudioServer.SectionLib.ProcessingSectionLib
{
	//============================================================================
	// Int & Ext Fx INSERT Blocks
	//============================================================================
	#region Gui
	class GraphicEQProcessingBlock : MultiBandProcessingBlock
	{
		/// <summary>
		/// Holds the chosen gain range; UpdateGainRange reads its current enum value to set the
		/// band limits, so it must be stored before that call in the constructor.
		/// </summary>
		private readonly StringEnumValuesFunction _GainRange;

		/// <summary>
		/// Input gain in dB that UpdateOutputGain converts to a multiplier for the GUI process.
		/// </summary>
		private readonly NumericFunction _InputGain;

		/// <summary>
		/// Band centre frequencies in Hz, one per band; their count is passed to the base as the
		/// number of bands, and each value also becomes a band label and the value of its
		/// frequency-label converter.
		/// </summary>
		private static readonly double[] Frequencies = {16, 20, 25, 31.5, 40, 50, 63, 80, 100, 125, 160, 200, 250, 315, 400, 500, 630, 800, 1000,
			1250, 1600, 2000, 2500, 3150, 4000, 5000, 6300, 8000, 10000, 12500, 16000, 20000};

		private static readonly List<AssignerFormatComponentAwareHeader.NameList> FreqNameFormatByCreatingBlock = new List<AssignerFormatComponentAwareHeader.NameList> { AssignerFormatComponentAwareHeader.NameList.Frequency, AssignerFormatComponentAwareHeader.NameList.FrequencyLabel };

		/// <summary>
		/// Alternative names under which the Constant Q mode switch is also registered; the
		/// following alias arrays play the same role for the other switches.
		/// </summary>
		private static readonly string[] QTypeConstantQAlias = { "CntQ", "Cnst Q", "Const Q", "Constant Q" };

		private static readonly string[] QTypeProportionalQAlias = { "PrpQ", "Prop Q", "Proportional Q" };

		private static readonly string[] GainRange6dBAlias = { "6dB" };

		private static readonly string[] GainRange12dBAlias = { "12dB" };

		private static readonly string[] GainRange18dBAlias = { "18dB" };

		/// <summary>
		/// Filled once by the static constructor, each label at the same index as the frequency it
		/// describes.
		/// </summary>
		private static readonly string[] BandFreqLabels = new string[Frequencies.Length];

		/// <summary>
		/// Runs once per type before any instance is built, so every band created in the
		/// constructor can read its finished label.
		/// </summary>
		static GraphicEQProcessingBlock()
		{
			// Just to the label formatting more nicely
			for (int bandIndex = 0; bandIndex < Frequencies.Length; bandIndex++)
			{
				string stringValue;
				// Values below 1000 print as they are, e.g. 31.5 gives "31.5"; whole thousands
				// print as a multiple with a k suffix, e.g. 16000 × 0.001 = 16 gives "16k".
				if (Frequencies[bandIndex] < 1000)
				{
					stringValue = Frequencies[bandIndex].ToString(CultureInfo.InvariantCulture);
				}
				else if ((Frequencies[bandIndex] % 1000).Equals(0))
				{
					// Display 1k instead of 1000k
					stringValue = (Frequencies[bandIndex] * 0.001) + "k";
				}
				else
				{
					// Clone gives a writable copy, since the invariant culture's number format is
					// read-only; only the copy's decimal separator is changed.
					CultureInfo cultureInfo = (CultureInfo)CultureInfo.InvariantCulture.Clone();
					cultureInfo.NumberFormat.NumberDecimalSeparator = "k";
					// In "0,.0##" the comma before the point divides by 1000, the separator is now
					// "k", and one to three decimals are kept: 1250 becomes 1.25 and prints
					// "1k25", 6300 prints "6k3", 12500 prints "12k5".
					stringValue = Frequencies[bandIndex].ToString("0,.0##", cultureInfo);
				}
				BandFreqLabels[bandIndex] = stringValue;
			}
		}

		public GraphicEQProcessingBlock(AssignerRegularity parentRegular,
			int parentRegularity,
			AutoSection assigner,
			LedColourType ledColor = LedColourType.White)
			: base(Frequencies.Length, parentRegular, parentRegularity, assigner, ledColor, false)
		{
			IntercancelSet modeMaskFunction = new IntercancelSet(false);
			// Both Q-type switches share one IntercancelSet, and only Constant Q is given
			// presentValue true.
			AddFunction("GraphicEQTypeConstantQ", QTypeConstantQAlias, 0, modeMaskFunction, presentValue: true);
			AddFunction("GraphicEQTypeProportionalQ", QTypeProportionalQAlias, 0, modeMaskFunction, presentValue: false);

			StoreFunction(
				_GainRange = new(
					"GraphicEQGainRange",
					parentRegular,
					parentRegularity,
					0,
					this
				)
			);

			// The loop indexes BandFreqLabels and Frequencies up to BandCount, so BandCount must
			// not exceed their 32 entries.
			for (int index = 0; index < BandCount; index++)
			{
				string bandName = BandFreqLabels[index];
				BandFunctions[index] = new GraphicEQFormatComponentAwareFunction(
						index,
						this,
						parentRegular,
						parentRegularity,
						"GraphicEQ",
						bandName,
						Frequencies[index],
						FreqNameFormatByCreatingBlock,
						GainFunctionInfo
					);

				// Frequency-label converters are numbered from 1 (index + 1), one per band, each
				// holding that band's frequency.
				StoreAssignerFunction(
					new StoreConverter(
						"GraphicEQFreqLabel",
						parentRegular, parentRegularity, index + 1, Frequencies[index]
				));
			}

			StoreFunction(
				_InputGain = new(
					"GraphicEQInputGain",
					parentRegular,
					parentRegularity,
					0,
					this
				)
			);

			AddEnums(parentRegular, parentRegularity);

			// Runs after the band functions and _GainRange exist, so every band starts with the
			// limits of the current range.
			UpdateGainRange();

			AddLegends("GraphicEQIn", true, LegendStyle.Default, DisplayUtils.StandardLegends.FxInLegends);
			AddResetFunction("GraphicEQReset");
		}

		private void AddEnums(AssignerRegularity parentRegular, int parentRegularity)
		{
			new EnumToSwitch<GraphicEQGainRange>("GraphicEQGainRange", parentRegular, parentRegularity, 0, "GraphicEQGainRange6dB", GainRange6dBAlias, GraphicEQGainRange._6dB, AssignerFunctionLocation.Assigner, null, null, true, false);
			new EnumToSwitch<GraphicEQGainRange>("GraphicEQGainRange", parentRegular, parentRegularity, 0, "GraphicEQGainRange12dB", GainRange12dBAlias, GraphicEQGainRange._12dB, AssignerFunctionLocation.Assigner, null, null, true, false);
			new EnumToSwitch<GraphicEQGainRange>("GraphicEQGainRange", parentRegular, parentRegularity, 0, "GraphicEQGainRange18dB", GainRange18dBAlias, GraphicEQGainRange._18dB, AssignerFunctionLocation.Assigner, null, null, true, false);
		}

		/// <summary>
		/// Allocates a graphics process from the shared pool and rebuilds under SyncRoot, so
		/// UpdateOutputGain, which takes the same lock, never sees a half-set processor.
		/// </summary>
		protected override void Hide()
		{
			lock (SyncRoot)
			{
				Processor = ProcessPools.Graphics.Allocate();
				Rebuild();
			}
		}

		/// <summary>
		/// Returns the process to the pool only when it is a GraphicProcess, then clears Processor,
		/// so later UpdateOutputGain calls do nothing until Hide runs again.
		/// </summary>
		protected override void Select()
		{
			lock (SyncRoot)
			{
				if (Processor is GraphicProcess blockGuiProcess)
				{
					ProcessPools.Graphics.Free(blockGuiProcess);
				}

				Processor = null;
			}
		}

		/// <summary>
		/// Does nothing while no GraphicProcess is held; otherwise reads the input gain in dB,
		/// converts it with DBToGain and writes the result as the process output gain.
		/// </summary>
		public void UpdateOutputGain()
		{
			lock (SyncRoot)
			{
				if (Processor is GraphicProcess blockGuiProcess)
				{
					// Convert param to dB
					double floatValue = _InputGain.CurrentRealValue.RealValue;
					double gain = DBToGain(floatValue);

					blockGuiProcess.OutputGain = gain;
					Tracer.TraceEvent(TraceEventType.Verbose, 0,
						"GraphicEQProcessingBlock.UpdateOutputGain() called for \"{0} {1}\". GUI value {2}, gain multiplier send to DSP={3}", Regularity, Regular, floatValue, gain);
				}
			}
		}

		public void UpdateGainRange()
		{
			double minGain;
			double maxGain;
			GraphicEQGainRange gainRange = _GainRange.CurrentEnumValue.EnumValue;
			// Maps each range to symmetric limits, e.g. _18dB gives -18 to +18; any other value
			// falls back to ±12 and logs an error.
			switch (gainRange)
			{
				case GraphicEQGainRange._6dB:
					{
						minGain = -6.0;
						maxGain = 6.0;
						break;
					}
				case GraphicEQGainRange._12dB:
					{
						minGain = -12.0;
						maxGain = 12.0;
						break;
					}
				case GraphicEQGainRange._18dB:
					{
						minGain = -18.0;
						maxGain = 18.0;
						break;
					}
				default:
					{
						// Shouldn't get in here. Define defaults anyway
						minGain = -12.0;
						maxGain = 12.0;
						Tracer.TraceEvent(TraceEventType.Error, 0, "GraphicEQProcessingBlock.UpdateGainRange(): ERROR: Invalid Gain Range {0}", gainRange);
						break;
					}
			}

			// Only bands that are GraphicEQFormatComponentAwareFunction receive the new limits;
			// the constructor fills every band with that type.
			for (int index = 0; index < BandCount; index++)
			{
				if (BandFunctions[index] is GraphicEQFormatComponentAwareFunction bandFunc)
					bandFunc.UpdateGainRange(minGain, maxGain);
			}

			Tracer.TraceEvent(TraceEventType.Verbose, 0,
				"GraphicEQProcessingBlock.UpdateGainRange() called for \"{0} {1}\". MinGain={2}, MaxGain={3} ", Regularity, Regular, minGain, maxGain);
		}
	}
	#endregion
	//=============================================================================
	// VCA Master Block
	//============================================================================
	#region Vca
	//==========================================================================
	// Grouping
	// - Ties this path to its master VCAs
	// - Refuses groupings that would create a circular reference
	//==========================================================================
	class FaderGroupingProcessingBlock : ProcessingBlock
	{
		public static readonly SeverityTraceSource Tracer = new SeverityTraceSource("FaderGroupingBlock");

		/// <summary>
		/// Mirrors which master VCAs are selected; UpdateMasterState sets one entry on each call.
		/// </summary>
		private readonly InRegularsFunction m_InRegularsFunction;
		private const AssignerRegularity MasterRegularity = AssignerRegularity.VolumeGroup;
		/// <summary>
		/// One switch per master VCA, sized one more than the number of VCA regulars so each VCA
		/// number from AllRegulars can be used directly as an index.
		/// </summary>
		private readonly FaderGroupingFunction[] m_IsMasteredFns;

		static FaderGroupingProcessingBlock()
		{
			// Subscribes once per type, not per instance, so a single handler replays every
			// deferred grouping when processing completes.
			Singleton<MessageProcessingMonitor>.Instance.ProcessingComplete += OnMessageProcessingComplete;
		}

		public FaderGroupingProcessingBlock(
			AssignerRegularity parentRegular,
			int parentRegularity,
			AutoSection assigner,
			LedColourType ledColor = LedColourType.White)
			: base(parentRegular, parentRegularity, assigner, ledColor, false, false)
		{
			m_IsMasteredFns = new FaderGroupingFunction[AssignerRegularityHelper.NumRegulars(MasterRegularity) + 1];

			StoreAssignerFunction(
				m_InRegularsFunction = new(
					"VcaInRegulars",
					parentRegular,
					parentRegularity,
					0,
					MasterRegularity,
					false,
					false
				)
			);

			foreach (int masterVcaNum in AssignerRegularityHelper.AllRegulars(MasterRegularity))
			{
				StoreFunction(
					 m_IsMasteredFns[masterVcaNum] = new(
						 "FaderGrouping",
						 parentRegularity,
						 parentRegular,
						 masterVcaNum,
						 BoolValueEventArgs.False,
						 this
					 )
				);
			}

			// Grouping switches can only connect once VCA paths exist, so their refresh waits
			// until the VCA regularity is created.
			PathManager.Instance.CallWhenRegularityCreated(MasterRegularity, OnVcaRegularityCreated);
		}

		/// <summary>
		/// Called when the VCA regularity has been created, meaning we can now try and hook up to existing groups.
		/// </summary>
		private void OnVcaRegularityCreated(AssignerRegularity regularity)
		{
			//
			// Go through all our grouping functions and tell them to update
			//
			foreach (int vcaNum in AssignerRegularityHelper.AllRegulars(MasterRegularity))
			{
				m_IsMasteredFns[vcaNum].Refresh();
			}
		}

		/// <summary>
		/// Brings one master VCA's grouping in line with its switch: adds the pair to the grouping
		/// database when selected but not yet mastered, and removes it when deselected but still
		/// mastered. A refused add during message processing, when not initialise, is queued;
		/// otherwise the user is told of the circular reference and the switch is set back to
		/// false. IsMastered changes only after the database accepts or removes the pair.
		/// </summary>
		public void UpdateMasterState(int masterVcaNum, bool initialise = false)
		{
			bool processingMessage = Singleton<MessageProcessingMonitor>.Instance.IsProcessingMessage;

			Path masteredProps =
				PathManager.Instance.FindPath(Regularity, Regular);

			Path masterVcaProps =
				PathManager.Instance.FindPath(MasterRegularity, masterVcaNum);

			if (masteredProps == null)
			{
				Tracer.TraceEvent(TraceEventType.Error, 0,
					"FaderGroupingProcessingBlock failed to find path for {0},{1}", Regularity, Regular);
			}
			else if (masterVcaProps == null)
			{
				Tracer.TraceEvent(TraceEventType.Error, 0,
					"FaderGroupingProcessingBlock failed to find VCA path {0}", masterVcaNum);
			}
			// Master VCA is enabled
			else if (m_IsMasteredFns[masterVcaNum].IsMasterSelected())
			{
				if (!m_IsMasteredFns[masterVcaNum].IsMastered)
				{
					// We add to the grouping database ...
					if (!Singleton<GroupingDatabase>.Instance.AddMaster(masteredProps, masterVcaProps, false))
					{
						// Queued entries are replayed with initialise true, so a replay that is
						// still refused takes the else branch instead of queuing again.
						if (processingMessage && !initialise)
						{
							// We are in the middle of processing a message & reciprocity failed. We can't simply back out invalid setting.
							// We need to defer the setting till we've finished
							lock (CircularReferenceLock)
							{
								CircularReferenceList.Add(
									new()
									{
										FaderGroupingBlock = this,
										MasterVcaNum = masterVcaNum,
									});
							}
						}
						else
						{
							string masterVcaName = $"{masterVcaProps.Regularity.FullDisplayName()} {masterVcaProps.Regular}";
							string mastereeVcaName = $"{masteredProps.Regularity.FullDisplayName()} {masteredProps.Regular}";

							// We have to let the user know they can't do that
							m_IsMasteredFns[masterVcaNum].GenericAssignerFunction.SendMessage(new MsgEventArgs($"Setting {masterVcaName} as a Master of {mastereeVcaName} creates a circular reference", MsgAssignerArgs.StatusMessageDuration._2s, default(Guid)));
							m_IsMasteredFns[masterVcaNum].SetValue(BoolValueEventArgs.False, true);
						}
						// No further action required.
					}
					else
					{
						// We only set if the global DB accepted our new connection (and there's no circular reference)
						m_IsMasteredFns[masterVcaNum].IsMastered = true;
					}
				}
			}
			else
			{
				// Master VCA is disabled
				if (m_IsMasteredFns[masterVcaNum].IsMastered)
				{
					//
					// Remove from database
					//
					Singleton<GroupingDatabase>.Instance.RemoveMaster(masteredProps, masterVcaProps);

					m_IsMasteredFns[masterVcaNum].IsMastered = false;
				}
			}
			// Set on every call, including after a failed path lookup, so the regular list follows
			// the switch state rather than the database.
			m_InRegularsFunction.SetRegular(masterVcaNum, m_IsMasteredFns[masterVcaNum].IsMasterSelected());
		}

		private bool IsAdditiveMode()
		{
			// Without the option the mode is always additive, so ReleaseOtherMasters then does
			// nothing.
			bool additiveMode = Options.Options.HasAdditiveFaderGroupModeOption
				? PRIRORA.AudioServer.CentreSectionLib.CentreSection.Instance.AdditiveFaderGroupMode.CurrentBoolValue.BoolValue
				: true;

			return additiveMode;
		}

		/// <summary>
		/// If we're in exclusive mode we have to disable other buttons as we enable the latest one
		/// </summary>
		public void ReleaseOtherMasters(FaderGroupingFunction changedFunc)
		{
			if (IsAdditiveMode())
			{
				// Not in exclusive mode. Don't try to release others
				return;
			}

			// In exclusive mode every other switch that is currently on is set to false and
			// changedFunc is left untouched; e.g. with VCAs 1 and 3 on and 3 changed, only 1 is
			// turned off.
			foreach (int masterVcaNum in AssignerRegularityHelper.AllRegulars(MasterRegularity))
			{
				FaderGroupingFunction checkFunc = m_IsMasteredFns[masterVcaNum];

				// Skip the function that we are exclusive against
				if (checkFunc == changedFunc)
				{
					continue;
				}

				if (!checkFunc.CurrentBoolValue.BoolValue)
				{
					continue;
				}

				// Disable
				checkFunc.SetValue(BoolValueEventArgs.False, false);
			}
		}

		/// <summary>
		/// Guards CircularReferenceList, which every instance shares.
		/// </summary>
		private static readonly object CircularReferenceLock = new();

		// Some order of operations issues as exclusive mode setting can change Grouping which needs to close the loop on that very setting ...
		// After the close loop finishes we notify here
		private static readonly List<PendingGrouping> CircularReferenceList = new();

		/// <summary>
		/// One deferred grouping: the block to revisit and the master VCA number to re-check.
		/// </summary>
		private class PendingGrouping
		{
			public FaderGroupingProcessingBlock FaderGroupingBlock { get; set; }

			public int MasterVcaNum { get; set; }
		}

		/// <summary>
		/// Handles the end of message processing by applying the groupings that were deferred while the message was processed.
		/// </summary>
		private static void OnMessageProcessingComplete(object sender, MessageProcessingMonitor.ProcessingCompleteEventArgs e)
		{
			lock (CircularReferenceLock)
			{
				// UpdateMasterState runs with initialise true, so it never adds to the list while
				// the list is being enumerated; the list is cleared only after every entry has
				// been replayed.
				foreach (PendingGrouping pendingGrouping in CircularReferenceList)
				{
					pendingGrouping.FaderGroupingBlock.UpdateMasterState(pendingGrouping.MasterVcaNum, true);
				}

				CircularReferenceList.Clear();
			}
		}
	}
	#endregion
	//=======================================================================
	// INSERT PROCESSING BLOCK
	//=======================================================================
	#region Path
	class InsertProcessingBlock : DspProcessingBlock, IInsertProcessingBlock, IProcessingBlockMeterCollation
	{
		public static readonly SeverityTraceSource Tracer = new SeverityTraceSource("InsertBlock");

		/// <summary>
		/// Typed view of the base's m_DspProcess; reading gives null when the held process is not
		/// an InsertDspProcess.
		/// </summary>
		private InsertDspProcess InsertProcess { get => m_DspProcess as InsertDspProcess; set => m_DspProcess = value; }

		/// <summary>
		/// Both meter fields stay null when the insert meter option is off, hence the
		/// null-conditional calls in UpdateMeterSourceInfo.
		/// </summary>
		private readonly GroupAwareMeterAssignerFunction sendMeterFn;
		private readonly GroupAwareMeterAssignerFunction returnMeterFn;
		private readonly AssignerSlotFunction rackSlot;

		public InsertProcessingBlock(
			AssignerRegularity parentRegular,
			int parentRegularity,
			AutoSection assigner,
			string nameSuffix,
			LedColourType ledColor = LedColourType.Purple)
			: base(parentRegular, parentRegularity, assigner, ledColor, false, false)
		{
			AddLegends($"InsertIn{nameSuffix}", false, LegendStyle.Default, null);

			// Only with this option are the grouping-aware function and the two meters created;
			// the send meter reads entry 0 and the return meter entry 1 of the metered block's
			// meter list.
			if (Options.Options.HasPathInsertMeters)
			{
				// Added before the meters because both of them take m_groupingAwareFunction.
				AddGroupAwareFunction();

				// Insert Send Meter
				StoreAssignerFunction(
					sendMeterFn = new(
						$"InsertSendMeter{nameSuffix}",
						parentRegular,
						parentRegularity,
						0,
						parent: this,
						groupingAwareFunction: m_groupingAwareFunction,
						displayAs: DisplayAs.Meter
					)
				);

				// Insert Return Meter
				StoreAssignerFunction(
					returnMeterFn = new(
						$"InsertReturnMeter{nameSuffix}",
						parentRegular,
						parentRegularity,
						0,
						parent: this,
						groupingAwareFunction: m_groupingAwareFunction,
						displayAs: DisplayAs.Meter,
						dspBlockMeterIndex: 1
					)
				);
			}

			// Rack Slot Module
			StoreAssignerFunction(
				rackSlot = new(
					$"InsertRackSlot{nameSuffix}",
					parentRegular,
					parentRegularity,
					0
				)
			);
		}

		public override int NumInputs => 2;

		public override int NumOutputs => 2;

		/// <summary>
		/// Allocates the insert DSP process for this block under SyncRoot; Select frees it again
		/// and clears the reference.
		/// </summary>
		protected override void Hide()
		{
			lock (SyncRoot)
			{
				InsertProcess = InsertDspProcess.Allocate(this);
			}
		}

		protected override void Select()
		{
			lock (SyncRoot)
			{
				// Null-conditional, so a call with no process held does nothing.
				InsertProcess?.Free();
				InsertProcess = null;
			}
		}

		/// <summary>
		/// Refreshes both meters' sources; with the meter option off neither meter exists and this
		/// does nothing.
		/// </summary>
		void IProcessingBlockMeterCollation.UpdateMeterSourceInfo()
		{
			sendMeterFn?.UpdateMeterSourceInfo();
			returnMeterFn?.UpdateMeterSourceInfo();
		}

		public void UpdateRackSlot(int slot)
		{
			UpdateRackSlotInfo(slot);
		}

		/// <summary>
		/// Only module 1 initialises the rack slot meters from dspDest; every other module number
		/// is ignored.
		/// </summary>
		public void SetDspDest(int module, IDspDest dspDest)
		{
			if (module == 1)
			{
				rackSlot.InitialiseMeters(dspDest);
			}
		}
	}
	#endregion
	//================================================================Tempest
	//
	// INSERT METER CONTROL HOOKS & DISCONNECTED METERS
	//================================================================
	#region
	class GroupAwareMeterAssignerFunction : DisableableAssignerFunction
	{
		/// <summary>
		/// Source of the group-change events this meter subscribes to and, for master meters, of
		/// the slave blocks it reads.
		/// </summary>
		private readonly ProcessingBlockGroupingAwareFunction _groupingAwareFunction;
		private readonly MeterFormatBehaviour m_MeterFormatBehaviour;
		private static readonly SeverityTraceSource Tracer = new("GroupAwareMeterAssignerFunction");
		/// <summary>
		/// Index into the metered block's MeterIDList, taken from dspBlockMeterIndex.
		/// </summary>
		private readonly int paramOffset;
		/// <summary>
		/// Copied into each prepare message by CollatePrepareData.
		/// </summary>
		private MeterOverloadDisplayMode overloadDisplayMode;
		private static readonly string[] MeterLegends = { "Mtr", "Meter" };

		public GroupAwareMeterAssignerFunction(
			string regularNames,
			AssignerRegularity parentRegular,
			int parentRegularity,
			int regular,
			DspProcessingBlock parent,
			ProcessingBlockGroupingAwareFunction groupingAwareFunction,
			MeterFormatBehaviour? format = null,
			int dspBlockMeterIndex = 0,
			DisplayAs displayAs = DisplayAs.Meter)
			: base(regularNames, parentRegular, parentRegularity, regular, displayAs, AssignableFunction.NoValueEventArgs, InputValidity.Private, OutputValidity.Disabled, DisplayUnits.Dbfs, LedColourType.WhiteAlt)
		{
			AddLegends(MeterLegends);
			this._parent = parent;
			this._groupingAwareFunction = groupingAwareFunction;
			paramOffset = dspBlockMeterIndex;

			// An explicit format wins; otherwise the parent regularity decides, checked as master
			// first, then slave, else standalone.
			if (format != null)
			{
				m_MeterFormatBehaviour = (MeterFormatBehaviour)format;
			}
			else
			{
				if (parentRegular.IsMasterRegularity())
				{
					m_MeterFormatBehaviour = MeterFormatBehaviour.MasterMeter;
				}
				else if (parentRegular.IsSlaveRegularity())
				{
					m_MeterFormatBehaviour = MeterFormatBehaviour.SlaveMeter;
				}
				else
				{
					m_MeterFormatBehaviour = MeterFormatBehaviour.StandaloneMeter;
				}
			}

			SetInputValidity(InputValidity.AssignerHardware, true);

			// We need to know when groups change
			if (m_MeterFormatBehaviour == MeterFormatBehaviour.SlaveMeter)
			{
				// A slave meter re-reads its own parent's meter whenever its masters change.
				_groupingAwareFunction.MasterGroupsChangedEvent += UpdateMeterSourceInfo;
			}
			else if (m_MeterFormatBehaviour == MeterFormatBehaviour.MasterMeter)
			{
				// A master meter rebuilds its list from all slave blocks whenever its slaves
				// change; a standalone meter subscribes to neither event.
				_groupingAwareFunction.SlaveGroupsChangedEvent += UpdateMultipleMeterSourceInfo;
			}
		}

		/// <summary>
		/// The meter takes no input, so any input is logged as an error and otherwise ignored.
		/// </summary>
		protected override void Input(ValueEventArgs e)
		{
			MeterAssignerFunction.Tracer.TraceEvent(TraceEventType.Error, 0,
				"GroupAwareMeterAssignerFunction.Input called, but doesn't expect input");
		}

		public void SetOverloadDisplayMode(MeterOverloadDisplayMode overloadDisplayMode)
		{
			this.overloadDisplayMode = overloadDisplayMode;
			// Triggers a new prepare so the changed mode reaches CollatePrepareData.
			PrepareAgain();
		}

		/// <summary>
		/// Returns null when the block has no metered block or paramOffset is past the end of its
		/// meter list (the latter is logged); otherwise pairs the chosen meter ID with the block's
		/// format-component formatting, or with format-unaware formatting when there is no format
		/// component.
		/// </summary>
		protected virtual MeterPrepareEventArgs.SourceInfo GetSourceInfo(DspProcessingBlock meterSource)
		{
			MeterPrepareEventArgs.SourceInfo sourceInfo = null;

			IMeteredProcessBlock meteredBlock = meterSource.MeteredBlock;

			if (meteredBlock != null)
			{
				IReadOnlyList<MeterID> meterIDList = meteredBlock.MeterIDList;

				if (this.paramOffset < meterIDList.Count)
				{
					MeterID meterID = meterIDList[this.paramOffset];
					MeterEntry meter = new MeterEntry((short)meterID.MeterType, meterID.MeterNum, 0);

					IFormatComponentAware formatComponentInfo = meterSource.FormatComponentInfo;
					FormatComponent formatComponent = formatComponentInfo?.GetFormatComponent();

					sourceInfo = new(meter,
						formatComponent is not null ? formatComponent.ToMeterSourceFormattingInfo() : MeterSourceFormattingInfo.FormatUnawareFormattingInfo);
				}

				else
				{
					Tracer.TraceEvent(TraceEventType.Error, 0,
						"GetSourceInfo called for dspBlockMeterIndex {0} but DSP has only {1} meter(s)", this.paramOffset, meterIDList.Count);
				}
			}

			return sourceInfo;
		}
		/// <summary>
		/// Shared between the update handlers and CollatePrepareData, and only touched under
		/// SyncRoot.
		/// </summary>
		private readonly List<MeterPrepareEventArgs.SourceInfo> sourceInfoList = new List<MeterPrepareEventArgs.SourceInfo>();
		private readonly object SyncRoot = new object();
		private readonly DspProcessingBlock _parent;

		/// <summary>
		/// Replaces the list with at most one entry, the parent's own meter, then prepares again
		/// outside the lock.
		/// </summary>
		private void UpdateMeterSourceInfo(object sender, EventArgs args)
		{
			lock (SyncRoot)
			{
				sourceInfoList.Clear();
				MeterPrepareEventArgs.SourceInfo sourceInfo = GetSourceInfo(_parent);

				if (sourceInfo != null)
					sourceInfoList.Add(sourceInfo);
			}

			PrepareAgain();
		}

		/// <summary>
		/// Collects one source per slave block that is a DspProcessingBlock and yields a meter;
		/// other blocks add nothing, so the list can end up empty.
		/// </summary>
		private void UpdateMultipleMeterSourceInfo(object sender, EventArgs args)
		{
			lock (SyncRoot)
			{
				sourceInfoList.Clear();
				foreach (ProcessingBlock processingBlock in _groupingAwareFunction.GetSlaveBlocks())
				{
					if (processingBlock is DspProcessingBlock meterSource)
					{
						MeterPrepareEventArgs.SourceInfo sourceInfo = GetSourceInfo(meterSource);

						if (sourceInfo != null)
							sourceInfoList.Add(sourceInfo);
					}
				}
			}

			PrepareAgain();
		}

		/// <summary>
		/// Picks the same rebuild the group events would use: all slaves for a master meter, the
		/// parent alone for slave and standalone meters.
		/// </summary>
		public void UpdateMeterSourceInfo()
		{
			if (m_MeterFormatBehaviour == MeterFormatBehaviour.MasterMeter)
			{
				UpdateMultipleMeterSourceInfo(this, EventArgs.Empty);
				return;
			}

			if (m_MeterFormatBehaviour == MeterFormatBehaviour.SlaveMeter || m_MeterFormatBehaviour == MeterFormatBehaviour.StandaloneMeter)
			{
				UpdateMeterSourceInfo(this, EventArgs.Empty);
				return;
			}

			// Any other format behaviour has no source to refresh, so this only logs.
			Tracer.TraceEvent(TraceEventType.Error, 0,
				"UpdateMeterSourceInfo called with unsupported format behaviour {0}", m_MeterFormatBehaviour);
		}

		/// <summary>
		/// Creates the prepare data on first use, then copies the current sources under the lock so
		/// an update running at the same time cannot change the list mid-copy; the overload mode is
		/// added before the base finishes.
		/// </summary>
		protected override void CollatePrepareData()
		{
			if (PrepareData == null)
			{
				PrepareData = new MeterPrepareEventArgs();
			}

			MeterPrepareEventArgs meterPrepareEventArgs = PrepareData as MeterPrepareEventArgs;

			lock (SyncRoot)
			{
				meterPrepareEventArgs.SourceInfoList.Clear();
				meterPrepareEventArgs.SourceInfoList.AddRange(sourceInfoList);
			}

			meterPrepareEventArgs.MeterOverloadDisplayMode = this.overloadDisplayMode;

			base.CollatePrepareData();
		}
	}

	/// <summary>
	/// A bool function that, when on, selects its parent on a shared ConnectCore; its cancel set
	/// comes from that core.
	/// </summary>
	class ConnectandcancelGenericAssignerFunction : IntercancellingBoolGenericFunction
	{
		private FormatOptionsHandle parent;
		private ConnectCore CoreObject;
		private static readonly BoolValueEventArgs NotPresentValue = BoolValueEventArgs.False;
		private static readonly BoolValueEventArgs PresentValue = BoolValueEventArgs.True;

		public ConnectandcancelGenericAssignerFunction(string defaultRegularityNames, string[] altRegularityNames, ConnectCore core, FormatOptionsHandle parent, bool presentValue = false)
			: base(core.CancelSet, ToBoolValue(presentValue))
		{
			this.parent = parent;
			CoreObject = core;
			// Wires a switch function in the Fx regularity under the given names, showfile storage
			// for Fx items and no grouping, each referring back to this function.
			SetFunctions(new SwitchGenericAssignerFunction(defaultRegularityNames, AssignerRegularity.Fx, 0, 0, altRegularityNames, this), new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Fx), new NoGenericGrouping(this));
			// A function created present selects its parent at once; one created absent selects
			// nothing until it turns on.
			if (presentValue)
			{
				SelectParent();
			}
		}

		/// <summary>
		/// Turning off does nothing here; only a true value selects the parent again.
		/// </summary>
		protected override void UpdateHardware()
		{
			if (CurrentBoolValue.BoolValue)
			{
				SelectParent();
			}
		}

		protected void SelectParent()
		{
			CoreObject.Select(parent);
		}

		/// <summary>
		/// Maps the flag to the shared True or False instances passed to the base constructor.
		/// </summary>
		private static BoolValueEventArgs ToBoolValue(bool presentValue)
		{
			if (!presentValue)
			{
				return NotPresentValue;
			}

			return PresentValue;
		}
	}
	#endregion

}
