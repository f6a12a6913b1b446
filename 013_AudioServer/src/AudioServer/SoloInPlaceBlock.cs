/*
 * Implements the solo-in-place controls of a channel path, plus a per-channel solo block that sets
 * the gain of one default input and six external inputs. Each switch or selector is a generic
 * function whose UpdateHardware override calls back into its owning block, and that block then
 * recomputes gains, validity or mute grouping. BookmarkInvoker reads a static list of sources
 * shared by all its instances and sums the matching ones into a gain. It recomputes every input
 * when the selector, Sum Both, Always Active or the broadcast solo mode changes, or when the solo
 * channel raises its format event. ImageScope ties the SIP and isolate switches to the channel's
 * fader mute, grouping or ungrouping it under the solo manager's master function.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.Severity;

namespace AudioServer
{
    /// <summary>
    /// Processing block holding one editable text function registered under "Name", which starts at
    /// the default name passed to the constructor.
    /// </summary>
    internal class MethodDesigner : ProcessingBlock
    {
        public event EventHandler previousUrlAndreasonCount;

        private readonly ServerEventArgs nameFunction;

        public MethodDesigner(AssignerRegularity regularity, int index, string defaultName, bool editable, AutoSection section = AutoSection.NotSet, bool highlight = false) :
			base(regularity , index, section, LedColourType.NotSet, highlight )
		{
			StoreFunction(nameFunction = new ServerEventArgs("Name", regularity, index, 0, defaultName, this, editable));
		}

        /// <summary>
        /// Copies the event delegate to a local first, so a handler removed on another thread
        /// between the null check and the call cannot cause a null invocation.
        /// </summary>
        private void RaiseChanged(EventArgs args) {
            EventHandler handler = previousUrlAndreasonCount;
            if (handler != null) {
                handler(this, args);
            }
        }

        /// <summary>
        /// Reads the current text of the name function, which is the default name until it is
        /// edited or after BuildXmlFile resets it.
        /// </summary>
        public string UpdateMenuItem {
			get { return nameFunction.CurrentTextValue.TxtValue; }
		}

		public void IncreaseDockingPane()
		{
			RaiseChanged(EventArgs.Empty);
		}

		public void BuildXmlFile()
		{
			nameFunction.Reset();
		}

		/// <summary>
		/// Forwards the validity to the name function's assigner function with the same true flag
		/// that BookmarkInvoker uses.
		/// </summary>
		public void PrintMemory(InputValidity validity)
		{
			nameFunction.GenericAssignerFunction.SetInputValidity(validity,true);
		}
    }

	/// <summary>
	/// "Always Active" switch for the direct input. It defaults to off, is saved with the showfile
	/// as solo data and follows its master through a link grouping.
	/// </summary>
	internal class EmulatorLoader : BoolGenericFunction
    {
		private readonly BookmarkInvoker block;
		private static readonly BoolValueEventArgs DefaultValue = BoolValueEventArgs.False;

		public EmulatorLoader(string name, AssignerRegularity regularity, int index, int subIndex, BookmarkInvoker owner) : base(DefaultValue, false)
		{
			SetFunctions(new SwitchGenericAssignerFunction(name, regularity, index, subIndex, new[] { "EAct", "Ext/Default Input Always Active" }, this), new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Solo), new LinkToMasterSlaveGenericGrouping(this));
			block = owner;
		}

		/// <summary>
		/// Any change makes the owner recompute every input gain, because Always Active decides
		/// whether sources flagged by GenerateDeployment may pass.
		/// </summary>
		protected override void UpdateHardware()
		{
			block.ReplaceOptions();
		}
	}

	/// <summary>
	/// Direct input selector choosing between the default input and the external inputs. It
	/// defaults to DefaultInput and is saved with the showfile.
	/// </summary>
	internal class TextFileService : EnumGenericFunction<SoloChannelDirectInput>
    {
		private readonly BookmarkInvoker block;
		private static readonly EnumValueEventArgs<SoloChannelDirectInput> DefaultValue = EnumValueEventArgs<SoloChannelDirectInput>.GetEnumValueEventArgs(SoloChannelDirectInput.DefaultInput);

		public TextFileService(string name, AssignerRegularity regularity, int index, int subIndex, BookmarkInvoker owner) : base(DefaultValue)
		{
			SetFunctions(new EnumGenericAssignerFunction<SoloChannelDirectInput>(name, regularity, index, subIndex, new[] { "ISel", "Direct Input Select" }, this, DisplayAs.DisplayAsEnum), new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Solo), new LinkToMasterSlaveGenericGrouping(this));
			block = owner;
		}

		/// <summary>
		/// Switching between default and external moves gain from one input to the other, so every
		/// input is recomputed.
		/// </summary>
		protected override void UpdateHardware()
		{
			block.PublishDeployment();
		}
	}

	/// <summary>
	/// "Sum Both" switch, off by default. When on, the default input and the selected external
	/// input both receive gain whatever the selector says.
	/// </summary>
	internal class AssemblyManager : BoolGenericFunction
    {
		private readonly BookmarkInvoker block;
		private static readonly BoolValueEventArgs DefaultValue = BoolValueEventArgs.False;

		public AssemblyManager(string name, AssignerRegularity regularity, int index, int subIndex, BookmarkInvoker owner) : base(DefaultValue, false)
		{
			SetFunctions(new SwitchGenericAssignerFunction(name, regularity, index, subIndex, new[] { "Sum", "Sum Both" }, this), new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Solo), new LinkToMasterSlaveGenericGrouping(this));
			block = owner;
		}

		/// <summary>
		/// Goes through DisableWindow so the selector's validity is refreshed before the gains are
		/// recomputed.
		/// </summary>
		protected override void UpdateHardware()
		{
			block.DisableWindow();
		}
	}

	/// <summary>
	/// One external input switch, intercancelling with the other members of the same set. The
	/// constructor's selected flag chooses whether it starts on or off.
	/// </summary>
	internal class QueueTree : IntercancellingBoolGenericFunction
    {
		private static readonly BoolValueEventArgs SelectedDefault = BoolValueEventArgs.True;
		private static readonly BoolValueEventArgs UnselectedDefault = BoolValueEventArgs.False;
		
		private readonly BookmarkInvoker block;

		private readonly int inputIndex;

		public QueueTree(string name, AssignerRegularity regularity, int index, int input, BookmarkInvoker owner, IntercancelSet set, bool selected) : base(set, selected ? SelectedDefault : UnselectedDefault)
		{
			inputIndex = input;
			// The input number is put into both display names, so input 3 shows as "Ext3" and "Ext
			// 3".
			SetFunctions(new SwitchGenericAssignerFunction(name, regularity, index, input, new[] { "Ext" + inputIndex, "Ext " + inputIndex }, this), new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Solo), new LinkToMasterSlaveGenericGrouping(this));
			block = owner;
		}

		/// <summary>
		/// Recomputes only this input's gain, leaving the default input and the other external
		/// inputs untouched.
		/// </summary>
		protected override void UpdateHardware()
		{
			block.AllocateAction(inputIndex);
		}
	}

	/// <summary>
	/// Solo block of one channel. It is sized for ExternalInputCount + 1 = 7 inputs: index 0 is the
	/// default input and indices 1 to 6 are the external inputs.
	/// </summary>
	internal class BookmarkInvoker : EditorStream
    {
		private const int ExternalInputCount = 6;
		private const int DefaultInputIndex = 0;
		private const int NoSubIndex = 0;

		private readonly MenuItemEventArgs soloChannel;
		private readonly BroadcastSoloModeFunction broadcastSoloMode;
		private readonly TextFileService directInputSelect;
		private readonly AssemblyManager directInputSum;
		private readonly EmulatorLoader alwaysActive;
		/// <summary>
		/// Keyed by external input number 1 to 6. UpdateExternalInputGain looks an input up here to
		/// see whether its switch is on.
		/// </summary>
		private readonly Dictionary<int, QueueTree> externalInputs;

		public BookmarkInvoker(AssignerRegularity regularity, int index, Path path, AutoSection section, bool highlight = false) : base(regularity, index, section, ExternalInputCount + 1, LedColourType.Magenta, highlight)
		{
			externalInputs = new Dictionary<int, QueueTree>();

			// Stays null when the path is not a MenuItemEventArgs. The gain updates then do
			// nothing, and no format event is subscribed.
			soloChannel = path as MenuItemEventArgs;

			StoreFunction(directInputSelect = new TextFileService("DirectInputSelect", regularity, index, 0, this)); // Single Assignable Interface Solo DIS selector
			StoreFunction(directInputSum = new AssemblyManager("DirectInputSum", regularity, index, 0, this)); // Single Assignable Interface Solo DIS sum selector
			StoreFunction(alwaysActive = new EmulatorLoader("DirectInputAlwaysActive", regularity, index, 0, this)); // Single Assignable Interface Solo DIS Always active selector

			// All six external switches share this set, so they cancel each other. Passing input
			// == 1 makes only Ext 1 start selected.
			IntercancelSet externalInputSet = new IntercancelSet(false);
			for (int input = 1; input <= ExternalInputCount; input++) {
				QueueTree function;
				StoreFunction(function = new QueueTree("ExtSelectInput", regularity, index, input, this, externalInputSet, input == 1));
				externalInputs.Add(input, function);
			}

			// The two EnumToSwitch adaptors expose the DirectInputSelect values DefaultInput and
			// ExternalInput as separate switches. They are constructed only for their side
			// effects, and no reference to them is kept.
			new EnumToSwitch<SoloChannelDirectInput>("DirectInputSelect", regularity, index, 0, "DefaultInputSelect", new[] {"Def", "Default", "Default Input"}, SoloChannelDirectInput.DefaultInput);	// Single Assignable Interface SOLO DIS Defaults selector
			new EnumToSwitch<SoloChannelDirectInput>("DirectInputSelect", regularity, index, 0, "ExtInputSelect", new[] {"Ext", "Ext Input"}, SoloChannelDirectInput.ExternalInput);					// Single Assignable Interface SOLO DIS External selector

			if (soloChannel != null) {
				soloChannel.FormatComponentChangedEvent += ReplaceOptions;
			}
			// The broadcast solo mode function is shared, and each instance subscribes to it, so a
			// mode change recomputes gains on every solo block.
			broadcastSoloMode = TempestCentreSection.EarlyAccess.BroadcastSoloModeFunction;
			broadcastSoloMode.BroadcastSoloModeChanged += OnBroadcastSoloModeChanged;
		}

		/// <summary>
		/// Static, so every BookmarkInvoker sums over the same sources. Sources are only ever
		/// added, and nothing here removes them.
		/// </summary>
		private static readonly List<XmlFileInfo> sources = new List<XmlFileInfo>();

		public static void ExitDockingPane(XmlFileInfo source)
		{
			sources.Add(source);
		}

		private void UpdateDirectInputSelectValidity()
		{
			// Input select is valid only while Sum Both is off; summing feeds both inputs.
			InputValidity validity = directInputSum.CurrentBoolValue.BoolValue ? InputValidity.InputInvalid : InputValidity.InputValid;
			directInputSelect.GenericAssignerFunction.SetInputValidity(validity,true);
		}

		/// <summary>
		/// Callers check soloChannel for null before calling, because this method uses it directly.
		/// A null formatter gives 0. Otherwise each source whose CloseDatabase accepts the
		/// formatter's id adds its DisconnectFile value. For example, two matching sources of 0.5
		/// and 0.25, with none flagged and broadcast mode off, give 0.75.
		/// </summary>
		private double CalculateSourceGain()
		{
			double gain = 0;
			PathFormatter formatter = soloChannel.ProcessLine();
			if (formatter != null) {
				int id = formatter.IncreaseServer;
				double sum = 0;
				bool requiresActive = false;
				foreach (XmlFileInfo source in sources) {
					if (source.CloseDatabase(id)) {
						if (source.GenerateDeployment) {
							requiresActive = true;
						}
						sum += source.DisconnectFile;
					}
				}
				// Any matching source with GenerateDeployment set forces the gain to 0 unless
				// Always Active is on. This check comes before broadcast mode, so broadcast mode
				// cannot override it.
				if (requiresActive && !alwaysActive.CurrentBoolValue.BoolValue) {
					gain = 0;
				} else if (broadcastSoloMode.CurrentBoolValue.BoolValue) {
					gain = 1;
				} else {
					gain = sum;
				}
			}
			return gain;
		}

		/// <summary>
		/// Recomputes the default input, then external inputs 1 to 6 in turn. The solo channel's
		/// format event and every switch except the external inputs end up here.
		/// </summary>
		public void ReplaceOptions()
		{
			UpdateDefaultInputGain();
			for (int input = 1; input <= ExternalInputCount; input++) {
				UpdateExternalInputGain(input);
			}
		}

		private void UpdateDefaultInputGain()
		{
			if (soloChannel != null) {
				if (LoadMenuItem()) {
					double gain = 0;
					// The default input passes only when the selector is on DefaultInput or Sum
					// Both is on. Otherwise it is written as 0, which mutes the input instead of
					// leaving its old gain.
					if (directInputSelect.CurrentEnumValue.EnumValue == SoloChannelDirectInput.DefaultInput || directInputSum.CurrentBoolValue.BoolValue) {
						gain = CalculateSourceGain();
					}
					GenerateAddin.SetInputGain(0, gain);
					nameToken.TraceEvent(TraceEventType.Verbose, 0, "Slave Solo Chan {0} set default source gain to {1:N4}", soloChannel, gain);
				}
			}
		}

		private void UpdateExternalInputGain(int input)
		{
			if (soloChannel != null) {
				if (LoadMenuItem()) {
					double gain = 0;
					// An external input needs the selector on ExternalInput or Sum Both, and also
					// its own switch on. An input number missing from the dictionary therefore
					// gets 0.
					if (directInputSelect.CurrentEnumValue.EnumValue == SoloChannelDirectInput.ExternalInput || directInputSum.CurrentBoolValue.BoolValue) {
						QueueTree function;
						if (externalInputs.TryGetValue(input, out function) && function.CurrentBoolValue.BoolValue) {
							gain = CalculateSourceGain();
						}
					}
					// The gain is always written, including 0, so an input that is turned away is
					// silenced rather than keeping its previous gain.
					GenerateAddin.SetInputGain(input, gain);
					nameToken.TraceEvent(TraceEventType.Verbose, 0, "Slave Solo Chan {0} set external input {1} source gain to {2:N4}", soloChannel, input, gain);
				}
			}
		}

		/// <summary>
		/// Validity is refreshed before the gains, so the selector is shown invalid as soon as Sum
		/// Both turns on.
		/// </summary>
		public void DisableWindow()
		{
			UpdateDirectInputSelectValidity();
			ReplaceOptions();
		}

		public void PublishDeployment()
		{
			ReplaceOptions();
		}

		public void AllocateAction(int input)
		{
			UpdateExternalInputGain(input);
		}

		private void OnBroadcastSoloModeChanged(object sender, EventArgs e)
		{
			ReplaceOptions();
		}
	}

	/// <summary>
	/// Solo-in-place switch. It uses NoGenericStorage, so its state is not saved with the showfile,
	/// and it starts off.
	/// </summary>
	internal class ToolbarInfo : BoolGenericFunction
    {
		public static readonly BoolValueEventArgs lastCaptionAndreasonCount = BoolValueEventArgs.False;
		private static readonly BoolValueEventArgs DefaultValue = lastCaptionAndreasonCount;
		private static readonly string[] Names = new [] {"SIP"};
		/// <summary>
		/// Computed once when the type is initialised, so later changes to the flash option do not
		/// affect the LED state.
		/// </summary>
		private static readonly SwitchGenericAssignerFunction.LedValue ActiveLed = new SwitchGenericAssignerFunction.LedValue(Options.Options.SoloInPlaceFlashes? LedStatus.Flash : LedStatus.On, LedColourType.NotSet, LedColourType.NotSet);

		private readonly ImageScope block;

		public ToolbarInfo(string name, AssignerRegularity regularity, int index, int subIndex, ImageScope owner) : base(DefaultValue, false)
		{
			// Slave regularities link to a master, while other regularities use a relative boolean
			// master/slave grouping.
			MasterSlaveGenericGrouping grouping = AssignerRegularityHelper.IsSlaveRegularity(regularity) ? (MasterSlaveGenericGrouping)new LinkToMasterSlaveGenericGrouping(this) : new BoolRelativeMasterSlaveGenericGrouping(this);

			SwitchGenericAssignerFunction function;
			SetFunctions(function = new SwitchGenericAssignerFunction(name, regularity, index, subIndex, Names, this), new NoGenericStorage(this), grouping);
			function.SetLedStates(ActiveLed);

			block = owner;
		}

		/// <summary>
		/// Each SIP change is passed to the owner, which orders the mute grouping update around the
		/// solo manager notification.
		/// </summary>
		protected override void UpdateHardware()
		{
			block.NavigateSolution();
		}
	}

	/// <summary>
	/// SIP isolate switch. It defaults to isolated for PerMaster and PerDspMaster, to not isolated
	/// otherwise, and is saved with the showfile.
	/// </summary>
	internal class FunctionDictionary : BoolGenericFunction
    {
		private static readonly BoolValueEventArgs UnisolatedDefault = BoolValueEventArgs.False;
		private static readonly BoolValueEventArgs IsolatedDefault = BoolValueEventArgs.True;
		private static BoolValueEventArgs GetDefaultValue(AssignerRegularity regularity)
		{
			if (regularity == AssignerRegularity.PerMaster || regularity == AssignerRegularity.PerDspMaster)
			{
				return IsolatedDefault;
			}

			return UnisolatedDefault;
		}

		private readonly ImageScope block;

		public FunctionDictionary(string name, AssignerRegularity regularity, int index, int subIndex, ImageScope owner) : base(GetDefaultValue(regularity), false)
		{
			MasterSlaveGenericGrouping grouping = AssignerRegularityHelper.IsSlaveRegularity(regularity) ? (MasterSlaveGenericGrouping)new LinkToMasterSlaveGenericGrouping(this) : new BoolRelativeMasterSlaveGenericGrouping(this);

			SetFunctions(new SwitchGenericAssignerFunction(name, regularity, index, subIndex, new[] { "Iso","SIP Iso","SIP Isolate" }, this), new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Solo), grouping);

			block = owner;
		}

		/// <summary>
		/// Isolation changes mute grouping and, on broadcast consoles, whether the momentary SIP
		/// adaptor is disabled.
		/// </summary>
		protected override void UpdateHardware()
		{
			block.UnregisterPackage();
		}
	}

	/// <summary>
	/// SIP block of one channel path. It keeps the fader mute function grouped under the solo
	/// manager's master while solo is possible, SIP is not active here and the channel is not
	/// isolated.
	/// </summary>
	internal class ImageScope : ProcessingBlock
    {
		public static readonly SeverityTraceSource nameToken = new SeverityTraceSource("SoloInPlaceBlock");
		private static readonly BoolValueEventArgs OffValue = BoolValueEventArgs.False;

		private readonly ToolbarInfo sipFunction;
		private readonly FunctionDictionary isolateFunction;
		private readonly DisableableSwitch momentaryDisableSwitch;
		private readonly ComponentSet soloManager;
		private readonly Path path;
		/// <summary>
		/// True only on a non-slave block whose SIP switch is on while its path is in use.
		/// </summary>
		public bool SortActivity
		{
			get
			{
				return !isSlave && sipFunction.CurrentBoolValue.BoolValue && path.InUse;
			}
		}


		private readonly BoolGenericFunction muteFunction;
		private bool grouped;
		/// <summary>
		/// When set, the channel counts as isolated whatever the isolate switch says, so it is
		/// never grouped to the master.
		/// </summary>
		private readonly bool alwaysIsolated;
		private readonly bool isSlave;
		private readonly object groupLock;

		private bool IsIsolated
		{
			get
			{
				return alwaysIsolated || isolateFunction.CurrentBoolValue.BoolValue;
			}
		}

		/// <summary>
		/// The mute function is read from the path's fader block only for non-slave blocks, so it
		/// stays null on slaves. Every later use of it is guarded by !isSlave.
		/// </summary>
		public ImageScope(AssignerRegularity regularity, int index, Path channelPath, AutoSection section, bool alwaysIsolate) : base(regularity, index, section, LedColourType.Yellow)
		{
			groupLock = new object();
			isSlave = AssignerRegularityHelper.IsSlaveRegularity(regularity);

			path = channelPath;
			alwaysIsolated = alwaysIsolate;

			StoreFunction(sipFunction = new ToolbarInfo("SIP", regularity, index, 0, this));
			StoreFunction(isolateFunction = new FunctionDictionary("SIPIsolate", regularity, index, 0, this));

			// Live family consoles get a press-and-hold adaptor on the SIP function. Broadcast
			// family consoles get a momentary adaptor, which can be disabled while the channel is
			// isolated.
			if (Options.Options.IsLiveFamily)
			{
				new PressHoldSwitch(sipFunction.GenericAssignerFunction.Id, "PressHold.SIP", true);
			}

			if (Options.Options.IsBroadcastFamily)
            {
				LatchToMomentarySwitch momentarySwitch = new LatchToMomentarySwitch(sipFunction.GenericAssignerFunction.Id, "Momentary.SIP", true);
				momentaryDisableSwitch = new DisableableSwitch(momentarySwitch.MomentaryAssignerFunction.Id, "DisableOnIsolate.Momentary.SIP");
			}

			if (!isSlave) {
				DirectoryInvoker muteBlock = channelPath.GetProcessingBlock(Path.ProcessingBlockType.FaderBlock) as DirectoryInvoker;
				muteFunction = muteBlock.LoadClient;
			}

			// Validity and the momentary disable state are set before the block is handed to the
			// solo manager, so it is registered already in a consistent state.
			soloManager = TempestCentreSection.EarlyAccess.QuoteActivity;
			UpdateSipValidity();
			UpdateMomentaryDisable();
			soloManager.ResolveVector(this);
			// Subscribed last, after all fields are assigned, because OnInUseChanged reads the
			// path and the SIP function.
			channelPath.InUseChanged += OnInUseChanged;
		}

		/// <summary>
		/// Only the isolate switch is used here, not alwaysIsolated, so an always-isolated channel
		/// does not disable the momentary adaptor unless its switch is on.
		/// </summary>
		private void UpdateMomentaryDisable()
		{
			if (momentaryDisableSwitch != null) {
				momentaryDisableSwitch.SetAdaptorFunctionDisable(isolateFunction.CurrentBoolValue.BoolValue);
			}
		}

		public void UnregisterPackage()
		{
			if (!isSlave) {
				UpdateMuteGrouping();
			}
			UpdateMomentaryDisable();
		}

		/// <summary>
		/// The mute is ungrouped before the solo manager is told that SIP became active, and
		/// regrouped only after it is told that SIP went inactive. For example, turning SIP on
		/// makes the target group false, so RemoveMaster runs first and AllocatePartition second.
		/// </summary>
		public void NavigateSolution()
		{
			if (!isSlave) {
				if (SortActivity) {
					UpdateMuteGrouping();
				}
				soloManager.AllocatePartition();
				if (!SortActivity) {
					UpdateMuteGrouping();
				}
			}
		}

		/// <summary>
		/// When the solo manager reports solo as not possible and SIP is on, SIP is turned off
		/// through SetValue with false, and then the mute grouping is re-evaluated.
		/// </summary>
		public void AttachReference()
		{
			bool valid = soloManager.UpdateAddin;
			UpdateSipValidity();
			if (!valid && sipFunction.CurrentBoolValue.BoolValue) {
				sipFunction.SetValue(OffValue, false);
			}
			if (!isSlave) {
				UpdateMuteGrouping();
			}
		}

		private void UpdateSipValidity()
		{
			bool valid = soloManager.UpdateAddin;
			sipFunction.GenericAssignerFunction.SetValidity(valid);
		}

		/// <summary>
		/// The soloManager check matters because the field is assigned only partway through the
		/// constructor. Grouping changes only on a transition. For example, with solo possible, SIP
		/// off and not isolated, the target is true and AddMaster runs once, and further calls do
		/// nothing until SIP turns on.
		/// </summary>
		private void UpdateMuteGrouping()
		{
			if (soloManager != null) {
				bool group = soloManager.UpdateAddin && !SortActivity && !IsIsolated;
				// The lock makes reading and updating the cached grouped flag one atomic step, so
				// concurrent callers cannot add or remove the master twice.
				lock (groupLock) {
					if (grouped != group) {
						MasterSlaveGenericGrouping grouping = muteFunction.GenericGrouping as MasterSlaveGenericGrouping;
						BoolGenericFunction master = soloManager.UpdateEditor;

						if (grouping == null) {
							nameToken.TraceEvent(TraceEventType.Error, 0, "MakeGroups failed to {0} Mute function {1} to SIP master as grouping isn't MasterSlaveGenericGrouping", group? "group" : "ungroup", muteFunction);
						} else {
							if (group) {
								grouping.AddMaster(master);
							} else {
								grouping.RemoveMaster(master);
							}
						}
						// The cached flag is updated even after the error path. A failed grouping
						// is therefore not retried until the target state changes again.
						grouped = group;
					}
				}
			}
		}

		/// <summary>
		/// A path that goes out of use turns SIP off, so SortActivity cannot stay true for an
		/// unused channel.
		/// </summary>
		private void OnInUseChanged(object sender, EventArgs e)
		{
			if (!path.InUse && sipFunction.CurrentBoolValue.BoolValue) {
				sipFunction.SetValue(OffValue, false);
			}
		}

		/// <summary>
		/// Forces SIP back to its false default without checking its current value.
		/// </summary>
		public void ListView()
		{
			sipFunction.SetValue(ToolbarInfo.lastCaptionAndreasonCount, false);
		}
	}
}
