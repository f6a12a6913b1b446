/*
 * Builds, for each event menu type, a cached menu tree per path regularity, and joins those trees
 * into one "Path Functions" menu on request. A static constructor fixes the list of regularities
 * once from option flags. ProcessClient runs SortAspect for every regularity in that list;
 * SortAspect gives each visible path a node of soft-key function items and a "Routing" submenu of
 * the other paths it can route into, then stores the regularity node in firstCategory. HideNetwork
 * only reads that cache, so it adds no children to its root until ProcessClient has run for the
 * same menu type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.UIFramework;
using PRIRORA.UIConfig;
using PRIRORA.ViewModel;
using PRIRORA.ViewModel.MenuLists;

namespace ViewModel {
  /// <summary>
  /// Builds, per event menu type, the menus of path functions and routing
  /// targets for each path regularity.
  /// </summary>
  sealed class ContextAttributeGroupAttribute : PageInvokerGroupAttribute {
    /// <summary>
    /// Cast to AssignerRegularity, this number is a regularity in both base lists and the source of
    /// the master route targets. It is also the argument to every FragmentNodeItems call here.
    /// </summary>
    public const int lockList = 12;
    /// <summary>
    /// Fixed at type initialisation and never changed afterwards. Its order sets the order in which
    /// HideNetwork adds regularity nodes and in which ProcessClient builds them.
    /// </summary>
    private static readonly AssignerRegularity[] logInitialized;

    /// <summary>
    /// Cache keyed first by event menu type, then by regularity. SortAspect fills it and
    /// HideNetwork reads it; a later build for the same pair replaces the earlier node.
    /// </summary>
    private readonly Dictionary<MenuListsManager.EventMenuType, Dictionary<AssignerRegularity, MenuListNode>> firstCategory =
        new Dictionary<MenuListsManager.EventMenuType, Dictionary<AssignerRegularity, MenuListNode>>();

    /// <summary>
    /// The option flags are read only here, so a flag changed after type initialisation does not
    /// change the list. The base list has 4 entries without dry paths and 8 with them, and up to
    /// five optional regularities are appended in a fixed order. For example, without dry paths and
    /// with only matrices enabled, the list is Input, Stem, Aux, 12, MonMatrix: five entries.
    /// </summary>
    static ContextAttributeGroupAttribute() {
      List<AssignerRegularity> groupPtrList;

      if (!Options.Options.HasDryPaths) {
        groupPtrList = new List<AssignerRegularity> {
          AssignerRegularity.Input,
          AssignerRegularity.Stem,
          AssignerRegularity.Aux,
          (AssignerRegularity)lockList,
        };
      } else {
        groupPtrList = new List<AssignerRegularity> {
          AssignerRegularity.Input,
          AssignerRegularity.InCancel,
          AssignerRegularity.Stem,
          AssignerRegularity.Cstm,
          AssignerRegularity.Aux,
          AssignerRegularity.Cas,
          (AssignerRegularity)lockList,
          AssignerRegularity.Monitor,
        };
      }

      // This is the same list object, not a copy, so the Add calls below extend groupPtrList
      // itself.
      var destCategoryURI = groupPtrList;

      if (Options.Options.HasMatrices) {
        destCategoryURI.Add(AssignerRegularity.MonMatrix);
      }

      if (Options.Options.HasTalkbackPaths) {
        destCategoryURI.Add(AssignerRegularity.TalkbackChan);
      }
      if (Options.Options.HasSoloBussesAndChans) {
        destCategoryURI.Add(AssignerRegularity.SoloBusses);
      }
      if (Options.Options.HasTrackBusPaths) {
        destCategoryURI.Add(AssignerRegularity.TrackBus);
      }
      if (Options.Options.HasMixMinusPaths) {
        destCategoryURI.Add(AssignerRegularity.MixMinus);
      }
      // The array snapshot is what every other member reads.
      logInitialized = destCategoryURI.ToArray();
    }

    public ContextAttributeGroupAttribute() {
    }

    /// <summary>
    /// Passes PathLabelsMonitor the same regularity list that the menus are built from.
    /// </summary>
    public void LoadDomain() {
      PathLabelsMonitor.MonitorRegularities(logInitialized);
    }

    /// <summary>
    /// Looks up the label by regularity and regular number, and falls back to the display number
    /// formatted with the invariant culture when the lookup returns null. For example, with no
    /// label and display number 7, the result is "7".
    /// </summary>
    private static string UncheckAction(AssignerRegularity handlerCount, int generatorList, int propStoreLength) {
      string pathLabel = PathLabelsMonitor.GetPathLabel(handlerCount, generatorList);
      return pathLabel ?? propStoreLength.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Creates a fresh root on every call and only adds nodes that are cached for this menu type.
    /// Regularities with no cached node, or whose node has no children, are skipped. The root is
    /// not stored, so each call returns a separate tree.
    /// </summary>
    public MenuListNode HideNetwork(MenuListsManager.EventMenuType handlerCount) {
      MenuListNode onEntrance = ExtractAction("Path Functions");

      Dictionary<AssignerRegularity, MenuListNode> categoryParse;
      if (firstCategory.TryGetValue(handlerCount, out categoryParse)) {
        foreach (AssignerRegularity entryIfEntry in logInitialized) {
          MenuListNode entityLocation;
          if (categoryParse.TryGetValue(entryIfEntry, out entityLocation) && entityLocation.ReadOnlyChildren.Count > 0) {
            onEntrance.AddChild(entityLocation);
          }
        }
      }
      return onEntrance;
    }

    /// <summary>
    /// Rebuilds every listed regularity for one menu type. Calling it again replaces that menu
    /// type's cached nodes.
    /// </summary>
    public void ProcessClient(MenuListsManager.EventMenuType handlerCount) {
      foreach (AssignerRegularity stateListening in logInitialized) {
        SortAspect(handlerCount, stateListening);
      }
    }

    /// <summary>
    /// Builds the whole node for one regularity and stores it in the cache. Nothing is read from
    /// the cache; it is only written.
    /// </summary>
    private void SortAspect(MenuListsManager.EventMenuType handlerCount, AssignerRegularity generatorList) {
      // A regularity outside the list leaves the cache untouched, so HideNetwork can never show
      // it.
      if (!logInitialized.Contains(generatorList)) {
        return;
      }
      Dictionary<AssignerRegularity, MenuListNode> actionKey;
      // The inner dictionary is created the first time a menu type is built.
      if (!firstCategory.TryGetValue(handlerCount, out actionKey)) {
        actionKey = new Dictionary<AssignerRegularity, MenuListNode>();
        firstCategory[handlerCount] = actionKey;
      }
      MenuListNode prefixToExit = ExtractAction(generatorList.LongLabel());

      // Every visible display number must be a key of this map, or the indexer below throws
      // KeyNotFoundException and the regularity is not cached.
      Dictionary<int, int> rfMappings = PathNumMapViewer.TheViewer.GetDisplayToRegular(generatorList);
      var applicationText = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(generatorList);
      int groupCountLimit = applicationText.Count;

      // Display numbers run from 1 to the count of the visible list, and entry i is read at index
      // i - 1 of it; hidden paths get no entry.
      for (int trailingIndex = 1; trailingIndex <= groupCountLimit; trailingIndex++) {
        int vector = applicationText[trailingIndex - 1];
        int locationList = rfMappings[vector];
        // This text is the title of the path node and the last argument of every function item for
        // the path. In the mix-minus items, the target label is appended to it.
        string searchForFeasibleTerms = UncheckAction(generatorList, locationList, vector);
        
        MenuListNode modeRead = ExtractAction(searchForFeasibleTerms);

 {
          // Path Functions
          var mutePath = new MiscAssignerArgs.SoftKeyFunctionMenuItem("Mute", "FaderMute", generatorList, locationList, 0, AssignerFunctionLocation.LeftFunctionArea, true, searchForFeasibleTerms);
          // Mute is added unconditionally, so every path node has at least one child. The 0 fills
          // the position that routing items use for the target's regular number.
          modeRead.AddChild(new FunctionMenuListNode(mutePath));

          // Tone, Ident and Talkback come from one config check and always appear together.
          if (PathRegularityConfig.HasToneIdTbInject(generatorList)) {
            var path = new MiscAssignerArgs.SoftKeyFunctionMenuItem("Tone", "Tone", generatorList, locationList, 0, AssignerFunctionLocation.LeftFunctionArea, true, searchForFeasibleTerms);
            modeRead.AddChild(new FunctionMenuListNode(path));

            var path2 = new MiscAssignerArgs.SoftKeyFunctionMenuItem("Ident", "Ident", generatorList, locationList, 0, AssignerFunctionLocation.LeftFunctionArea, true, searchForFeasibleTerms);
            modeRead.AddChild(new FunctionMenuListNode(path2));

            var path3 = new MiscAssignerArgs.SoftKeyFunctionMenuItem("Talkback", "Talkback", generatorList, locationList, 0, AssignerFunctionLocation.LeftFunctionArea, true, searchForFeasibleTerms);
            modeRead.AddChild(new FunctionMenuListNode(path3));
          }

          if (PathRegularityConfig.HasIntercancellingABInputs(generatorList)) {
            // Source menus get separate A and B items, destination menus get the toggle pair, and
            // any other menu type gets neither.
            switch (handlerCount) {
              case MenuListsManager.EventMenuType.Source:
                var inputAndB = new MiscAssignerArgs.SoftKeyFunctionMenuItem("Input A", "SourceAIn", generatorList, locationList, 0, AssignerFunctionLocation.LeftFunctionArea, true, searchForFeasibleTerms);
                modeRead.AddChild(new FunctionMenuListNode(inputAndB));

                var inputAndB2 = new MiscAssignerArgs.SoftKeyFunctionMenuItem("Input B", "SourceBIn", generatorList, locationList, 0, AssignerFunctionLocation.LeftFunctionArea, true, searchForFeasibleTerms);
                modeRead.AddChild(new FunctionMenuListNode(inputAndB2));
                break;

              case MenuListsManager.EventMenuType.EventDestination:
                var inputOrB = new MiscAssignerArgs.SoftKeyFunctionMenuItem("Input A/B", "SourceInToggle", generatorList, locationList, 0, AssignerFunctionLocation.LeftFunctionArea, true, searchForFeasibleTerms);
                modeRead.AddChild(new FunctionMenuListNode(inputOrB));

                var inputOrB2 = new MiscAssignerArgs.SoftKeyFunctionMenuItem("Input B", "SourceBInToggle", generatorList, locationList, 0, AssignerFunctionLocation.LeftFunctionArea, true, searchForFeasibleTerms);
                modeRead.AddChild(new FunctionMenuListNode(inputOrB2));
                break;
            }
          }

          if (PathRegularityConfig.HasOneOrMoreInserts(generatorList)) {
            var insertPort2 = new MiscAssignerArgs.SoftKeyFunctionMenuItem("Insert", "InsertInA", generatorList, locationList, 0, AssignerFunctionLocation.LeftFunctionArea, true, searchForFeasibleTerms);
            modeRead.AddChild(new FunctionMenuListNode(insertPort2));

            // The second insert is only considered inside the one-or-more check, so InsertB never
            // appears without Insert.
            if (PathRegularityConfig.HasTwoInserts(generatorList)) {
              var insertB = new MiscAssignerArgs.SoftKeyFunctionMenuItem("InsertB", "InsertInB", generatorList, locationList, 0, AssignerFunctionLocation.LeftFunctionArea, true, searchForFeasibleTerms);
              modeRead.AddChild(new FunctionMenuListNode(insertB));
            }
          }

          if (PathRegularityConfig.HasDirectOutMute(generatorList)) {
            var outputMute = new MiscAssignerArgs.SoftKeyFunctionMenuItem("Output Mute", "OutputMute", generatorList, locationList, 0, AssignerFunctionLocation.LeftFunctionArea, true, searchForFeasibleTerms);
            modeRead.AddChild(new FunctionMenuListNode(outputMute));
          }
        }

        // Path - Routing
        {
          // This node is attached to the path only if at least one route submenu below was
          // attached to it.
          MenuListNode focusPath = ExtractAction("Routing");

          if (PathRegularityConfig.RoutesToMasters(generatorList)) {
            MenuListNode exploreLocation = ExtractAction("Master Route In");

            // Master targets use the mapping and visible list of regularity 12, not of the path's
            // own regularity.
            Dictionary<int, int> ibpMaps = PathNumMapViewer.TheViewer.GetDisplayToRegular((AssignerRegularity)lockList);

            foreach (int processFeed in PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers((AssignerRegularity)lockList)) {
              int locationProps = ibpMaps[processFeed];

              // This skips routing a path into itself, meaning the same regularity and the same
              // regular number. For example, for the Stem path with regular number 3, "Stem Route
              // In" lists every visible stem except regular number 3.
              if ((AssignerRegularity)lockList != generatorList || locationProps != locationList) {
                // The item is titled with the target's label, and the third number is the target's
                // regular number, not its display number.
                var brokenInPath = new MiscAssignerArgs.SoftKeyFunctionMenuItem(UncheckAction((AssignerRegularity)lockList, locationProps, processFeed), "PerMasterRouteIn", generatorList, locationList, locationProps, AssignerFunctionLocation.LeftFunctionArea, true, searchForFeasibleTerms);
                exploreLocation.AddChild(new FunctionMenuListNode(brokenInPath));
              }
            }

            // An empty submenu is dropped. A non-empty one is passed through FragmentNodeItems
            // with lockList before being attached, just like the finished regularity node.
            if (exploreLocation.HasSubMenu) {
              focusPath.AddChild(exploreLocation.FragmentNodeItems(lockList));
            }
          }

          if (PathRegularityConfig.RoutesToStems(generatorList)) {
            MenuListNode downToLocation = ExtractAction("Stem Route In");

            Dictionary<int, int> bpbMaps = PathNumMapViewer.TheViewer.GetDisplayToRegular(AssignerRegularity.Stem);

            foreach (int netFeed in PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(AssignerRegularity.Stem)) {
              int extentList = bpbMaps[netFeed];

              if (AssignerRegularity.Stem != generatorList || extentList != locationList) {
                var sortedInPath = new MiscAssignerArgs.SoftKeyFunctionMenuItem(UncheckAction(AssignerRegularity.Stem, extentList, netFeed), "PerStemRouteIn", generatorList, locationList, extentList, AssignerFunctionLocation.LeftFunctionArea, true, searchForFeasibleTerms);
                downToLocation.AddChild(new FunctionMenuListNode(sortedInPath));
              }
            }

            if (downToLocation.HasSubMenu) {
              focusPath.AddChild(downToLocation.FragmentNodeItems(lockList));
            }
          }

          if (PathRegularityConfig.RoutesToAuxes(generatorList)) {
            MenuListNode downFromLocation = ExtractAction("Aux Route In");

            Dictionary<int, int> heMaps = PathNumMapViewer.TheViewer.GetDisplayToRegular(AssignerRegularity.Aux);

            foreach (int zeroBasePExt in PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(AssignerRegularity.Aux)) {
              int zeroBaseReference = heMaps[zeroBasePExt];

              if (AssignerRegularity.Aux != generatorList || zeroBaseReference != locationList) {
                var cropOutPath = new MiscAssignerArgs.SoftKeyFunctionMenuItem(UncheckAction(AssignerRegularity.Aux, zeroBaseReference, zeroBasePExt), "PerAuxRouteIn", generatorList, locationList, zeroBaseReference, AssignerFunctionLocation.LeftFunctionArea, true, searchForFeasibleTerms);
                downFromLocation.AddChild(new FunctionMenuListNode(cropOutPath));
              }
            }

            if (downFromLocation.HasSubMenu) {
              focusPath.AddChild(downFromLocation.FragmentNodeItems(lockList));
            }
          }

          if (PathRegularityConfig.RoutesToMixMinuses(generatorList)) {
            MenuListNode upPath = ExtractAction("Mix Minus Route In");

            Dictionary<int, int> zeroBaseSuffix = PathNumMapViewer.TheViewer.GetDisplayToRegular(AssignerRegularity.MixMinus);

            foreach (int exampleSliceButton in PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(AssignerRegularity.MixMinus)) {
              int lChannelLvl = zeroBaseSuffix[exampleSliceButton];

              if (AssignerRegularity.MixMinus != generatorList || lChannelLvl != locationList) {
                string actionMapper = UncheckAction(AssignerRegularity.MixMinus, lChannelLvl, exampleSliceButton);
                // Unlike the other route items, the last argument joins the source and target
                // labels. With a source labelled "A" and a target labelled "B", it is "A: B".
                var actionMarked = new MiscAssignerArgs.SoftKeyFunctionMenuItem(actionMapper, "PerMixMinusRouteIn", generatorList, locationList, lChannelLvl, AssignerFunctionLocation.LeftFunctionArea, true, searchForFeasibleTerms + ": " + actionMapper);
                upPath.AddChild(new FunctionMenuListNode(actionMarked));
              }
            }

            if (upPath.HasSubMenu) {
              focusPath.AddChild(upPath.FragmentNodeItems(lockList));
            }
          }

          if (PathRegularityConfig.RoutesToTrackBusses(generatorList)) {
            MenuListNode treeRootParents = ExtractAction("Track Route In");

            Dictionary<int, int> secondaryRenders = PathNumMapViewer.TheViewer.GetDisplayToRegular(AssignerRegularity.TrackBus);

            foreach (int averageButtonAction in PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(AssignerRegularity.TrackBus)) {
              int encounterButton = secondaryRenders[averageButtonAction];

              if (AssignerRegularity.TrackBus != generatorList || encounterButton != locationList) {
                var maxLateralSource = new MiscAssignerArgs.SoftKeyFunctionMenuItem(UncheckAction(AssignerRegularity.TrackBus, encounterButton, averageButtonAction), "PerTrackBusRouteIn", generatorList, locationList, encounterButton, AssignerFunctionLocation.LeftFunctionArea, true, searchForFeasibleTerms);
                treeRootParents.AddChild(new FunctionMenuListNode(maxLateralSource));
              }
            }

            if (treeRootParents.HasSubMenu) {
              focusPath.AddChild(treeRootParents.FragmentNodeItems(lockList));
            }
          }

          if (focusPath.HasSubMenu) {
            modeRead.AddChild(focusPath);
          }
        }

        // The path node is added whether or not it has routing, since Mute always gives it a
        // child.
        prefixToExit.AddChild(modeRead);
      } // Path Entry

      // This overwrites any node cached earlier for this menu type and regularity. HideNetwork
      // later skips the node if it ends up with no children, which happens when no display numbers
      // are visible.
      actionKey[generatorList] = prefixToExit.FragmentNodeItems(lockList);
    }
  }
}
