/*
 * Builds one dynamics processing stage. The abstract base creates its filter-in, high-pass and
 * low-pass frequency, key-solo and filter-graph functions, then writes their values into the DSP
 * block held in messageList, taking the cancelList lock for each write. Each frequency is turned
 * into radians per sample at the current sample rate, and biquad curves are sent to the two
 * filter-graph serializers. A sample-rate change refreshes every generic function and then writes
 * the new rate to the block. Each of the small classes below keeps a ContextList and calls one of
 * its methods when its hardware is updated.
 */
using System;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.ProcessingBlockLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.UtilsLib.Ranges;



namespace AudioServer
{
	internal abstract class SelectionType: OptionsDesigner
									   , GroupInfo
									   , TeltanexHelper
	{
		/// <summary>
		/// Static, so every instance shares it. Each value written to the block is logged through
		/// it at Verbose level with the regularity and index.
		/// </summary>
		public static readonly SeverityTraceSource                        nameToken            = new SeverityTraceSource("DynBlock");
		/// <summary>
		/// Index given to the serializer that shows the high-pass curve. Both serializers share the
		/// "FilterGraph" name, so this index and childCancel are what tell them apart.
		/// </summary>
		private const          int                                        previousColor        = 1;
		/// <summary>
		/// Index given to the serializer that shows the low-pass curve.
		/// </summary>
		private const          int                                        childCancel        = 2;
		/// <summary>
		/// Switch legends for the KeySolo function, passed to PluginDictionary in CloneSelection.
		/// </summary>
		private static readonly string[]                                  variablePosition = new[] { "Solo", "KeySolo" };
		/// <summary>
		/// Q of 1/√2 ≈ 0.7071, used for both second-order filter curves. This is the standard
		/// Butterworth Q, which gives a maximally flat passband.
		/// </summary>
		private static readonly double                                    containerInstance   = 1d / Math.Sqrt(2d);
		/// <summary>
		/// Output slot index that QuoteConfig asks the block for.
		/// </summary>
		private static readonly int                                       addressDisposed     = 1;
		private                 PluginDictionary timerInstance;
		private                 SoloBusToFeed                             lineToken;
		private                 DynFiltersIn                        childOptions;
		private                 SymbolConverter                       lastUri;
		private                 DynSidechainFrequency                      handlerCollection;
		private                 SymbolSerializer                   syncObjectDisposed;
		private                 SymbolSerializer                   rootCancel;
		protected               DynExternalSidechainFunction versionInstance;


		/// <summary>
		/// Null when messageList is null or is not a DynProcessBlock. Every method that writes to
		/// the block checks this inside the lock.
		/// </summary>
		private DynProcessBlock CloneDrive => messageList as DynProcessBlock;


		protected SelectionType(AssignerRegularity nameToken
							 , int              reasonCount
							 , AutoSection      syncObjectLength
							 , LedColourType    activeKeywords)
			: base(nameToken
				 , reasonCount
				 , syncObjectLength
				 , activeKeywords
				 , true)
		{
			// Each instance subscribes in its constructor, so each one recalculates whenever the
			// sample rate changes.
			SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.ValueChanged += EnableFile;
		}

		private void EditToolbar() { }


		/// <summary>
		/// Refreshes all generic functions first, so the values derived from the rate are
		/// rewritten. Only then does HideIcon write the rate itself to the block.
		/// </summary>
		private void EnableFile(object nameToken, EventArgs reasonCount)
		{
			foreach (var genericFunction in AllGenericFunctions)
			{
				genericFunction.RefreshHardware();
			}

			HideIcon();
		}


		/// <summary>
		/// Names are built from a prefix: "Ch1" gives "Ch1FiltIn", "Ch1HPFFrequency",
		/// "Ch1LPFFrequency" and so on. The fields must be assigned before the calls at the end,
		/// because those calls use lastUri, handlerCollection and childOptions without null checks.
		/// </summary>
		protected void CloneSelection(string nameToken)
		{
			StoreFunction(childOptions
							= new DynFiltersIn(nameToken + "FiltIn"
											 , Regularity
											 , Regular
											 , 0
											 , this));


			StoreFunction(lastUri
							= new SymbolConverter(nameToken + "HPFFrequency"
											 , Regularity
											 , Regular
											 , 0
											 , this));

			StoreFunction(handlerCollection
							= new DynSidechainFrequency(nameToken + "LPFFrequency"
											 , Regularity
											 , Regular
											 , 0
											 , this));

			// The key-solo function is stored with a yellow LED colour, unlike the others.
			StoreFunction(timerInstance
							= new PluginDictionary(nameToken      + "KeySolo"
											 , Regularity
											 , Regular
											 , 0
											 , this
											 , variablePosition
											 , null
											 , null
											 , false)
						, LedColourType.Yellow);

			// Pairs the KeySolo name with a MomentaryKeySolo name on the same regularity and
			// index. The instance is not kept in a field.
			new LatchToMomentarySwitch(nameToken + "KeySolo"
									 , Regularity
									 , Regular
									 , 0
									 , nameToken + "MomentaryKeySolo"
									 , true);

			// The high-pass curve serializer, index 1. ShowView fills it with coefficients.
			StoreAssignerFunction(syncObjectDisposed
								= new SymbolSerializer(nameToken + "FilterGraph"
												   , Regularity
												   , Regular
												   , previousColor, 1));

			// The low-pass curve serializer, index 2. ToggleView fills it with coefficients.
			StoreAssignerFunction(rootCancel
								= new SymbolSerializer(nameToken + "FilterGraph"
												   , Regularity
												   , Regular
												   , childCancel, 1));

			// Pushes the initial high-pass value, low-pass value and filter-in state, now that all
			// three functions exist.
			ShowView();

			ToggleView();
			FindDirectory();
		}

		/// <summary>
		/// Optional step. Until it runs, versionInstance stays null and JoinReference does nothing.
		/// </summary>
		protected void SearchLine(string nameToken)
		{
			StoreFunction(versionInstance = new DynExternalSidechainFunction(nameToken + "ExternalSidechain"
														 , Regularity
														 , Regular
														 , 0
														 , this));
		}

		public void JoinReference()
		{
			// Holds the same lock as every other write to the block, so writes from different
			// threads do not interleave.
			lock (cancelList)
			{
				if (CloneDrive != null && versionInstance != null)
				{
					CloneDrive.UseExternalSidechain(versionInstance.CurrentBoolValue.BoolValue);
				}
			}
		}

		public void FindDirectory()
		{
			lock (cancelList)
			{
				if (CloneDrive != null)
				{
					// The flag goes to the block under the lock. The display curves are switched
					// outside it, so they follow the flag even when no block is attached.
					var internalFiltIn = childOptions.CurrentBoolValue.BoolValue;
					CloneDrive.FiltIn = internalFiltIn;
					nameToken.TraceEvent(TraceEventType.Verbose, 0, "DynProcessingBlock.UpdateFiltIn() called for \"{0} {1}\". Written value {2}", Regularity, Regular, internalFiltIn);
				}
			}

			// Read again here because this runs whether or not a block exists.
			var currentBoolValue = childOptions.CurrentBoolValue.BoolValue;

			if (syncObjectDisposed != null)
			{
				syncObjectDisposed.EditPlugin(currentBoolValue, update: true);
			}

			if (rootCancel != null)
			{
				rootCancel.EditPlugin(currentBoolValue, update: true);
			}
		}

		public void ShowView()
		{
			lock (cancelList)
			{
				if (CloneDrive != null)
				{
					var currentRealValue = lastUri.CurrentRealValue.RealValue;
					// w0 = 2πf / fs. For example, 100 Hz at 48000 Hz gives 2π·100/48000 ≈ 0.01309
					// rad per sample.
					var internalHpfFreqW0 = 2d * Math.PI * currentRealValue / TestProcess();
					CloneDrive.HpfFreqW0 = internalHpfFreqW0;
					nameToken.TraceEvent(TraceEventType.Verbose, 0, "DynProcessingBlock.UpdateHPFFreq() called for \"{0} {1}\". Written value {2}", Regularity, Regular, internalHpfFreqW0);
				}
			}

			if (syncObjectDisposed != null)
			{
				var           currentRealValue = lastUri.CurrentRealValue.RealValue;
				// Second-order high-pass at the same frequency, with gain 0 and Q 0.7071. The
				// coefficients and the frequency go into slot 0 of the curve.
				BiquadCoeffs coeffs           = BiquadCoeffCalculator.GetCoeffs(new BiquadParams(BiquadMode.SecondOrderHpf, currentRealValue, 0.0, containerInstance));
				syncObjectDisposed.InsertBitmap(0, coeffs, currentRealValue);
			}
		}

		public void ToggleView()
		{
			lock (cancelList)
			{
				if (CloneDrive != null)
				{
					var currentRealValue = handlerCollection.CurrentRealValue.RealValue;
					// Same conversion as the high-pass. For example, 10000 Hz at 48000 Hz gives ≈
					// 1.309 rad per sample.
					var internalLpfFreqW0 = 2d * Math.PI * currentRealValue /
											TestProcess();
					CloneDrive.LpfFreqW0 = internalLpfFreqW0;
					nameToken.TraceEvent(TraceEventType.Verbose, 0, "DynProcessingBlock.UpdateLPFFreq() called for \"{0} {1}\". Written value {2}", Regularity, Regular, internalLpfFreqW0);
				}
			}

			if (rootCancel != null)
			{
				var           currentRealValue = handlerCollection.CurrentRealValue.RealValue;
				// Low-pass curve built the same way, then written to slot 0 of the second
				// serializer.
				BiquadCoeffs coeffs           = BiquadCoeffCalculator.GetCoeffs(new BiquadParams(BiquadMode.SecondOrderLpf, currentRealValue, 0.0, containerInstance));
				rootCancel.InsertBitmap(0, coeffs, currentRealValue);
			}
		}


		public override int NumOutputs => 2;

		public override int NumInputs => 2;


		/// <summary>
		/// Read from the settings on every call, so the result always reflects the current sample
		/// rate.
		/// </summary>
		protected double TestProcess() => SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetRate();

		/// <summary>
		/// Turns a time in milliseconds into a per-sample coefficient, 1 / (ms/1000 · fs), limited
		/// to 0..1. For example, 10 ms at 48000 Hz is 480 samples, giving ≈ 0.00208.
		/// </summary>
		protected double DisableForm(double nameToken)
			=> RangeLimitHelper.RangeLimit(1d / (nameToken / 1000d * TestProcess()),
													0.0,
													1.0);

		protected int DetachProject(double nameToken)
		{
			// Milliseconds to a whole number of samples. For example, 2.5 ms at 48000 Hz gives
			// 120. Math.Round defaults to round-half-to-even, and negative times end up as 0.
			var num = (int)Math.Round(nameToken / 1000d * TestProcess());
			return Math.Max(0, num);
		}

		public void HideIcon()
		{
			lock (cancelList)
			{
				// Only blocks that implement ISampleRateAwareProcess receive the rate. Other
				// blocks are skipped without a log line.
				if (CloneDrive is ISampleRateAwareProcess sampleRateAwareProcess)
				{
					var rate = TestProcess();
					sampleRateAwareProcess.SampleRate = rate;
					nameToken.TraceEvent(TraceEventType.Verbose
									 , 0
									 , "DynProcessingBlock.UpdateSampleRate() called for \"{0} {1}\". Written DSP value SampleRate={2}"
									 , Regularity
									 , Regular
									 , rate);
				}
			}
		}


		/// <summary>
		/// Stores the solo bus feed that OrderDeployment later uses, then refreshes the key-solo
		/// function if CloneSelection has created it.
		/// </summary>
		void GroupInfo.FormatPath(SoloBusToFeed nameToken)
		{
			lineToken = nameToken;

			if (timerInstance != null)
			{
				timerInstance.NavigateActivator();
			}
		}


		/// <summary>
		/// Uses the feed stored by FormatPath. Before the first FormatPath call, lineToken is still
		/// null when it is passed on.
		/// </summary>
		bool TeltanexHelper.OrderDeployment(AssignerRegularity nameToken, int reasonCount) => SoloFeedHelpers.FeedsSoloBus(lineToken, nameToken, reasonCount);

		/// <summary>
		/// Returns null when no block is attached. Otherwise it returns the block's output slot for
		/// index 1.
		/// </summary>
		int? TeltanexHelper.QuoteConfig()
		{
			int? num = null;

			lock (cancelList)
			{
				if (CloneDrive != null)
				{
					num = CloneDrive.GetOutputSlot(addressDisposed);
				}
			}

			return num;
		}

		/// <summary>
		/// The same key-solo refresh as FormatPath, but without changing the stored feed.
		/// </summary>
		void TeltanexHelper.AllocateBuilder()
		{
			if (timerInstance != null)
			{
				timerInstance.NavigateActivator();
			}
		}


		/// <summary>
		/// No component is supplied; always null.
		/// </summary>
		FormatComponent TeltanexHelper.CleanEditor => null;


		/// <summary>
		/// No panner gains are supplied; always null.
		/// </summary>
		IPannerGains TeltanexHelper.NavigateMemory() => null;
	}



	/// <summary>
	/// A real-valued time knob with a logarithmic scale and attack legends. The base constructor
	/// receives a shared start value of 1 together with 0.03 and 100.0. When the hardware is
	/// updated, it calls DeleteGroup on the ContextList.
	/// </summary>
	class ConfigService: RealGenericFunction
						  
						
	{
		#region Private Fields

		/// <summary>
		/// Static, so all instances share one event-args object holding 1.
		/// </summary>
		static readonly RealValueEventArgs windowCount = new RealValueEventArgs(1);

		readonly ContextList activeColor;

		#endregion Private Fields

		#region Public Constructors
			// ReSharper disable once PublicConstructorInNonPublicClass
		public ConfigService(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, ContextList activeNames)
			: base(windowCount,
				   0.03,
				   100.0)
		{
			activeColor = activeNames;
			// Wires up three parts: a knob assigner that displays time, snapshot storage on the
			// list's AutoSection, and relative master/slave grouping.
			SetFunctions(new KnobGenericAssignerFunction(nameToken
													   , reasonCount
													   , syncObjectLength
													   , activeKeywords
													   , DisplayAs.DisplayAsTime
													   , StandardLegends.DynAttackLegends
													   , this
													   , false
													   , ScaleType.Logarithmic
													   , double.NaN
													   , double.NaN
													   , 1)
					   , new OffsetRealSnapshotStorageGenericStorage(this,
																	 activeNames.AutoSection)
					   , new OffsetRelativeMasterSlaveGenericGrouping(this));
		}

		#endregion Public Constructors
		protected override void UpdateHardware() => activeColor.DeleteGroup();
	}

	/// <summary>
	/// A boolean switch labelled "Duck", starting false. It uses plain snapshot storage and link
	/// grouping, and calls BatchBuildDomain on update.
	/// </summary>
	class BuilderDictionary: BoolGenericFunction
						  
						
	{
		#region Private Fields

		static readonly BoolValueEventArgs windowCount = BoolValueEventArgs.False;

		/// <summary>
		/// A single-entry legend array, shown as the label of the switch.
		/// </summary>
		static readonly string[] nextUri = {"Duck"};

		readonly ContextList rootUserData;

		#endregion Private Fields

		#region Public Constructors
			// ReSharper disable once PublicConstructorInNonPublicClass
		public BuilderDictionary(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, ContextList activeNames)
			: base(windowCount, false)
		{
			SetFunctions(new SwitchGenericAssignerFunction(nameToken
														 , reasonCount
														 , syncObjectLength
														 , activeKeywords
														 , nextUri
														 , this),
						 new SnapshotStorageGenericStorage(this,
														   activeNames.AutoSection),
						 new LinkToMasterSlaveGenericGrouping(this));
			rootUserData = activeNames;
		}

		#endregion Public Constructors


		protected override void UpdateHardware() => rootUserData.BatchBuildDomain();
	}




	/// <summary>
	/// A boolean switch labelled "Exp", starting false. On update it calls CopyEditor on its
	/// ContextList.
	/// </summary>
	class XmlFileResolver: BoolGenericFunction
						  
						
	{
		#region Private Fields

		static readonly BoolValueEventArgs windowCount = BoolValueEventArgs.False;
		static readonly string[]           nextUri     = {"Exp"};

		readonly ContextList activeColor;

		#endregion Private Fields

		#region Public Constructors
			// ReSharper disable once PublicConstructorInNonPublicClass
		public XmlFileResolver(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, ContextList activeNames)
			: base(windowCount, false)
		{
			// The same switch, snapshot and link-grouping wiring as BuilderDictionary, differing
			// only in its legend.
			SetFunctions(new SwitchGenericAssignerFunction(nameToken
														 , reasonCount
														 , syncObjectLength
														 , activeKeywords
														 , nextUri
														 , this),
						 new SnapshotStorageGenericStorage(this,
														   activeNames.AutoSection),
						 new LinkToMasterSlaveGenericGrouping(this));
			activeColor = activeNames;
		}

		#endregion Public Constructors
		protected override void UpdateHardware() => activeColor.CopyEditor();
	}

	/// <summary>
	/// A hold-time knob on a logarithmic scale. The base constructor receives a start value of 0
	/// together with 0.0, 1000.0 and 1. On update it calls ShowPane.
	/// </summary>
	class StoreInfo: RealGenericFunction			   
						
	{
		#region Private Fields

		static readonly RealValueEventArgs windowCount = new RealValueEventArgs(0);

		readonly ContextList activeColor;

		#endregion Private Fields

		#region Public Constructors
			// ReSharper disable once PublicConstructorInNonPublicClass
		public StoreInfo(
							string nameToken
						  , AssignerRegularity   reasonCount
						  , int              syncObjectLength
						  , int              activeKeywords
						  , ContextList activeNames)
			: base(windowCount,
				   0.0,
				   1000.0,
				   1)
		{
			activeColor = activeNames;
			// Displays as time with the hold legends. Storage and grouping are offset-relative, as
			// in ConfigService.
			SetFunctions(new KnobGenericAssignerFunction(nameToken
													   , reasonCount
													   , syncObjectLength
													   , activeKeywords
													   , DisplayAs.DisplayAsTime
													   , StandardLegends.DynHoldLegends
													   , this
													   , false
													   , ScaleType.Logarithmic
													   , double.NaN
													   , double.NaN
													   , 1)
					   , new OffsetRealSnapshotStorageGenericStorage(this,
																	 activeNames.AutoSection)
					   , new OffsetRelativeMasterSlaveGenericGrouping(this));
		}

		#endregion Public Constructors


		protected override void UpdateHardware() => activeColor.ShowPane();
	}


	/// <summary>
	/// A knee knob on a linear scale, displayed as gain. The base constructor receives a start
	/// value of 0 together with 0 and 24.
	/// </summary>
	class OptionsSet: RealGenericFunction			   
						
	{
		#region Private Fields

		static readonly RealValueEventArgs windowCount = new RealValueEventArgs(0);

		readonly ContextList activeColor;

		#endregion Private Fields

		#region Public Constructors
			// ReSharper disable once PublicConstructorInNonPublicClass
		public OptionsSet(
							string            nameToken
						  , AssignerRegularity reasonCount
						  , int             syncObjectLength
						  , int             activeKeywords
						  , ContextList     activeNames)
			: base(windowCount,
				   0,
				   24)
		{
			activeColor = activeNames;
			SetFunctions(new KnobGenericAssignerFunction(nameToken
													   , reasonCount
													   , syncObjectLength
													   , activeKeywords
													   , DisplayAs.DisplayAsGain
													   , StandardLegends.DynKneeLegends
													   , this
													   , false
													   , ScaleType.Linear
													   , double.NaN
													   , double.NaN
													   , 1)
					   , new OffsetRealSnapshotStorageGenericStorage(this,
																	 activeNames.AutoSection)
					   , new OffsetRelativeMasterSlaveGenericGrouping(this));
		}

		#endregion Public Constructors


		/// <summary>
		/// When the hardware is updated, it calls BatchBuildReference on the stored list.
		/// </summary>
		protected override void UpdateHardware() => activeColor.BatchBuildReference();
	}

	/// <summary>
	/// A boolean switch using the peak-mode legends, starting false. On update it calls PublishIcon
	/// on its ContextList.
	/// </summary>
	class PathOptions: BoolGenericFunction
						  
						
	{
		#region Private Fields

		static readonly BoolValueEventArgs windowCount = BoolValueEventArgs.False;

		readonly ContextList activeColor;

		#endregion Private Fields

		#region Public Constructors
			// ReSharper disable once PublicConstructorInNonPublicClass
		public PathOptions(
							 string        nameToken
						   , AssignerRegularity reasonCount
						   , int         syncObjectLength
						   , int         activeKeywords
						   , ContextList activeNames
		)
			: base(windowCount, false)
		{
			// Uses shared standard legends rather than a private array; the storage and grouping
			// match the other switches.
			SetFunctions(new SwitchGenericAssignerFunction(nameToken
														 , reasonCount
														 , syncObjectLength
														 , activeKeywords
														 , StandardLegends.DynPeakModeLegends
														 , this),
						 new SnapshotStorageGenericStorage(this,
														   activeNames.AutoSection),
						 new LinkToMasterSlaveGenericGrouping(this));
			activeColor = activeNames;
		}

		#endregion Public Constructors


		protected override void UpdateHardware() => activeColor.PublishIcon();
	}
}
