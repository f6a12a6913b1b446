/*
 * Builds the "Console Functions" menu tree of assignable functions and keeps a "Fire Scene" branch
 * built from the cue list. QuoteTreeNode creates a new tree on every call and adds its sections in
 * a fixed order, including several only when the matching Options flag is set. OrderDomain
 * rebuilds the Fire Scene branch whenever it receives a cue list and stores it in fireSceneRoot.
 * QuoteTreeNode attaches whatever branch is stored at that moment, so a scene list appears only
 * once OrderDomain has run. Both methods touch fireSceneRoot only under syncRoot.
 */
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using System;
using System.Linq;

namespace ViewModel
{
   internal class GroupDictionaryReferenceToken : ConditionEditorReferenceToken
   {
      /// <summary>
      /// Number of scenes per sub-menu in the Fire Scene branch; OrderDomain pages the cue list in
      /// blocks of this size.
      /// </summary>
      public const int childTimer = 12;
      /// <summary>
      /// Null until OrderDomain has run; OrderDomain replaces it with a complete new branch rather
      /// than editing the stored one.
      /// </summary>
      private MenuListNode fireSceneRoot;
      private readonly object syncRoot = new object();
      /// <summary>
      /// The three FunctionId fields hold the name, scope and indices that the Create*Node helpers
      /// pass into their menu items.
      /// </summary>
      private readonly FunctionId surfaceLockFunction = new FunctionId("SurfaceLockSwitch", AssignerRegularity.Global, 0, 0);
      private readonly FunctionId showfileSaveFunction = new FunctionId("ShowfileSaveSwitch", AssignerRegularity.PerformanceSetup, 0, 0);
      private readonly FunctionId clearQueryFunction = new FunctionId("QueryManager.ClearQuery", AssignerRegularity.Global, 0, 0);

      public GroupDictionaryReferenceToken()
      {

      }

      /// <summary>
      /// Registers TalkbackGroups for path-label monitoring when talkback groups are present; this
      /// is the same regularity whose labels QuoteTreeNode reads for the Talkback Groups entries.
      /// </summary>
      public void ToggleClient()
      {
         if (Options.Options.HasTalkbackGroups)
            PathLabelsMonitor.MonitorRegularities(new[] { AssignerRegularity.TalkbackGroups });
      }

      internal MenuListNode QuoteTreeNode()
      {
         // The branches created in this method are new on each call; the stored Fire Scene branch
         // is attached as it is.
         MenuListNode result = SaveIcon("Console Functions");

         // --- Solo
         MenuListNode soloSetup = SaveIcon("Solo Setup");

         soloSetup.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("SIP", "SoloInPlaceEnable", AssignerRegularity.PerformanceSetup, 0, 0, AssignerFunctionLocation.Miscellaneous, false)));
         // Additive Solo A and B differ only in the SoloGroups regular, 1 and 2.
         soloSetup.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Additive Solo A", "AdditiveSolo", AssignerRegularity.SoloGroups, 1, 0, AssignerFunctionLocation.Miscellaneous, false)));
         soloSetup.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Additive Solo B", "AdditiveSolo", AssignerRegularity.SoloGroups, 2, 0, AssignerFunctionLocation.Miscellaneous, false)));

         foreach (int reg in AssignerRegularityHelper.AllRegulars(AssignerRegularity.SoloGroups))
         {
            // Maps the regular to a letter: 1 gives 'A', 2 gives 'B', and 27 wraps back to 'A'
            // through the modulo 26.
            char groupLetter = (char)('A' + (ushort)((reg - 1) % 26));
            string groupLetterString = "Solo " + groupLetter;
            MenuListNode soloFeedPoint = SaveIcon(groupLetterString + " Default Feed Point");
            {
               // Each feed point item name is this prefix plus a suffix, such as
               // MainSoloFeedPreFader, and every item shares the group's regular and its "Solo X"
               // label.
               string prefix = "MainSoloFeed";
               soloFeedPoint.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("None", prefix + "None", AssignerRegularity.SoloGroups, reg, 0, AssignerFunctionLocation.Miscellaneous, false, groupLetterString)));
               soloFeedPoint.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Pre Fader", prefix + "PreFader", AssignerRegularity.SoloGroups, reg, 0, AssignerFunctionLocation.Miscellaneous, false, groupLetterString)));
               soloFeedPoint.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Post All", prefix + "PostAll", AssignerRegularity.SoloGroups, reg, 0, AssignerFunctionLocation.Miscellaneous, false, groupLetterString)));
               soloFeedPoint.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Toggle Pre/Post", prefix + "TogglePostAll", AssignerRegularity.SoloGroups, reg, 0, AssignerFunctionLocation.Miscellaneous, false, groupLetterString)));
            }
            soloSetup.AddChild(soloFeedPoint);
         }
         result.AddChild(soloSetup);

         // --- Tile Setup
         MenuListNode tileSetup = SaveIcon("Tile Setup");

         tileSetup.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Screen Follow Select", "ScreenFollowSelectMode", AssignerRegularity.Global)));
         tileSetup.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Link Channel Control Tile", "FocusLockMode", AssignerRegularity.Global)));
         tileSetup.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Query To Focus Fader", "ShowQueryOnFocusFader", AssignerRegularity.Global)));
         tileSetup.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Lock To User Keys", "KeypadLockMode", AssignerRegularity.Global)));
         MenuListNode pathLabelLcd = SaveIcon("Path Label LCD");
         pathLabelLcd.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Show Info", "LcdShowTypeInfoSwitch", AssignerRegularity.Global)));
         pathLabelLcd.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Show Solo", "LcdShowTypeSoloSwitch", AssignerRegularity.Global)));

         tileSetup.AddChild(pathLabelLcd);

         result.AddChild(tileSetup);

         // --- Channel View Options
         if (Options.Options.HasKvmCard)
         {
            // Present only when the KVM card option is set.
            MenuListNode channelViewOptions = SaveIcon("Channel View Options");

            channelViewOptions.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Anchor Channel View", "AnchorChannelViewFunction", AssignerRegularity.Global)));

            result.AddChild(channelViewOptions);
         }

         // --- Follow setup
         MenuListNode followSetup = SaveIcon("Follow Setup");

         followSetup.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Follow Mode On/Off", "SwitchFollowingActive", AssignerRegularity.Global)));
         result.AddChild(followSetup);

         // --- External Screen
         MenuListNode externalScreen = SaveIcon("External Screen");

         // Live-family consoles use SelectOverview and SelectAutomation, other consoles the names
         // ending in Screen; the menu text is the same for both.
         externalScreen.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Overview",
            (Options.Options.IsLiveFamily ? "SelectOverview" : "SelectOverviewScreen"),
            AssignerRegularity.PerformanceSetup)));

         externalScreen.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Automation",
            (Options.Options.IsLiveFamily ? "SelectAutomation" : "SelectAutomationScreen"),
            AssignerRegularity.PerformanceSetup)));

         result.AddChild(externalScreen);

         // --- Publish
         result.AddChild(SymbolContextReferenceToken.PublishControl());

         // --- Toolbar ---
         result.AddChild(CreateSurfaceLockNode());

         {
            // --- Effects
            {
               MenuListNode tempoTapLink = SaveIcon("Tempo Link");
               // Inclusive loop over the PerformanceMetering range with one Tap Tempo item per
               // rack; a Min of 1 and a Max of 4 would give Rack 1 to Rack 4.
               for (int i = AssignerRegularityHelper.Min(AssignerRegularity.PerformanceMetering); i <= AssignerRegularityHelper.Max(AssignerRegularity.PerformanceMetering); ++i)
               {
                  tempoTapLink.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Rack " + i + " Tap Tempo", "TapTempoFunction.TempoDelay", AssignerRegularity.PerformanceMetering, i)));
               }
               MenuListNode effects = SaveIcon("Effects");
               effects.AddChild(tempoTapLink);

               // --- Loudness Meters ---
               if (Options.Options.HasLoudnessMeters)
               {
                  MenuListNode loudnessMeterRoot = SaveIcon("Loudness Meters");

                  // Each token pairs the displayed text with the function name; all three items
                  // share PerformanceSetup scope and the "Loudness Meters" label.
                  foreach (WindowReferenceToken<string, string> t in new WindowReferenceToken<string, string>[]{
                  new WindowReferenceToken<string, string>("Global Start", "LoudnessMeterGlobalStart"),
                  new WindowReferenceToken<string, string>("Global Stop", "LoudnessMeterGlobalStop"),
                  new WindowReferenceToken<string, string>("Global Reset", "LoudnessMeterGlobalReset.PressHold")})
                  {
                     loudnessMeterRoot.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                        t.DisplayName, t.FnName, AssignerRegularity.PerformanceSetup, 0, 0,
                        AssignerFunctionLocation.Miscellaneous, false, "Loudness Meters")));
                  }
                  effects.AddChild(loudnessMeterRoot);
               }
               result.AddChild(effects);
            }
            // --- Automation ---
            MenuListNode automation = SaveIcon("Automation");
            result.AddChild(automation);

            // --- Scene Fire Root ---
            MenuListNode currentFireSceneRoot;
            // Copies the reference under the lock so a concurrent OrderDomain cannot swap it
            // between the null check and AddChild. When no cue list has arrived yet, the
            // Automation branch has no Fire Scene entry.
            lock (syncRoot) { currentFireSceneRoot = fireSceneRoot; }
            if (currentFireSceneRoot != null) { automation.AddChild(currentFireSceneRoot); }
            automation.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Scene Name", "RenameScene", AssignerRegularity.PerformanceSetup)));
            automation.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Group Mode", "Cue Navigator Group Mode", AssignerRegularity.PerformanceSetup, 0, 0, AssignerFunctionLocation.Miscellaneous, false)));
            // --- Showfile
            MenuListNode showfile = SaveIcon("Showfile");
            result.AddChild(showfile);

            showfile.AddChild(CreateShowfileSaveNode());
            showfile.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Save As", "ShowfileSaveAs", AssignerRegularity.PerformanceSetup)));

            // --- Channel Name ---
            if (Options.Options.HasChannelNameOptionSetting)
            {
               MenuListNode channelNames = SaveIcon("Channel Name");
               result.AddChild(channelNames);

               // Follows the helper's priority order and skips None, so None gets no menu item;
               // each item carries the option's description.
               foreach (ChannelNameOption channelNameOption in ChannelNameOptionHelper.PriorityOrder)
               {
                  if (ChannelNameOption.None == channelNameOption)
                     continue;
                  string name = ChannelNameOptionHelper.GetSoftKeyFunctionMenuItemName(channelNameOption);
                  string functionName = ChannelNameOptionHelper.GetSettingFunctionName(channelNameOption);
                  channelNames.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(name, functionName, AssignerRegularity.Global, 0, 0,
                      AssignerFunctionLocation.Miscellaneous, false, null, channelNameOption.ToDescription())));
               }
            }
            // Both mute safe items go straight into the top level, not into a sub-branch.
            if (Options.Options.HasMuteSafe)
            {
               result.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Auto Mute Safe", "AutoMuteSafe", AssignerRegularity.PerformanceSetup, 0, 0, AssignerFunctionLocation.Miscellaneous, false)));
               result.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Temporary Auto Mute Safe", "TempAutoMuteSafe", AssignerRegularity.PerformanceSetup, 0, 0, AssignerFunctionLocation.Miscellaneous, false)));
            }
         }

         // Added outside the grouped block, so it always follows the Showfile entries and the
         // optional Channel Name and Mute Safe entries.
         result.AddChild(CreateClearQueryNode());
         if (Options.Options.HasSignalSwitchers)
         {
            result.AddChild(VectorCollectionReferenceToken.RebuildFunction());
         }
         // Either the redundant DSP option or the backup audio server option is enough to add this
         // entry.
         if (Options.Options.SupportsRedundantDsp
            || Options.Options.SupportsBackupAudioServer)
         {
            result.AddChild(IconSerializerReferenceToken.RebuildFunction());
         }

         if (Options.Options.HasTalkbackGroups)
         {
            MenuListNode tbGroupRootNode = SaveIcon("Talkback Groups");
            foreach (int regularNumeric in AssignerRegularityHelper.AllRegulars(AssignerRegularity.TalkbackGroups))
            {
               // Falls back to a name such as "Group 3" when no path label is known for the group.
               // The name is used both in the item text and as its label.
               string groupName = PathLabelsMonitor.GetPathLabel(AssignerRegularity.TalkbackGroups, regularNumeric)
                  ?? string.Format("Group {0}", regularNumeric);
               tbGroupRootNode.AddChild(new FunctionMenuListNode(
                  new SoftKeyFunctionMenuItem(groupName + " IN",
                     "Momentary.TalkbackGroupIn", AssignerRegularity.TalkbackGroups, regularNumeric,
                     0, AssignerFunctionLocation.Miscellaneous, true, groupName, null, "TB IN")));
            }
            result.AddChild(tbGroupRootNode);
         }

         return result;
      }
      private MenuListNode CreateSurfaceLockNode()
      {
         return new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Surface Lock", surfaceLockFunction.Name, surfaceLockFunction.Regularity, surfaceLockFunction.Regular, surfaceLockFunction.Index));
      }
      private MenuListNode CreateClearQueryNode()
      {
         return new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Clear Query", clearQueryFunction.Name, clearQueryFunction.Regularity, clearQueryFunction.Regular, clearQueryFunction.Index));
      }
      private MenuListNode CreateShowfileSaveNode()
      {
         return new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Save", showfileSaveFunction.Name, showfileSaveFunction.Regularity, showfileSaveFunction.Regular, showfileSaveFunction.Index));
      }
      /// <summary>
      /// Rebuilds the Fire Scene branch from cueArgs.CueList, splitting the scenes into sub-menus
      /// of childTimer entries. For 30 cues the outer loop runs with i = 0, 12 and 24, giving
      /// groups labelled 1-12, 13-24 and 25-36; low caps the last group at 30, so it holds scenes
      /// 25 to 30. An empty list gives an empty but non-null Fire Scene branch. The new branch is
      /// built completely before it is stored, all under syncRoot.
      /// </summary>
      public void OrderDomain(CueNavigatorValueEventArgs cueArgs)
      {
         lock (syncRoot)
         {
            // --- Fire Scene
            MenuListNode newFireSceneRoot = SaveIcon("Fire Scene");
            for (int i = 0; i < cueArgs.CueList.Count; i += childTimer)
            {
               int groupEnd = i + childTimer;
               int groupStart = i + 1;
               // low is the smaller of groupEnd and Count, which is the last 1-based scene number
               // in this group.
               int low = cueArgs.CueList.Count > groupEnd ? groupEnd : cueArgs.CueList.Count;

               MenuListNode groupNode = SaveIcon(groupStart + "-" + groupEnd);

               for (int child = groupStart; child <= low; child++)
               {
                  // child is 1-based, so 1 is subtracted when indexing the list.
                  string sceneName = cueArgs.CueList[child - 1].SceneName;

                  string displayName = child + ":" + sceneName;

                  // Each scene item shows "number:name", uses the cue's RoutingId as its regular
                  // and is placed as a SoftKey function.
                  groupNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(displayName, "FireScene", AssignerRegularity.SceneNamesNoAutomix, cueArgs.CueList[child - 1].RoutingId, 0, AssignerFunctionLocation.SoftKey, false, sceneName)));

               }
               newFireSceneRoot.AddChild(groupNode);
            }
            fireSceneRoot = newFireSceneRoot;
         }
      }
   }
}
