/*
 * Builds the front-panel soft-key menu tree of per-path functions. The static constructor uses
 * option flags to choose which path kinds (regularities) are offered. GetFrontPanelSoftKeyBranch
 * walks those kinds under one lock. For each kind, UnregisterDrive first calls a builder delegate
 * with a null node to ask whether the kind qualifies, then calls it once per visible display
 * number to add that path's items. Branches that end up empty are dropped, and SetupMenu registers
 * both kind lists with PathLabelsMonitor, whose GetPathLabel supplies item captions.
 */
namespace ViewModel
{
	using System.Linq;

	using System.Collections.Generic;
	using System.Globalization;

	using PRIRORA.NetworkTypes;

	using PRIRORA.AssignerLib;
	using PRIRORA.DisplayUtils;
	using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
	using PRIRORA.UIConfig;
	using PRIRORA.ViewModel.MenuLists;
	using PRIRORA.UIFramework;
	using MiscAssignerArgs = PRIRORA.NetworkTypes.MiscAssignerArgs;

	internal sealed class ComponentRoutingMenuList : PathSettingsDatabaseEditor
	{
		/// <summary>
		/// Passed with the visible display numbers to FragmentNodeItems when a path-kind branch is
		/// finished.
		/// </summary>
		public const int variableHandle = 12;

		/// <summary>
		/// Kinds offered under Path Select in the live family: the four base lists in order,
		/// followed by the optional extras.
		/// </summary>
		private static readonly AssignerRegularity[] parentCaption;
		/// <summary>
		/// Kinds used for the Input Select and Talkback branches, and for the root branch outside
		/// the live family; talkback-channel kinds are included only when talkback inject is
		/// present.
		/// </summary>
		private static readonly AssignerRegularity[] currentTimer;

		static ComponentRoutingMenuList()
		{
			var presets = new List<AssignerRegularity>
							  {
								  AssignerRegularity.PerChan
							  };
			// Each base list gains its dry variant only when dry paths exist.
			if (Options.Options.HasDryPaths)
			{
				presets.Add(AssignerRegularity.PerDryChan);
			}

			var globals = new List<AssignerRegularity>
							  {
								  AssignerRegularity.PerSoloBus
							  };
			if (Options.Options.HasDryPaths)
			{
				globals.Add(AssignerRegularity.PerDryStem);
			}

			var options = new List<AssignerRegularity>
							  {
								  AssignerRegularity.PerTalkbackChan
							  };
			if (Options.Options.HasDryPaths)
			{
				options.Add(AssignerRegularity.PerDryAux);
			}

			var timeouts = new List<AssignerRegularity>
							   {
								   AssignerRegularity.PerIdentBus
							   };
			if (Options.Options.HasDryPaths)
			{
				timeouts.Add(AssignerRegularity.PerDryMaster);
			}

			// Example: with only HasDryPaths set, parentCaption becomes PerChan, PerDryChan,
			// PerSoloBus, PerDryStem, PerTalkbackChan, PerDryAux, PerIdentBus, PerDryMaster.
			var allHandlers = presets.ToList();
			allHandlers.AddRange(globals);
			allHandlers.AddRange(options);
			allHandlers.AddRange(timeouts);
			if (Options.Options.HasMatrices) 
			{
				allHandlers.Add(AssignerRegularity.PerMatrixChan);
			}
			if (Options.Options.HasTalkbackPaths) 
			{
				allHandlers.Add(AssignerRegularity.PerTalkbackChan);
			}
			if (Options.Options.HasSoloBussesAndChans)
			{
				allHandlers.Add(AssignerRegularity.PerSoloBus);
			}
			if (Options.Options.HasTrackBusPaths) 
			{
				allHandlers.Add(AssignerRegularity.PerTrackBus);
			}
			if (Options.Options.HasMixMinusPaths)
			{
				allHandlers.Add(AssignerRegularity.PerMixMinus);
			}

			parentCaption = allHandlers.ToArray();
			// Example: without dry paths but with talkback inject, this yields PerChan,
			// PerTalkbackChan; without talkback inject it is just PerChan.
			currentTimer = Options.Options.HasTalkbackInject ? presets.Concat(options).ToArray() : presets.ToArray();
		}

		/// <summary>
		/// Guards menu construction. UnregisterDrive takes this lock again while
		/// GetFrontPanelSoftKeyBranch already holds it, which works because a C# lock is reentrant
		/// on the same thread.
		/// </summary>
		private readonly object colorLength = new object();

		public ComponentRoutingMenuList()
		{
		}

		public void SetupMenu()
		{
			// Union merges the two lists without repeats, so a kind present in both is registered
			// once.
			PathLabelsMonitor.MonitorRegularities(parentCaption.Union(currentTimer));
		}

		/// <summary>
		/// Caption for one path: the label found by the regular number, or else the display number
		/// as invariant text. For example, display 3 mapping to regular 7 with no label gives "3".
		/// </summary>
		private string BuildRegistry(AssignerRegularity outputID, int firstLog, int timerHandle)
		{
			return PathLabelsMonitor.GetPathLabel(outputID, firstLog) 
				?? timerHandle.ToString(CultureInfo.InvariantCulture);
		}

		public MenuListNode GetFrontPanelSoftKeyBranch()
		{
			var stemAssociations = IncreaseAssembly("Path Functions");

			MenuListNode outputID = null;

			MenuListNode isEnabled = null;
			MenuListNode useKeyEditor = null;
			MenuListNode menuListNode = null;

			// In the live family the root gets three fixed sub-branches; otherwise the root itself
			// receives the per-path groups.
			if (Options.Options.IsLiveFamily)
			{
				isEnabled = IncreaseAssembly("Input Select");
				stemAssociations.AddChild(isEnabled);
				useKeyEditor = IncreaseAssembly("Talkback");
				stemAssociations.AddChild(useKeyEditor);
				menuListNode = IncreaseAssembly("Path Select");
				stemAssociations.AddChild(menuListNode);
			}
			else
			{
				outputID = stemAssociations;
			}

			lock (colorLength)
			{
				if (Options.Options.IsLiveFamily)
				{
					RemoveSolution(isEnabled, currentTimer, ReduceMenu);
					RemoveSolution(useKeyEditor, currentTimer, RebuildStream);
				}
				else
				{
					RemoveSolution(outputID, currentTimer, AttachPartition);
				}

				// Only set in the live family, so Path Select is built only there, and from the
				// wider parentCaption list.
				if (menuListNode != null)
				{
					RemoveSolution(menuListNode, parentCaption, RebuildPane);
				}

				return stemAssociations;
			}
		}

		/// <summary>
		/// Builds one branch per kind and attaches it only when it is non-null with children, so
		/// unsupported kinds and kinds with no visible paths leave no empty entry.
		/// </summary>
		private void RemoveSolution(MenuListNode outputID, AssignerRegularity[] firstLog, BuilderSetDatabaseEditor timerHandle)
		{
			foreach (var metaMap in firstLog)
			{
				var totalMap = UnregisterDrive(metaMap, timerHandle);
				if (totalMap != null && totalMap.ReadOnlyChildren.Count > 0)
				{
					outputID.AddChild(totalMap);
				}
			}
		}

		private MenuListNode UnregisterDrive(AssignerRegularity outputID, BuilderSetDatabaseEditor firstLog)
		{
			lock (colorLength)
			{
				// Probe call with a null node: builders check the kind's capability and add
				// nothing when there is no node. A false result means the kind is skipped
				// entirely.
				if (!firstLog(null, outputID, 0, null))
				{
					return null;
				}

				var branchHash = IncreaseAssembly(outputID.LongLabel());
				var partitionGroup = PathNumMapViewer.TheViewer.GetDisplayToRegular(outputID);

				var initialMetas = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(outputID);
				var pairMetas = initialMetas.Count;
				// Display numbers are 1-based here but indexed from 0; only the visible ones are
				// walked, so hidden paths get no entry.
				for (var partition = 1; partition <= pairMetas; partition++)
				{
					var metamodelCaption = initialMetas[partition - 1];
					// Builders receive the regular number rather than the display number, so the
					// menu items address the underlying path.
					var prototypeSystem = partitionGroup[metamodelCaption];

					var subtypeCaptions = BuildRegistry(outputID, prototypeSystem, metamodelCaption);

					firstLog(branchHash, outputID, prototypeSystem, subtypeCaptions);
				}

				// Returns the result of FragmentNodeItems over the visible numbers, not branchHash
				// itself; RemoveSolution checks that result's children.
				return branchHash.FragmentNodeItems(initialMetas, variableHandle);
			}
		}


		/// <summary>
		/// Builder for the non-live root. When the kind has tone/ident/talkback inject, each path
		/// gets a group named after its caption holding Talkback, Ident and Tone items on the audio
		/// server.
		/// </summary>
		private bool AttachPartition(MenuListNode outputID, AssignerRegularity firstLog, int timerHandle, string namesInstance)
		{
			if (!firstLog.HasToneIdTbInject())
			{
				return false;
			}

			if (outputID != null)
			{
				var combinationGroup = IncreaseAssembly(namesInstance);

				var talkbackItem = new MiscAssignerArgs.SoftKeyFunctionMenuItem("Talkback", "Momentary.Talkback", firstLog, timerHandle, 0, AssignerFunctionLocation.AudioServer, true, namesInstance, null, null);
				combinationGroup.AddChild(new FunctionMenuListNode(talkbackItem));

				var identItem = new MiscAssignerArgs.SoftKeyFunctionMenuItem("Ident", "Ident", firstLog, timerHandle, 0, AssignerFunctionLocation.AudioServer, true, namesInstance, null, null);
				combinationGroup.AddChild(new FunctionMenuListNode(identItem));

				var toneItem = new MiscAssignerArgs.SoftKeyFunctionMenuItem("Tone", "Tone", firstLog, timerHandle, 0, AssignerFunctionLocation.AudioServer, true, namesInstance, null, null);
				combinationGroup.AddChild(new FunctionMenuListNode(toneItem));

				outputID.AddChild(combinationGroup);
			}

			return true;
		}

		/// <summary>
		/// Input Select builder: requires intercancelling A/B inputs and gives each path a group
		/// with Input A, Input B and Input B Toggle items.
		/// </summary>
		private bool ReduceMenu(MenuListNode outputID, AssignerRegularity firstLog, int timerHandle, string namesInstance)
		{
			if (!firstLog.HasIntercancellingABInputs())
			{
				return false;
			}

			if (outputID != null)
			{
				var combinationGroup = IncreaseAssembly(namesInstance);

				var inputAItem = new MiscAssignerArgs.SoftKeyFunctionMenuItem("Input A", "PressHold.SourceAIn", firstLog, timerHandle, 0, AssignerFunctionLocation.AudioServer, true, namesInstance, null, null);
				combinationGroup.AddChild(new FunctionMenuListNode(inputAItem));

				var inputBItem = new MiscAssignerArgs.SoftKeyFunctionMenuItem("Input B", "PressHold.SourceBIn", firstLog, timerHandle, 0, AssignerFunctionLocation.AudioServer, true, namesInstance, null, null);
				combinationGroup.AddChild(new FunctionMenuListNode(inputBItem));

				var inputBToggleItem = new MiscAssignerArgs.SoftKeyFunctionMenuItem("Input B Toggle", "PressHold.SourceBInToggle", firstLog, timerHandle, 0, AssignerFunctionLocation.AudioServer, true, namesInstance, null, null);
				combinationGroup.AddChild(new FunctionMenuListNode(inputBToggleItem));

				outputID.AddChild(combinationGroup);
			}

			return true;
		}

		/// <summary>
		/// Talkback builder: requires talkback inject and adds one item per path straight to the
		/// kind branch, with no per-path group.
		/// </summary>
		private bool RebuildStream(MenuListNode outputID, AssignerRegularity firstLog, int timerHandle, string namesInstance)
		{
			if (!firstLog.HasTalkbackInject())
			{
				return false;
			}

			if (outputID != null)
			{
				var inputAItem = new MiscAssignerArgs.SoftKeyFunctionMenuItem(namesInstance, "MomentaryTalkbackSwitch", firstLog, timerHandle, 0, AssignerFunctionLocation.AudioServer, true, namesInstance, null, "TB IN");
				outputID.AddChild(new FunctionMenuListNode(inputAItem));
			}

			return true;
		}

		/// <summary>
		/// Path Select builder: accepts every kind, so only the number of visible paths decides
		/// whether a branch survives; it adds one Select item per path.
		/// </summary>
		private bool RebuildPane(MenuListNode outputID, AssignerRegularity firstLog, int timerHandle, string namesInstance)
		{
			if (outputID != null)
			{
				var combinationGroup = new MiscAssignerArgs.SoftKeyFunctionMenuItem(namesInstance, "Follow.IsMasterSelectedPath", firstLog, timerHandle, 0, AssignerFunctionLocation.AudioServer, true, namesInstance, null, "Select");
				outputID.AddChild(new FunctionMenuListNode(combinationGroup));
			}

			return true;
		}

		/// <summary>
		/// Builder contract: with a null parentNode it only reports whether the regularity
		/// qualifies; with a node it adds that path's items, and its return value is ignored.
		/// </summary>
		private delegate bool BuilderSetDatabaseEditor(MenuListNode parentNode, AssignerRegularity regularity, int regular, string pathLabel);
	}
}
