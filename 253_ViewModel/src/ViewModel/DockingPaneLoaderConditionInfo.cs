/*
 * Builds the "Path Functions" menu tree from path numbering data and option flags. The static
 * constructor fixes two regularity lists once per process. CopyDeployment passes them through
 * AddRegularityMenus and BuildRegularityMenu, which call a MenuItemBuilder method first as a probe
 * with a null parent and then once per visible path to add items. Live systems get an Input Select
 * subtree of A/B input items and a Path Select subtree of follow items. Other systems put the
 * per-path items straight under the root.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.UIConfig;
using PRIRORA.UIFramework;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.MenuLists;

namespace ViewModel
{
  using Options = Options.Options;

  /// <summary>
  /// Adds 'path functions' menu items - talkback, ident, tone (broadcast) and input A/B
  ///   selection (live). Also Follow path appears in this menu.
  /// </summary>
  internal sealed class DockingPaneLoaderConditionInfo : SelectionEventArgsConditionInfo
  {
    /// <summary>
    /// Passed to FragmentNodeItems for every finished regularity node; as a public const its value
    /// 12 is compiled into any code that reads it.
    /// </summary>
    public const int windowHeader = 12;

    /// <summary>
    /// Regularities offered in the follow menu: 8 base entries with dry paths or 4 without, plus up
    /// to five more added by option flags.
    /// </summary>
    private static readonly AssignerRegularity[] followRegularities;

    /// <summary>
    /// Regularities that get per-path function items: page only, or page and path when dry paths
    /// are enabled.
    /// </summary>
    private static readonly AssignerRegularity[] perPathRegularities;

    static DockingPaneLoaderConditionInfo()
    {
      var regularities = Options.HasDryPaths
                           ? new List<AssignerRegularity>
                               {
                                 AssignerRegularity.ATouchScreenMenuPage,
                                 AssignerRegularity.ATouchScreenMenuPath,
                                 AssignerRegularity.ATouchScreenMenuAside,
                                 AssignerRegularity.ATouchScreenMenuBranch,
                                 AssignerRegularity.ATouchScreenMenuSpecial,
                                 AssignerRegularity.ATouchScreenMenuVirtualBranches,
                                 AssignerRegularity.ATouchScreenMenuVirtualPaths,
                                 AssignerRegularity.ATouchScreenMenuAirlock
                               }
                           : new List<AssignerRegularity>
                               {
                                 AssignerRegularity.ATouchScreenMenuPage,
                                 AssignerRegularity.ATouchScreenMenuAside,
                                 AssignerRegularity.ATouchScreenMenuSpecial,
                                 AssignerRegularity.ATouchScreenMenuVirtualPaths
                               };

      // Each flag appends one entry in this fixed order, so the follow menu lists matrices,
      // talkback, solo, track bus and mix-minus entries in that order after the base ones.
      if (Options.HasMatrices)
      {
        regularities.Add(AssignerRegularity.ASalvoBets);
      }
      if (Options.HasTalkbackPaths)
      {
        regularities.Add(AssignerRegularity.AirlockMode);
      }
      if (Options.HasSoloBussesAndChans)
      {
        regularities.Add(AssignerRegularity.ConflictingToAdvisory);
      }
      if (Options.HasTrackBusPaths)
      {
        regularities.Add(AssignerRegularity.HostGlobalFlags);
      }
      if (Options.HasMixMinusPaths)
      {
        regularities.Add(AssignerRegularity.HostPathFlags);
      }
      followRegularities = regularities.ToArray();
      perPathRegularities = Options.HasDryPaths
                              ? new[] {AssignerRegularity.ATouchScreenMenuPage, AssignerRegularity.ATouchScreenMenuPath}
                              : new[] {AssignerRegularity.ATouchScreenMenuPage};
    }

    /// <summary>
    /// Guards menu building; BuildRegularityMenu takes it again while CopyDeployment already holds
    /// it, which works because a C# lock is reentrant for the same thread.
    /// </summary>
    private readonly object menuLock = new object();

    public DockingPaneLoaderConditionInfo()
    {
    }

    public void JoinIcon()
    {
      // Union drops duplicates, so page (and path, with dry paths), which sits in both lists, is
      // passed only once.
      PathLabelsMonitor.MonitorRegularities(followRegularities.Union(perPathRegularities));
    }

    private string GetPathLabel(AssignerRegularity regularity, int regular, int displayNumber)
    {
      // Falls back to the display number when no label is found, so display 7 with a null label
      // gives "7".
      return PathLabelsMonitor.GetPathLabel(regularity, regular) ?? displayNumber.ToString(CultureInfo.InvariantCulture);
    }

    public MenuListNode CopyDeployment()
    {
      MenuListNode rootNode = UnregisterRegistry("Path Functions");

      MenuListNode inputSelectNode;
      MenuListNode pathSelectNode = null;
      // On live systems per-path items and follow items each get their own child node;
      // pathSelectNode stays null otherwise and is read only under the matching IsLiveFamily
      // check.
      if (Options.IsLiveFamily)
      {
        inputSelectNode = UnregisterRegistry("Input Select");
        rootNode.AddChild(inputSelectNode);

        pathSelectNode = UnregisterRegistry("Path Select");
        rootNode.AddChild(pathSelectNode);
      }
      else
      {
        inputSelectNode = rootNode;
      }

      lock (menuLock)
      {
        AddRegularityMenus(inputSelectNode, perPathRegularities, AddPathFunctions);
        if (Options.IsLiveFamily)
        {
          AddRegularityMenus(pathSelectNode, followRegularities, AddFollowFunction);
        }
        return rootNode;
      }
    }

    /// <summary>
    /// A regularity node is attached only if it came back non-null and has at least one child, so
    /// rejected or empty results leave no entry.
    /// </summary>
    private void AddRegularityMenus(MenuListNode parentNode, AssignerRegularity[] regularities, MenuItemBuilder addItems)
    {
      foreach (AssignerRegularity regularity in regularities)
      {
        MenuListNode regularityNode = BuildRegularityMenu(regularity, addItems);
        if (regularityNode != null && regularityNode.ReadOnlyChildren.Count > 0)
        {
          parentNode.AddChild(regularityNode);
        }
      }
    }

    /// <summary>
    /// Returns null when the builder's probe rejects the regularity; otherwise returns the
    /// FragmentNodeItems(windowHeader) result of a node labelled with the regularity's long label,
    /// after one builder call per visible path.
    /// </summary>
    private MenuListNode BuildRegularityMenu(AssignerRegularity regularity, MenuItemBuilder addItems)
    {
      lock (menuLock)
      {
        // Probe call: a null parent asks the builder only whether this regularity gets items,
        // before any path number map lookup.
        if (!addItems(null, regularity, 0, null))
        {
          return null;
        }

        MenuListNode regularityNode = UnregisterRegistry(AssignerRegularityHelper.LongLabel(regularity));

        Dictionary<int, int> displayToRegular = PathNumMapViewer.TheViewer.GetDisplayToRegular(regularity);
        ReadOnlyCollection<int> visibleDisplayNumbers = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(regularity);

        // The loop runs over the visible list's count and indexes it with index - 1; hidden
        // paths get no entry.
        int count = visibleDisplayNumbers.Count;
        for (int index = 1; index <= count; index++)
        {
          int displayNumber = visibleDisplayNumbers[index - 1];
          // Throws KeyNotFoundException if a visible display number has no entry in the map; the
          // builder's return value is ignored here because the probe already decided.
          int regular = displayToRegular[displayNumber];
          string pathLabel = GetPathLabel(regularity, regular, displayNumber);
          addItems(regularityNode, regularity, regular, pathLabel);
        }

        return regularityNode.FragmentNodeItems(windowHeader);
      }
    }

    /// <summary>
    /// Broadcast is checked first, so a system reporting both families gets broadcast items, and
    /// one reporting neither trips the assertion and rejects every regularity.
    /// </summary>
    private bool AddPathFunctions(MenuListNode parentNode, AssignerRegularity regularity, int regular, string pathLabel)
    {
      if (Options.IsBroadcastFamily)
      {
        return AddBroadcastFunctions(parentNode, regularity, regular, pathLabel);
      }
      if (Options.IsLiveFamily)
      {
        return AddLiveFunctions(parentNode, regularity, regular, pathLabel);
      }
      PriroraAssert.Assert(false, "Don't know how to build per-path path function menu items for this system");
      return false;
    }

    /// <summary>
    /// Rejects the regularity when PathRegularityConfig.HasToneIdTbInject is false; for a non-null
    /// parent it adds a child node named after the path with Talkback, Ident and Tone items, each
    /// carrying the regularity and regular number.
    /// </summary>
    private bool AddBroadcastFunctions(MenuListNode parentNode, AssignerRegularity regularity, int regular, string pathLabel)
    {
      if (!PathRegularityConfig.HasToneIdTbInject(regularity))
      {
        return false;
      }

      if (parentNode != null)
      {
        MenuListNode pathNode = UnregisterRegistry(pathLabel);
        var talkbackItem = new SoftKeyFunctionMenuItem("Talkback", "Momentary.Talkback", regularity, regular, 0,
                                                       AssignerFunctionLocation.Flowchart_VirtualPaths, true,
                                                       pathLabel);
        pathNode.AddChild(new FunctionMenuListNode(talkbackItem));

        var identItem = new SoftKeyFunctionMenuItem("Ident", "Ident", regularity, regular, 0,
                                                    AssignerFunctionLocation.Flowchart_VirtualPaths, true,
                                                    pathLabel);
        pathNode.AddChild(new FunctionMenuListNode(identItem));

        var toneItem = new SoftKeyFunctionMenuItem("Tone", "Tone", regularity, regular, 0,
                                                   AssignerFunctionLocation.Flowchart_VirtualPaths, true,
                                                   pathLabel);
        pathNode.AddChild(new FunctionMenuListNode(toneItem));

        parentNode.AddChild(pathNode);
      }
      return true;
    }

    /// <summary>
    /// Same shape as AddBroadcastFunctions, but gated on HasIntercancellingABInputs and adding
    /// Input A, Input B and Input B Toggle items.
    /// </summary>
    private bool AddLiveFunctions(MenuListNode parentNode, AssignerRegularity regularity, int regular, string pathLabel)
    {
      if (!PathRegularityConfig.HasIntercancellingABInputs(regularity))
      {
        return false;
      }

      if (parentNode != null)
      {
        MenuListNode pathNode = UnregisterRegistry(pathLabel);
        var inputAItem = new SoftKeyFunctionMenuItem("Input A", "PressHold.SourceAIn", regularity, regular, 0,
                                                     AssignerFunctionLocation.Flowchart_VirtualPaths, true,
                                                     pathLabel);
        pathNode.AddChild(new FunctionMenuListNode(inputAItem));

        var inputBItem = new SoftKeyFunctionMenuItem("Input B", "PressHold.SourceBIn", regularity, regular, 0,
                                                     AssignerFunctionLocation.Flowchart_VirtualPaths, true,
                                                     pathLabel);
        pathNode.AddChild(new FunctionMenuListNode(inputBItem));

        var inputBToggleItem = new SoftKeyFunctionMenuItem("Input B Toggle", "PressHold.SourceBInToggle", regularity, regular,
                                                           0, AssignerFunctionLocation.Flowchart_VirtualPaths, true,
                                                           pathLabel);
        pathNode.AddChild(new FunctionMenuListNode(inputBToggleItem));

        parentNode.AddChild(pathNode);
      }
      return true;
    }

    /// <summary>
    /// Accepts every regularity; items go straight onto the regularity node with the path label as
    /// their text and the SoftKeySymbols location, so there is no per-path child node.
    /// </summary>
    private bool AddFollowFunction(MenuListNode parentNode, AssignerRegularity regularity, int regular,
                                   string pathLabel)
    {
      if (parentNode != null)
      {
        var followItem = new SoftKeyFunctionMenuItem(pathLabel, "Follow.IsMasterSelectedPath", regularity, regular, 0,
                                                     AssignerFunctionLocation.SoftKeySymbols, true,
                                                     pathLabel);
        parentNode.AddChild(new FunctionMenuListNode(followItem));
      }
      return true;
    }

    /// <summary>
    /// Builder contract: with a null parentNode the call is a probe, passed 0 and a null label,
    /// whose result says whether the regularity gets items; with a parent it adds that path's
    /// items.
    /// </summary>
    private delegate bool MenuItemBuilder(MenuListNode parentNode,
                                          AssignerRegularity regularity, int regular,
                                          string pathLabel);
  }
}
