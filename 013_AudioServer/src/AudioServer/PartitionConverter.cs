/*
 * Keeps tone, ident, talkback and path-input tone inhibit applied for one setting block.
 * Construction builds one ConditionFactory for each of three transmission modes, stores them in a
 * DeviceProvider and subscribes to four inhibit functions on each factory. Once OpenAction links a
 * system, a change event from any function, or the system's nameSet event, sends the matching
 * state through a static ReferenceLoader. That loader's callback finds the processing block on a
 * path and sets its flag. The aux path set used for path-input tone is static, so all instances
 * share it.
 */
namespace AudioServer
{
	using System;
	using System.Collections.Generic;
	using PRIRORA.AudioServer.PathLib;
	using PRIRORA.AudioServer.PathLib.HardwareAbstraction;
	using PRIRORA.NetworkTypes;
	using PRIRORA.Severity;
	using PRIRORA.Utils;

	/// <summary>
	/// Handles tone inhibit for a setting block.
	/// </summary>
	internal class PartitionConverter
	{
		protected static readonly SeverityTraceSource currentTimer = new SeverityTraceSource("TransmissionModeSettingsHandler");

		private static HashSet<PRIRORA.AudioServer.PathLib.Path> pathAvailable;
		/// <summary>
		/// The aux input and output regularities whose paths are collected into the shared set that
		/// path-input tone inhibit targets.
		/// </summary>
		private static readonly AssignerRegularity[] userDataHeader = new AssignerRegularity[] { AssignerRegularity.PathInputNormalAux, AssignerRegularity.PathInput1Aux, AssignerRegularity.PathOutputNormalAux, AssignerRegularity.PathOutput1Aux };

		private DeviceProvider previousName;
		private SolutionOptions previousSession;

		/// <summary>
		/// Each loader pairs a name string with one of the static apply methods below, each of
		/// which takes a path and an on/off flag.
		/// </summary>
		private static readonly ReferenceLoader managerSet = new ReferenceLoader(ReduceProject, "PathLiveBusToneInhibit");
		private static readonly ReferenceLoader queryCount = new ReferenceLoader(SaveMenu, "PathLiveBusIdentInhibit");
		private static readonly ReferenceLoader rootSession = new ReferenceLoader(SplitContext, "PathLiveBusTalkbackInhibit");
		private static readonly ReferenceLoader firstVersion = new ReferenceLoader(PublishPath, "PathLivePathInputToneInhibit");

		/// <summary>
		/// The chained constructor runs first, so the three factories exist before the shared path
		/// set is built; only the first instance created through this constructor fills the set.
		/// </summary>
		public PartitionConverter(AssignerRegularity lockCache, int lastLog) : this(lockCache, lastLog, (transmissionType, regularity, index) => new ConditionFactory(transmissionType, regularity, index, AutoSection.ProcessingStateBus))
		{
			if (pathAvailable == null)
			{
				pathAvailable = ClearImage();
			}
		}

		protected PartitionConverter(AssignerRegularity lockCache, int lastLog, Func<TransmissionMode, AssignerRegularity, int, ConditionFactory> userDataMap)
		{
			SettingSwitcher = new DeviceProvider(lockCache, lastLog);

			// Three modes give three factories, each with four event subscriptions, twelve in all.
			foreach (TransmissionMode transmissionType in AttachComponent)
			{
				ConditionFactory solution = userDataMap(transmissionType, lockCache, lastLog);

				SettingSwitcher.CopyBuilder(solution);
				SelectAssistant(solution);
			}
		}

		protected IEnumerable<TransmissionMode> AttachComponent
		{
			get
			{
				yield return TransmissionMode.CuePFL;
				yield return TransmissionMode.CueIsolatedPFL;
				yield return TransmissionMode.SoloMono;
			}
		}

		protected DeviceProvider SettingSwitcher
		{
			get
			{
				return previousName;
			}

			private set
			{
				previousName = value;
			}
		}

		/// <summary>
		/// The four state queries below read whichever factory the provider returns here.
		/// </summary>
		protected ConditionFactory CheckGroup
		{
			get
			{
				return SettingSwitcher.RegisterTreeNode();
			}
		}

		/// <summary>
		/// For each aux regularity, collects the path at every index that AllRegulars yields; the
		/// HashSet keeps one copy of a path returned more than once.
		/// </summary>
		private HashSet<PRIRORA.AudioServer.PathLib.Path> ClearImage()
		{
			var processedPaths = new HashSet<PRIRORA.AudioServer.PathLib.Path>();
			foreach (var regularity in userDataHeader)
			{
				foreach (var index in AssignerRegularityHelper.AllRegulars(regularity))
				{
					PRIRORA.AudioServer.PathLib.Path path = StubService.DisconnectPackage.FindPath(regularity, index);
					processedPaths.Add(path);
				}
			}
			return processedPaths;
		}

		private void SelectAssistant(ConditionFactory lockCache)
		{
			lockCache.BusToneInhibitFunction.rootContainer += new EventHandler(DetachCondition);
			lockCache.BusIdentInhibitFunction.rootContainer += new EventHandler(HideTemplate);
			lockCache.BusTalkbackInhibitFunction.rootContainer += new EventHandler(TestToolbox);
			lockCache.PathInputToneInhibitFunction.rootContainer += new EventHandler(OpenDatabase);
		}

		/// <summary>
		/// Only the first call links a system: it hands the system to every factory and subscribes
		/// SearchPath to nameSet. Later calls are traced as errors and change nothing.
		/// </summary>
		public void OpenAction(SolutionOptions lockCache)
		{
			if (previousSession == null)
			{
				previousSession = lockCache;

				foreach (ConditionFactory solution in SettingSwitcher.AttachWindow)
				{
					solution.ListTeltanex(lockCache);
				}

				lockCache.nameSet += new EventHandler(SearchPath);
			}
			else
			{
				currentTimer.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Request to register PathLive system but one is already registered.");
			}
		}

		private bool CleanDrive()
		{
			return CheckGroup.BusToneInhibitFunction.SearchNetwork;
		}

		private bool TestEmulator()
		{
			return CheckGroup.BusIdentInhibitFunction.SearchNetwork;
		}

		private bool DeletePane()
		{
			return CheckGroup.BusTalkbackInhibitFunction.SearchNetwork;
		}

		private bool InsertGroup()
		{
			return CheckGroup.PathInputToneInhibitFunction.SearchNetwork;
		}

		/// <summary>
		/// On nameSet, re-applies only the tone, ident and talkback inhibits that are currently
		/// active. Path-input tone is not re-applied here.
		/// </summary>
		private void SearchPath(object lockCache, EventArgs lastLog)
		{
			if (CleanDrive())
			{
				UncheckView();
			}

			if (TestEmulator())
			{
				PublishEditor();
			}

			if (DeletePane())
			{
				ExtractDomain();
			}
		}

		/// <summary>
		/// Each function's change event drives only its own apply step, whether the function is now
		/// on or off.
		/// </summary>
		private void DetachCondition(object lockCache, EventArgs lastLog)
		{
			UncheckView();
		}

		private void HideTemplate(object lockCache, EventArgs lastLog)
		{
			PublishEditor();
		}

		private void TestToolbox(object lockCache, EventArgs lastLog)
		{
			ExtractDomain();
		}

		private void OpenDatabase(object lockCache, EventArgs lastLog)
		{
			OrderPath();
		}

		/// <summary>
		/// While linked, gives the loader the system's UpdateProject when the function is active
		/// and null when it is not; without a link it only traces an error.
		/// </summary>
		private void UncheckView()
		{
			if (previousSession != null)
			{
				managerSet.OpenCondition(this, CleanDrive() ? previousSession.UpdateProject : null);
			}
			else
			{
				currentTimer.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Can't update bus tone inhibit as setting block doesn't have linked PathLive system.");
			}
		}

		private void PublishEditor()
		{
			if (previousSession != null)
			{
				queryCount.OpenCondition(this, TestEmulator() ? previousSession.UpdateProject : null);
			}
			else
			{
				currentTimer.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Can't update bus ident inhibit as setting block doesn't have linked PathLive system.");
			}
		}

		private void ExtractDomain()
		{
			if (previousSession != null)
			{
				rootSession.OpenCondition(this, DeletePane() ? previousSession.UpdateProject : null);
			}
			else
			{
				currentTimer.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Can't update bus talkback inhibit as setting block doesn't have linked PathLive system.");
			}
		}

		/// <summary>
		/// Follows the same pattern as the bus steps, but passes the static aux path set instead of
		/// UpdateProject.
		/// </summary>
		private void OrderPath()
		{
			if (previousSession != null)
			{
				firstVersion.OpenCondition(this, InsertGroup() ? pathAvailable : null);
			}
			else
			{
				currentTimer.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Can't update bus tone inhibit as setting block doesn't have linked PathLive system.");
			}
		}

		/// <summary>
		/// Looks up the tone/ident/talkback inject block on the path; if the block is missing or is
		/// not a TemplateDictionary, it only traces an error. ReduceProject, SaveMenu and
		/// SplitContext differ only in which setter they call.
		/// </summary>
		private static void ReduceProject(PRIRORA.AudioServer.PathLib.Path lockCache, bool lastLog)
		{
			var processingChange = lockCache.GetProcessingBlock(Path.ProcessingBlockType.ToneIdTbInjectBlock);
			var toneBlock = processingChange as TemplateDictionary;
			if (toneBlock != null)
			{
				toneBlock.SortOutline(lastLog);
				return;
			}
			currentTimer.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ApplyBusToneInhibit Failed to find ToneIdTbProcessingBlock for {0}.", lockCache);
		}

		private static void SaveMenu(PRIRORA.AudioServer.PathLib.Path lockCache, bool lastLog)
		{
			var processingChange = lockCache.GetProcessingBlock(Path.ProcessingBlockType.ToneIdTbInjectBlock);
			var toneBlock = processingChange as TemplateDictionary;
			if (toneBlock != null)
			{
				toneBlock.DisposeContext(lastLog);
				return;
			}
			currentTimer.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ApplyBusIdentInhibit Failed to find ToneIdTbProcessingBlock for {0}.", lockCache);
		}

		private static void SplitContext(PRIRORA.AudioServer.PathLib.Path lockCache, bool lastLog)
		{
			var processingChange = lockCache.GetProcessingBlock(Path.ProcessingBlockType.ToneIdTbInjectBlock);
			var toneBlock = processingChange as TemplateDictionary;
			if (toneBlock != null)
			{
				toneBlock.RegisterTextFile(lastLog);
				return;
			}
			currentTimer.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ApplyBusTalkbackInhibit Failed to find ToneIdTbProcessingBlock for {0}.", lockCache);
		}

		private static void PublishPath(PRIRORA.AudioServer.PathLib.Path lockCache, bool lastLog)
		{
			// The null-conditional chain sends two cases to the error trace: a path that is not a
			// DatabaseLayout, and one whose block is not a StubQueue.
			var inputBlock = (lockCache as DatabaseLayout)?.ProcessDirectory() as StubQueue;
			if (inputBlock != null)
			{
				inputBlock.FreeSolution.BuildQueue(lastLog);
				return;
			}
			currentTimer.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ApplyPathInputToneInhibit Failed to find IAppliesInputTone Input Block for {0}.", lockCache);
		}
	}
}
