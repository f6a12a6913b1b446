/*
 * Drives an output inject stage that combines a main, tone or ident signal with talkback and local
 * talkback through a pooled adder block, and publishes the switch for each signal. The constructor
 * creates the assigner functions and, for non-master instances, adds the instance to a static
 * list. A static hook caches three centre-section output reporters once the centre section exists,
 * and each tone reporter output change re-runs the tone path on every instance in that list.
 * UncheckXmlFile must allocate the StoreQueue before ClearProcess has any effect, and
 * ChangeConnection releases it. A signal counts as active only when its switch is on and it is not
 * in the disabled set, and Main, Tone and Ident compete for one adder input, with Tone first.
 */
namespace AudioServer
{
	using System;
	using System.Collections.Generic;
	using PRIRORA.AudioEngineLib;
	using PRIRORA.AssignerLib;
	using PRIRORA.AssignerLib.Adaptors;
	using PRIRORA.AudioServer.Common.ProcessingBlockLib;
	using PRIRORA.AudioServer.CentreSectionLib;
	using PRIRORA.GenericFunctionLib;
	using PRIRORA.UtilsLib;
	using PRIRORA.AudioServer.Common.AudioUtils;
	using PRIRORA.NetworkTypes;
	using InputSignal = PartitionScope.InputSignal;

	internal class IconEditor :
		ControlInfo,
		LineLoader,
		Bookmark
	{
		/// <summary>
		/// Default dim level. While any talkback is active, CheckPage converts this value from dB
		/// into the adder's main gain.
		/// </summary>
		private static readonly RealValueEventArgs rootColorAndcurrentKeywords = new RealValueEventArgs(-10000.0);

		private static readonly string[] reasonIDAndcurrentKeywords = { "TB", "Talkback" };
		private static readonly string[] activeUrlAndcurrentKeywords = { "LcTB", "Local TB", "Local Talkback" };
		private static readonly string[] nextIdAndcurrentKeywords = { "Tone" };
		private static readonly string[] activeGeneratorAndcurrentKeywords = { "Id", "Ident" };
		/// <summary>
		/// Holds every non-master instance, added by the constructor. ReduceAddin walks this list
		/// when the tone reporter fires.
		/// </summary>
		private static readonly List<IconEditor> parentContainerAndcurrentKeywords = new List<IconEditor>();

		/// <summary>
		/// These are cached by CopyNetwork and stay null until the centre section is fully created.
		/// While they are null, the route getters fall back to silence.
		/// </summary>
		private static Emulator keywordsEnabledAndcurrentKeywords;
		private static Emulator captionCollectionAndcurrentKeywords;
		private static IconInvoker currentValuesAndcurrentKeywords;

		private readonly MethodType logLengthAndcurrentKeywords;

		/// <summary>
		/// Maps each signal to its switch function. The constructor fills Talkback, LocalTalkback,
		/// Tone and Ident, and the active checks index this map directly, so Main has no entry.
		/// </summary>
		private readonly Dictionary<InputSignal, SolutionProvider> uriHeaderAndcurrentKeywords = new Dictionary<InputSignal, SolutionProvider>();
		private readonly ConditionType nameInstance;
		/// <summary>
		/// Signals disabled through BuildDomain. A disabled signal counts as inactive even if its
		/// switch still reads on.
		/// </summary>
		private readonly HashSet<InputSignal> filterEnabledAndcurrentKeywords = new HashSet<InputSignal>();

		/// <summary>
		/// Solo bus feed point last set through LineLoader, which SortResource tests against.
		/// </summary>
		private SoloBusToFeed firstUri = SoloBusToFeed.TONE;

		static IconEditor()
		{
			// Deferred because the reporters that CopyNetwork reads exist only after the centre
			// section is built.
			TempestCentreSection.CallWhenCentreSectionFullyCreated(CopyNetwork);
		}

		public IconEditor(AssignerRegularity queryHeader, int currentKeywords, AutoSection firstUserData)
			: base(queryHeader, currentKeywords, firstUserData, LedColourType.Off, false, false)
		{
			this.StoreFunction(
				this.logLengthAndcurrentKeywords = new MethodType(
					"TalkbackInjectDim",
					queryHeader,
					currentKeywords,
					0,
					IconEditor.rootColorAndcurrentKeywords,
					this));

			SolutionProvider tbAssFn;
			this.StoreFunction(
				tbAssFn = new SolutionProvider(
				"Talkback",
				queryHeader,
				currentKeywords,
				0,
				IconEditor.reasonIDAndcurrentKeywords,
				this,
				InputSignal.Talkback,
				null));
			this.uriHeaderAndcurrentKeywords[InputSignal.Talkback] = tbAssFn;
			LatchToMomentarySwitch tbAssFnLatch = new LatchToMomentarySwitch(tbAssFn.GenericAssignerFunction.Id,
				$"Momentary.{InputSignal.Talkback}", true);

			SolutionProvider lcTbAssFn;
			this.StoreFunction(
				lcTbAssFn = new SolutionProvider(
				"LocalTalkback",
				queryHeader,
				currentKeywords,
				0,
				IconEditor.activeUrlAndcurrentKeywords,
				this,
				InputSignal.LocalTalkback,
				null));
			this.uriHeaderAndcurrentKeywords[InputSignal.LocalTalkback] = lcTbAssFn;
			LatchToMomentarySwitch lcTbAssFnLatch = new LatchToMomentarySwitch(lcTbAssFn.GenericAssignerFunction.Id,
				$"Momentary.{InputSignal.LocalTalkback}", true);

			// Tone and Ident are given this same IntercancelSet instance.
			var ip = new IntercancelSet(true);
			this.StoreFunction(this.uriHeaderAndcurrentKeywords[InputSignal.Tone] = new SolutionProvider("Tone",
				queryHeader, currentKeywords, 0, IconEditor.nextIdAndcurrentKeywords, this, InputSignal.Tone, ip));

			this.StoreFunction(this.uriHeaderAndcurrentKeywords[InputSignal.Ident] = new SolutionProvider("Ident",
				queryHeader, currentKeywords, 0, IconEditor.activeGeneratorAndcurrentKeywords, this, InputSignal.Ident, ip));

			this.StoreFunction(
				this.nameInstance = new ConditionType("OutputSolo", queryHeader, currentKeywords, 0, this),
				LedColourType.Green);

			// Master instances keep their functions but skip the Main input change handler and the
			// static list, so the ReduceAddin loop never reaches them.
			if (AssignerRegularityHelper.IsMasterRegularity(queryHeader))
			{
				return;
			}

			this.nextFont += this.ListDrive;

			IconEditor.parentContainerAndcurrentKeywords.Add(this);
		}

		/// <summary>
		/// Input indices run from zero up to LocalTalkback's index, so that index plus one gives
		/// the input count.
		/// </summary>
		public override int NumInputs => PartitionScope.PublishDeployment(InputSignal.LocalTalkback) + 1;

		private StoreQueue ClearConnection
		{
			// The allocated block lives in the base wrapperEnabled field. The cast yields null
			// when nothing is stored, or when the stored object is not a StoreQueue.
			get => this.wrapperEnabled as StoreQueue;
			set => this.wrapperEnabled = value;
		}

		private static void CopyNetwork(object queryHeader, EventArgs currentKeywords)
		{
			IconEditor.keywordsEnabledAndcurrentKeywords = TempestCentreSection.TheCentreSection.TalkbackOutputSlotReporter;
			IconEditor.captionCollectionAndcurrentKeywords = TempestCentreSection.TheCentreSection.IdentOutputSlotReporter;
			IconEditor.currentValuesAndcurrentKeywords = TempestCentreSection.TheCentreSection.ToneOutputSlotReporter;

			if (IconEditor.currentValuesAndcurrentKeywords != null)
			{
				// Only the tone reporter is watched. Talkback and ident routes are fetched again
				// only when ClearProcess runs for those signals.
				IconEditor.currentValuesAndcurrentKeywords.previousOutput += IconEditor.ReduceAddin;
			}
		}

		protected override void UncheckXmlFile()
		{
			lock (this.previousSession)
			{
				// SplitConnection returns null when no adder is free, which leaves ClearProcess
				// and the gain setters doing nothing.
				this.ClearConnection = StoreQueue.SplitConnection(this);
			}
		}

		protected override void ChangeConnection()
		{
			lock (this.previousSession)
			{
				if (this.ClearConnection != null)
				{
					StoreQueue.ListDirectory(this.ClearConnection);
				}
				this.ClearConnection = null;
			}
		}

		private int OrderVector()
		{
			return IconEditor.captionCollectionAndcurrentKeywords == null ? FixedRoutes.SILENCE : IconEditor.captionCollectionAndcurrentKeywords.OutputSlot;
		}

		private int UncheckStore()
		{
			return IconEditor.keywordsEnabledAndcurrentKeywords == null ? FixedRoutes.SILENCE : IconEditor.keywordsEnabledAndcurrentKeywords.OutputSlot;
		}

		/// <summary>
		/// Unlike the ident and talkback routes, the tone route depends on this instance's
		/// FormatComponent.
		/// </summary>
		private int ReduceResource(FormatComponent queryHeader)
		{
			return IconEditor.currentValuesAndcurrentKeywords == null ? FixedRoutes.SILENCE : IconEditor.currentValuesAndcurrentKeywords.IncreasePlugin(queryHeader);
		}

		private void ListDrive(ControlInfo queryHeader, int currentKeywords)
		{
			// Only a change on the Main input refreshes the solo condition here.
			if (currentKeywords == PartitionScope.PublishDeployment(InputSignal.Main))
			{
				this.IncreasePage();
			}
		}

		private static void ReduceAddin(object queryHeader, EventArgs currentKeywords)
		{
			foreach (IconEditor addin in IconEditor.parentContainerAndcurrentKeywords)
			{
				if (addin.PrintNetwork())
				{
					addin.ClearProcess(InputSignal.Tone);
				}
			}
		}

		/// <summary>
		/// Sets the priority for the adder's shared first input: Tone beats Ident, and Ident beats
		/// Main. For example, with Tone and Ident both on but Tone disabled, the result is Ident.
		/// </summary>
		public InputSignal CopyFunction()
		{
			if (this.PrintNetwork())
			{
				return InputSignal.Tone;
			}

			if (this.BatchBuildBuilder())
			{
				return InputSignal.Ident;
			}

			return InputSignal.Main;
		}

		private bool PrintNetwork()
		{
			return this.uriHeaderAndcurrentKeywords[InputSignal.Tone].CurrentBoolValue.BoolValue && !this.filterEnabledAndcurrentKeywords.Contains(InputSignal.Tone);
		}

		private bool BatchBuildBuilder()
		{
			return this.uriHeaderAndcurrentKeywords[InputSignal.Ident].CurrentBoolValue.BoolValue && !this.filterEnabledAndcurrentKeywords.Contains(InputSignal.Ident);
		}

		private bool OrderPage()
		{
			return this.uriHeaderAndcurrentKeywords[InputSignal.Talkback].CurrentBoolValue.BoolValue && !this.filterEnabledAndcurrentKeywords.Contains(InputSignal.Talkback);
		}

		private bool PublishIcon()
		{
			return this.uriHeaderAndcurrentKeywords[InputSignal.LocalTalkback].CurrentBoolValue.BoolValue && !this.filterEnabledAndcurrentKeywords.Contains(InputSignal.LocalTalkback);
		}

		private bool ViewMethod()
		{
			return this.OrderPage() || this.PublishIcon();
		}

		private double CheckPage()
		{
			// With neither talkback active, the main gain is unity. Otherwise the dim level in dB
			// is converted into a gain.
			return this.ViewMethod() ? ProcessingBlockUtils.DBToGain(this.logLengthAndcurrentKeywords.CurrentRealValue.RealValue) : 1;
		}

		private void ExtractOutline()
		{
			lock (this.previousSession)
			{
				if (this.ClearConnection != null)
				{
					this.ClearConnection.SelectPartition = this.CheckPage();
				}
			}
		}

		private void UpdateConfig()
		{
			lock (this.previousSession)
			{
				if (this.ClearConnection != null)
				{
					// Talkback is a plain on/off gain, while the dim is applied through the main
					// gain set by ExtractOutline.
					double talkbackGainB = this.OrderPage() ? 1 : 0;
					this.ClearConnection.DeployGroup = talkbackGainB;
				}
			}
		}

		private void FreeAspect()
		{
			lock (this.previousSession)
			{
				if (this.ClearConnection != null)
				{
					double localTalkbackGainC = this.PublishIcon() ? 1 : 0;
					this.ClearConnection.ResolveTemplate = localTalkbackGainC;
				}
			}
		}

		private void ListToolbox()
		{
			// Fetches the tone reporter's route for this FormatComponent and passes it, with the
			// Tone input index, to ResolveForm.
			int toneInputRoute = this.ReduceResource(this.FormatComponent);
			this.ResolveForm(toneInputRoute, PartitionScope.PublishDeployment(InputSignal.Tone));
		}

		private void SearchToolbar()
		{
			int idInputRoute = this.OrderVector();
			this.ResolveForm(idInputRoute, PartitionScope.PublishDeployment(InputSignal.Ident));
		}

		private void ReduceFunction()
		{
			int tbInputRoute = this.UncheckStore();
			this.ResolveForm(tbInputRoute, PartitionScope.PublishDeployment(InputSignal.Talkback));
		}

		private void UnregisterReference()
		{
			lock (this.previousSession)
			{
				if (this.ClearConnection != null)
				{
					// Makes the adder's first input follow whatever CopyFunction selects at this
					// moment.
					this.ClearConnection.EditPage();
				}
			}
		}

		/// <summary>
		/// Reapplies routes and gains for one signal after its switch, disabled state or source
		/// changes, and does nothing until a StoreQueue is allocated. For Tone or Ident, the source
		/// is routed only while active, and then the first adder input is reselected, so switching
		/// Tone off falls back to Ident or Main. Either talkback kind first refreshes the shared
		/// dim gain, because either one can turn the dim on.
		/// </summary>
		public void ClearProcess(InputSignal queryHeader)
		{
			if (this.ClearConnection != null)
			{
				switch (queryHeader)
				{
					case InputSignal.Tone:
						if (this.PrintNetwork())
						{
							this.ListToolbox();
						}

						this.UnregisterReference();
						break;
					case InputSignal.Ident:
						if (this.BatchBuildBuilder())
						{
							this.SearchToolbar();
						}
						this.UnregisterReference();
						break;
					case InputSignal.Talkback:
					case InputSignal.LocalTalkback:
						this.ExtractOutline();
						// Only Talkback gets a route here; LocalTalkback only has its gain
						// switched.
						if (queryHeader == InputSignal.Talkback)
						{
							if (this.OrderPage())
							{
								this.ReduceFunction();
							}

							this.UpdateConfig();
						}
						else
						{
							this.FreeAspect();
						}
						break;
					default:
						PriroraAssert.Assert(false, "UpdateOutputInjects: no handler for " + queryHeader);
						break;
				}

				// The solo condition is refreshed after Tone or Ident changes, just as after a
				// Main input change; talkback changes leave it alone.
				if (queryHeader == InputSignal.Ident || queryHeader == InputSignal.Tone)
				{
					this.IncreasePage();
				}
			}
		}

		/// <summary>
		/// Refreshes the main dim gain only while a talkback is active. Otherwise the gain last set
		/// by ClearProcess is left as it is.
		/// </summary>
		public void NavigateMenuItem()
		{
			if (this.ViewMethod())
			{
				this.ExtractOutline();
			}
		}

		/// <summary>
		/// Does nothing when the requested state matches the current one. Disabling marks the
		/// switch invalid and forces it off if it is on; enabling only restores validity and leaves
		/// the switch off. ClearProcess then reapplies the signal. For example, disabling an active
		/// Tone makes PrintNetwork false, so tone routing is skipped and Ident or Main is
		/// reselected for the first adder input.
		/// </summary>
		private void BuildDomain(InputSignal queryHeader, bool currentKeywords)
		{
			if (this.filterEnabledAndcurrentKeywords.Contains(queryHeader) != currentKeywords)
			{
				if (currentKeywords)
				{
					this.filterEnabledAndcurrentKeywords.Add(queryHeader);
				}
				else
				{
					this.filterEnabledAndcurrentKeywords.Remove(queryHeader);
				}

				SolutionProvider assFn = this.uriHeaderAndcurrentKeywords[queryHeader];
				assFn.GenericAssignerFunction.SetValidity(!currentKeywords);
				if (currentKeywords && assFn.CurrentBoolValue.BoolValue)
				{
					assFn.SetValue(BoolValueEventArgs.False);
				}

				this.ClearProcess(queryHeader);
			}
		}

		public void AllocateToolbox(bool queryHeader) => this.BuildDomain(InputSignal.Tone, queryHeader);

		public void RemoveOptions(bool queryHeader) => this.BuildDomain(InputSignal.Ident, queryHeader);

		/// <summary>
		/// Both talkback kinds are disabled or enabled together.
		/// </summary>
		public void QuoteConnection(bool queryHeader)
		{
			this.BuildDomain(InputSignal.Talkback, queryHeader);
			this.BuildDomain(InputSignal.LocalTalkback, queryHeader);
		}

		#region LineLoader

		void LineLoader.DisconnectResource(SoloBusToFeed queryHeader)
		{
			this.firstUri = queryHeader;
			// The solo condition re-evaluates against the new feed point that SortResource now
			// uses.
			this.nameInstance.UncheckDockingPane();
		}

		#endregion LineLoader

		#region Bookmark interface

		bool Bookmark.SortResource(AssignerRegularity queryHeader, int currentKeywords)
		{
			return SoloFeedHelpers.FeedsSoloBus(this.firstUri, queryHeader, currentKeywords);
		}

		/// <summary>
		/// Uses the same Tone, Ident, Main priority as CopyFunction. Returns null when no block is
		/// allocated or when ToggleTextFile finds no solo bus for the chosen input.
		/// </summary>
		int? Bookmark.CheckComponent()
		{
			if (this.ClearConnection != null)
			{
				InputSignal route = this.PrintNetwork() ? InputSignal.Tone :
					this.BatchBuildBuilder() ? InputSignal.Ident :
					InputSignal.Main;

				if (this.ToggleTextFile(out int soloBus, PartitionScope.PublishDeployment(route)))
				{
					return soloBus;
				}
			}
			return null;
		}

		void Bookmark.EnableDeployment()
		{
			this.nameInstance.UncheckDockingPane();
		}

		/// <summary>
		/// No panner gains are supplied.
		/// </summary>
		IPannerGains Bookmark.PublishForm() => null;

		FormatComponent Bookmark.ConnectAssembly => this.FormatComponent;

		#endregion Bookmark interface

		private void IncreasePage() => this.nameInstance.ViewTemplate(false);
	}
}
