/*
 * Drives matrix-mixer and bus-summing DSP blocks from control-surface functions, and resolves
 * meter and graph sources for audio blocks. PluginSite builds an 8x8 or 16x16 grid of crosspoint,
 * output-mute and channel-name functions. On the master it follows format changes, limiting valid
 * channels to the format's leg count, labelling them, and copying that state to its slave blocks.
 * DeletePage recomputes each crosspoint gain and writes it to the DSP matrix that DisposeMenu
 * allocates and SaveFunction frees, all under the shared cancelList lock. WindowQueue does the
 * same for a 32-input bus, where each TemplateInvoker pairs an in switch with an EditorList gain.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer;
using static PRIRORA.AudioServer.AudioUtilsLib.DspEngine;
using PRIRORA.AudioServer.Common;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioServer
{
	/// <summary>
	/// Matrix mixer block whose DSP resource comes from a pool rather than from the base class,
	/// since it passes allocateDsp: false.
	/// </summary>
	internal class PluginSite : BitmapSettings
	{
		public PluginSite(AssignerRegularity regularity, int regular, AutoSection nameLength, EffectsRackType switchSubstitution) : base(regularity, regular, nameLength, LedColourType.White, allocateDsp: false, isInOutSwitchable: false)
		{
			// Only the two matrix mixer rack types are accepted; the else branch below treats
			// anything that is not Small as Large.
			PriroraAssert.Assert(switchSubstitution == EffectsRackType.MatrixMixerSmall || switchSubstitution == EffectsRackType.MatrixMixerLarge, "Not a Matrix Mixer type!");
			if (switchSubstitution == EffectsRackType.MatrixMixerSmall)
			{
				dspMatrixSize = MatrixMixerSize.Small;
				// Inputs and outputs are always equal in count, so the grid is square.
				dspInputCount = dspOutputCount = 8;
			}
			else
			{
				dspMatrixSize = MatrixMixerSize.Large;
				dspInputCount = dspOutputCount = 16;
			}

			// The enum name prefixes every function name, giving names such as
			// "MatrixMixerSmall.Mute".
			string regName = switchSubstitution.ToString();

			// Starts at the full grid size until a format narrows it in SetUsedSize.
			StoreAssignerFunction(this.usedSizeFunction = new ReadonlyIntAssignerFunction(regName + ".UsedSize", regularity, regular, index: 0, initialValue: NumInputs));
			crosspointFunctions = new PluginToken[NumInputs, NumOutputs];
			muteFunctions = new MatrixOutputMuteFunction[NumOutputs];
			inputNameFunctions = new ActivatorSerializer[NumInputs];
			outputNameFunctions = new ActivatorSerializer[NumOutputs];

			for (int regLoop = 0; regLoop < NumInputs; ++regLoop)
			{
				StoreFunction(this.inputNameFunctions[regLoop] = new ActivatorSerializer(regName + ".InputName", regularity, regular, regLoop, nameLength, isInput: true));

				for (int regSubLoop = 0; regSubLoop < NumOutputs; ++regSubLoop)
				{
					// Crosspoints are kept here but not passed to StoreFunction in this
					// constructor.
					crosspointFunctions[regLoop, regSubLoop] = new PluginToken(regName, regularity, regular, regLoop, regSubLoop, this);
				}
			}

			for (int regLoop = 0; regLoop < NumOutputs; ++regLoop)
			{
				StoreFunction(this.outputNameFunctions[regLoop] = new ActivatorSerializer(regName + ".OutputName", regularity, regular, regLoop, nameLength, isInput: false));
				StoreFunction(this.muteFunctions[regLoop] = new MatrixOutputMuteFunction(regName + ".Mute", regularity, regular, regLoop, this),
					baseColour: LedColourType.Yellow);
			}

			StoreFunction(new NetworkLayout(regName + ".Lock", regularity, regular, 0));

			var groupId = PathLoader.OptionsHelper.reasonCount;
			SelectDrive(regName + "In", true, groupId, StandardLegends.FxInLegends);

			AddResetFunction(regName + "Reset");

			AddGroupAwareFunction();

			// Only the master subscribes to format info; slaves receive size and names from the
			// master's ApplyFormat.
			if (AssignerRegularityHelper.IsMasterRegularity(Regularity))
			{
				CallWhenFormatInfoReady(ConnectFormatInfo);
			}
		}

		public static readonly string[] EmptyLegends = new string[] { string.Empty };
		private static readonly SeverityTraceSource trace = new SeverityTraceSource("MatrixMixerBlock");
		private readonly int dspInputCount;
		private readonly MatrixMixerSize dspMatrixSize;
		private readonly int dspOutputCount;
		private readonly ReadonlyIntAssignerFunction usedSizeFunction;
		private readonly PluginToken[,] crosspointFunctions;
		private readonly MatrixOutputMuteFunction[] muteFunctions;
		private readonly ActivatorSerializer[] inputNameFunctions;
		private readonly ActivatorSerializer[] outputNameFunctions;

		/// <summary>
		/// Views the base field messageList as the matrix process; it reads null when nothing is
		/// allocated or the field holds another type.
		/// </summary>
		private MatrixMixerProcess MatrixMixer
		{
			get { return messageList as MatrixMixerProcess; }
			set { messageList = value; }
		}

		public sealed override int NumInputs
		{
			get { return dspInputCount; }
		}

		public sealed override int NumOutputs
		{
			get { return dspOutputCount; }
		}

		/// <summary>
		/// Slave blocks in this block's group that are also matrix mixers; other block types are
		/// skipped.
		/// </summary>
		private IEnumerable<PluginSite> SlaveMatrixMixers { get { return GroupingAwareFunction.GetSlaveBlocks().OfType<PluginSite>(); } }

		/// <summary>
		/// Applies the format once straight after subscribing, so the current format is shown
		/// without waiting for a change event. With no FormatInfo, ApplyFormat does nothing.
		/// </summary>
		private void ConnectFormatInfo()
		{
			if (FormatInfo != null)
			{
				FormatInfo.FormatChangedEvent += OnFormatChanged;
			}

			ApplyFormat();
		}

		private void OnFormatChanged(FormatChangeType changeType)
		{
			ApplyFormat();
		}

		/// <summary>
		/// Master and slaves get the same leg count and labels, so grouped mixers stay in step.
		/// </summary>
		private void ApplyFormat()
		{
			IFormatAware fi = FormatInfo;
			if (fi != null)
			{
				Format format = fi.GetFormat();
				SetUsedSize(fi.NumLegs);
				SetChannelNames(format);

				foreach (PluginSite pb in SlaveMatrixMixers)
				{
					pb.SetUsedSize(fi.NumLegs);
					pb.SetChannelNames(format);
				}
			}
		}

		/// <summary>
		/// Marks channels below usedSize valid and the rest invalid, then rewrites every crosspoint
		/// gain. For example, with usedSize 6 on an 8x8 grid, inputs and outputs 6 and 7 become
		/// invalid, and crosspoint [3,7] is flagged off, so its gain becomes 0.
		/// </summary>
		private void SetUsedSize(int usedSize)
		{
			usedSizeFunction.SendValue(usedSize);

			for (int regLoop = 0; regLoop < NumInputs; ++regLoop)
			{
				inputNameFunctions[regLoop].GenericAssignerFunction.SetValidity(regLoop < usedSize);
			}

			for (int regLoop = 0; regLoop < NumOutputs; ++regLoop)
			{
				bool lv = regLoop < usedSize;

				outputNameFunctions[regLoop].GenericAssignerFunction.SetValidity(lv);

				muteFunctions[regLoop].GenericAssignerFunction.SetValidity(lv);
				// Invalid outputs show an empty legend instead of the mute legends.
				muteFunctions[regLoop].GenericAssignerFunction.ReplaceLegends(lv ? MatrixOutputMuteFunction.MuteLegends : EmptyLegends, prepareAgain: true);

				for (int regSubLoop = 0; regSubLoop < NumInputs; ++regSubLoop)
				{
					bool lv2 = regSubLoop < usedSize;
					// A crosspoint is live only when both its input and its output are in range;
					// DeletePage reads this flag.
					crosspointFunctions[regSubLoop, regLoop].BatchBuildEmulator = lv2 && lv;
					DeletePage(regSubLoop, regLoop);
				}
			}
		}

		/// <summary>
		/// Input and output names are both taken by index from the same component list. With 2
		/// components, channels 0 and 1 get labels and the rest get empty strings. A null format or
		/// component list blanks every name.
		/// </summary>
		private void SetChannelNames(Format format)
		{
			IReadOnlyList<FormatComponent> crosspoints = format?.FormatComponents;
			if (crosspoints == null)
			{
				foreach (ActivatorSerializer mcf in inputNameFunctions.Concat(outputNameFunctions))
				{
					mcf.UnregisterPackage(string.Empty);
				}
			}
			else
			{
				for (int regLoop = 0; regLoop < NumInputs; ++regLoop)
				{
					inputNameFunctions[regLoop].UnregisterPackage(regLoop < crosspoints.Count ? crosspoints[regLoop].Label : string.Empty);
				}

				for (int regLoop = 0; regLoop < NumOutputs; ++regLoop)
				{
					outputNameFunctions[regLoop].UnregisterPackage(regLoop < crosspoints.Count ? crosspoints[regLoop].Label : string.Empty);
				}
			}
		}

		/// <summary>
		/// Takes a matrix from the shared pool under the lock that DeletePage also holds. A null
		/// result leaves the block without DSP, and DeletePage then skips its writes.
		/// </summary>
		protected override void DisposeMenu()
		{
			lock (cancelList)
			{
				MatrixMixer = AddCommand.MatrixMixers.Allocate();

				if (MatrixMixer != null)
				{
					MatrixMixer.Size = dspMatrixSize;
				}
			}
		}

		/// <summary>
		/// Returns the matrix to the pool and clears the reference inside the lock, so DeletePage
		/// cannot use a freed block.
		/// </summary>
		protected override void SaveFunction()
		{
			lock (cancelList)
			{
				if (MatrixMixer != null)
				{
					AddCommand.MatrixMixers.Free(MatrixMixer);
					MatrixMixer = null;
				}
			}
		}

		/// <summary>
		/// Recomputes every crosspoint feeding one output, such as after that output's mute
		/// changes.
		/// </summary>
		public void ExtractStream(int output)
		{
			for (int i = 0; i < NumInputs; i++)
			{
				DeletePage(i, output);
			}
		}

		/// <summary>
		/// Holding the lock across the null check and the write keeps SaveFunction from freeing the
		/// matrix between them.
		/// </summary>
		public void DeletePage(int input, int output)
		{
			lock (cancelList)
			{
				if (MatrixMixer != null)
				{
					PluginToken xs = crosspointFunctions[input, output];
					// Gain is forced to 0 when the output is muted, the crosspoint is out of
					// range, or QuoteActivity is false. Otherwise DisposeStream is converted from
					// dB to linear gain.
					float gain = ((muteFunctions[output].CurrentBoolValue.BoolValue) || !xs.BatchBuildEmulator || !xs.QuoteActivity) ? 0 : (float)ProcessingBlockUtils.DBToGain(xs.DisposeStream);

					MatrixMixer.SetCrosspointGain(input, output, gain);
					trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, string.Format("{0} called for \"{1} {2}\". Set DSP value gain={3} for input={4}, output={5}", "UpdateCrosspointGain", Regularity, Regular, gain, input, output));
				}
			}
		}
	}

	/// <summary>
	/// Crosspoint gain function for one bus input; hardware updates are routed through its
	/// TemplateInvoker.
	/// </summary>
	internal class EditorList : RealGenericFunction
	{
		public EditorList(string name, AssignerRegularity regularity, int regular, int index, double defaultValue, TemplateInvoker crosspoint) : base(new RealValueEventArgs(defaultValue), -10000.0, 10.0, -85.0, double.NaN, false)
		{
			this.crosspoint = crosspoint;
			SetFunctions(
				new KnobGenericAssignerFunction(name, regularity, regular, index, DisplayAs.DisplayAsGain, StandardLegends.GainLegends, this, false),
				new OffsetRealSnapshotStorageGenericStorage(this, crosspoint.SortVector.AutoSection),
				new LinkToMasterSlaveGenericGrouping(this)
				);
		}

		private readonly TemplateInvoker crosspoint;

		protected override void UpdateHardware()
		{
			WindowQueue.nameToken.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "MatrixCrosspointGainFunction: Update Hardware called with state {0}", CurrentRealValue);
			// Pushes to the bus only while the input's in switch is on; see DeployCommand.
			crosspoint.DeployCommand();
		}
	}

	/// <summary>
	/// Pairs the in switch and gain function of one WindowQueue input, registers both with the
	/// block, and computes the gain that input sends to the bus.
	/// </summary>
	internal class TemplateInvoker
	{
		private readonly WindowQueue matrix;
		private readonly int input;
		private readonly MatrixCrosspointInFunction inFunction;
		private readonly EditorList gainFunction;

		public TemplateInvoker(AssignerRegularity regularity, int regular, int input, WindowQueue matrix)
		{
			this.matrix = matrix;
			this.input = input;
			matrix.StoreFunction(this.inFunction = new MatrixCrosspointInFunction("CrosspointIn", regularity, regular, input, this));
			matrix.StoreFunction(this.gainFunction = new EditorList("CrosspointGain", regularity, regular, input, -10000.0, this));
		}

		public WindowQueue SortVector { get { return matrix; } }

		public IEnumerable<GenericFunction> QuoteActivity()
		{
			yield return inFunction;
			yield return gainFunction;
		}

		/// <summary>
		/// Returns a linear gain of 0 when the in switch is off, and otherwise the dB gain setting
		/// converted to linear.
		/// </summary>
		public double DisposeStream()
		{
			if (!inFunction.CurrentBoolValue.BoolValue)
				return 0.0;
			return ProcessingBlockUtils.DBToGain(gainFunction.CurrentRealValue.RealValue);
		}

		public void BatchBuildEmulator()
		{
			matrix.PublishConfig(input);
		}

		/// <summary>
		/// Gain changes while the switch is off are not written; the value is computed from the
		/// switch state whenever a push does happen.
		/// </summary>
		public void DeployCommand()
		{
			if (inFunction.CurrentBoolValue.BoolValue)
			{
				BatchBuildEmulator();
			}
		}

		/// <summary>
		/// Sets the validity of both functions of this input together.
		/// </summary>
		public void ReplacePage(bool valid)
		{
			foreach (GenericFunction func in QuoteActivity())
			{
				func.GenericAssignerFunction.SetValidity(valid);

			}
		}
	}

	/// <summary>
	/// Bus-summing block with 32 inputs numbered from 1, each controlled by a TemplateInvoker.
	/// </summary>
	internal class WindowQueue : BitmapSettings
	{
		public static readonly SeverityTraceSource nameToken = new SeverityTraceSource("MatrixBlock");
		/// <summary>
		/// Has 33 slots so inputs 1 to 32 can index it directly; slot 0 stays null, so input 0 is
		/// not a valid argument to ExitProcess, PublishConfig or FindSymbol.
		/// </summary>
		private readonly TemplateInvoker[] inputs = new TemplateInvoker[33];

		public WindowQueue(AssignerRegularity regularity, int regular, Path path, AutoSection autoSection, LedColourType ledColour = LedColourType.NotSet) : base(regularity, regular, autoSection, ledColour, false, false)
		{
			for (int regSubLoop = 1; regSubLoop <= 32; regSubLoop++)
			{
				inputs[regSubLoop] = new TemplateInvoker(regularity, regular, regSubLoop, this);
			}
		}

		private BusProcess Bus
		{
			get { return messageList as BusProcess; }
			set { messageList = value; }
		}

		/// <summary>
		/// Allocation happens under the lock. A bus with fewer than 32 inputs is still kept and
		/// only reported as an error.
		/// </summary>
		protected override void DisposeMenu()
		{
			lock (cancelList)
			{
				Bus = AddCommand.Buses.Allocate();
			}

			// MaxInput is zero-based, so adding 1 gives the input count; for example, 15 means 16
			// inputs, which is less than 32 and is logged.
			if (Bus != null && Bus.MaxInput() + 1 < 32)
			{
				nameToken.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Allocated Bus Summing DSP Block form matrix supports {0} inputs, we need {1}", Bus.MaxInput() + 1, 32);
			}
		}

		protected override void SaveFunction()
		{
			lock (cancelList)
			{
				if (Bus != null)
				{
					AddCommand.Buses.Free(Bus);
				}

				// The reference is cleared even when it was already null, so the block always ends
				// with no bus.
				Bus = null;
			}
		}

		public override int NumInputs { get { return 32; } }

		/// <summary>
		/// Exposes the in and gain functions of one input, numbered 1 to 32.
		/// </summary>
		public IEnumerable<GenericFunction> ExitProcess(int input)
		{
			return inputs[input].QuoteActivity();
		}

		/// <summary>
		/// The lock and the null check let a push during allocation or release be skipped rather
		/// than reach a freed bus.
		/// </summary>
		public void PublishConfig(int input)
		{
			lock (cancelList)
			{
				if (Bus != null)
				{
					double gain = inputs[input].DisposeStream();
					Bus.SetInputGain(input - 1, gain);    //Inputs are numbered from 1, the DSP block's from 0.
				}
			}
		}

		public void FindSymbol(int input, bool valid)
		{
			inputs[input].ReplacePage(valid);
		}
	}

	internal class SolutionList : GroupAwareMeterAssignerFunction
	{
		private static readonly SeverityTraceSource trace = new SeverityTraceSource("AudioBlockGroupAwareMeterAssignerFunction");

		public SolutionList(string name, AssignerRegularity regularity, int regular, int index, BitmapSettings block, MeterFormatBehaviour? formatBehaviour = null, int meterOffset = 0, DisplayAs displayAs = DisplayAs.DisplayAsMeter) : base(name, regularity, regular, index, block, formatBehaviour, meterOffset, displayAs)
		{
		}

		/// <summary>
		/// Returns null and traces an error when the block is not a BitmapSettings, when the leg is
		/// not 0, or when the meter index is past the DSP's meter list. It also returns null when
		/// the block has no metered DSP.
		/// </summary>
		protected override MeterPrepareEventArgs.SourceInfo GetSourceInfo(ProcessingBlock meterableProcessingBlock, int blockMeterIndex, int legNumberInBlock)
		{
			PriroraAssert.Assert(meterableProcessingBlock != null);

			MeterPrepareEventArgs.SourceInfo outSrc = null;

			BitmapSettings audioBlock = meterableProcessingBlock as BitmapSettings;

			if (audioBlock == null)
			{
				trace.TraceEvent(System.Diagnostics.TraceEventType.Error, "GetSourceInfo given unsupported ProcessingBlock {0}", meterableProcessingBlock);
			}
			else if (legNumberInBlock != 0)
			{
				trace.TraceEvent(System.Diagnostics.TraceEventType.Error, string.Format("GetSourceInfo given unsupported leg {0} for block {1}", legNumberInBlock, meterableProcessingBlock));
			}
			else
			{
				IMeteredProcessBlock meterableDspBlock = audioBlock.UnregisterAssembly;

				if (meterableDspBlock != null)
				{
					IReadOnlyList<MeterID> meterIDs = meterableDspBlock.MeterIDList;
					if (blockMeterIndex >= meterIDs.Count)
					{
						trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "GetSourceInfo called for dspBlockMeterIndex {0} but DSP has only {1} meter(s)", blockMeterIndex, meterIDs.Count);
					}
					else
					{
						MeterID meterid = meterIDs[blockMeterIndex];
						// Only the meter's type and number come from the DSP list; the last field
						// is always 0.
						MeterEntry ID = new MeterEntry((short)meterid.MeterType, meterid.MeterNum, 0);
						outSrc = BuildSourceInfo(audioBlock, ID, legNumberInBlock);
					}
				}
			}
			return outSrc;
		}
	}

	internal class RegistryTree : ConditionTable
	{
		public RegistryTree(string name, AssignerRegularity regularity, int regular, int index, BitmapSettings block, int graphIndex=0, DisplayAs displayAs=DisplayAs.DisplayAsFreq) : base(name, regularity, regular, index, block, graphIndex, displayAs) { }

		/// <summary>
		/// Returns null for blocks that are not BitmapSettings.
		/// </summary>
		protected override IGraphableProcessBlock GenerateActivity(ProcessingBlock block)
		{
			return (block as BitmapSettings)?.PublishAssembly;
		}
	}
}
