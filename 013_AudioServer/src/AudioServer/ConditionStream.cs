/*
 * Builds one StoreDictionary link for each local and remote automated surface, keyed by the
 * integer form of its SurfaceId, and registers a LINK console command level whose handlers all act
 * on one selected link. The constructor fills the link map first and then calls DeployBuilder,
 * which registers the commands and selects the first local surface's link, so the map must be
 * complete before that selection runs. ORIGIN changes the selection through RegisterWindow. The
 * other handlers read it through IncreaseFunction and print a fixed message when nothing is
 * selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer
{
  /// <summary>
  ///   Created as Singleton to minimise changes to CmdInterp
  /// </summary>
  internal class ConditionStream : Singleton<ConditionStream>
  {
    /// <summary>
    /// Printed by every handler that finds no selected link.
    /// </summary>
    private const string firstAddress = "No valid link object specified. Use ORIGIN command to set link to be used.";
    /// <summary>
    /// Key is the value ViewDockingPane returns for a surface, so lookups must use the same
    /// conversion.
    /// </summary>
    private readonly Dictionary<int, StoreDictionary> pathEnabled = new Dictionary<int, StoreDictionary>();

    /// <summary>
    /// The link the LINK commands act on; it is null after a failed ORIGIN lookup, and handlers
    /// then refuse to act.
    /// </summary>
    [CanBeNull]
    private StoreDictionary uriID;

    public ConditionStream()
    {
      var stubCollection = new StubCollection();
      // The per-mode counts bound the surface indexes generated: a count of 3 yields indexes 1, 2
      // and 3, and a count of 0 yields no links for that mode.
      stubCollection.nameToken = new Dictionary<ConnectivityMode, int>
      {
        {ConnectivityMode.MainSurface, AssignerRegularityHelper.Max(AssignerRegularity.PerLocalAutomatedSurface)},
        {ConnectivityMode.RemoteSurface, AssignerRegularityHelper.Max(AssignerRegularity.PerRemoteAutomatedSurface)}
      };
      foreach (var c in new[] {ConnectivityMode.MainSurface, ConnectivityMode.RemoteSurface}
        .SelectMany(stubCollection.AddCommand))
      {
        // Dictionary.Add throws if two surfaces convert to the same key.
        pathEnabled.Add(c, new StoreDictionary(c));
      }

      DeployBuilder();
    }

    /// <summary>
    /// Builds a new array on each read, so callers cannot alter the map through it.
    /// </summary>
    public StoreDictionary[] SplitStub => pathEnabled.Values.ToArray();

    private static int ViewDockingPane(ConnectivityMode nameToken, int reasonCount)
    {
      // Key construction and lookup both pass through this short cast, which keeps them
      // consistent.
      return (short) new SurfaceId(nameToken, reasonCount);
    }

    private void DeployBuilder()
    {
      var cmdLevel = new CmdLevel("LINK", "Quick Link commands");
      Interp.Instance.AddCmd(cmdLevel);
      cmdLevel.AddCmd(new Cmd("SHOW",
        "Show current members of current link",
        AttachDeployment));
      cmdLevel.AddCmd(new Cmd("ORIgin",
        "Sets/shows which link is to be used by subsequent commands" +
        " (defaults to 1st local surface's link)",
        AddActivity,
        new OptionalArgument("linkOriginMode",
          string.Format("The ConnectivityMode of the Link to be used (eg {0} or {1}).",
            ConnectivityMode.MainSurface, ConnectivityMode.RemoteSurface)),
        new OptionalArgument("linkOriginIndex",
          "The index of the Link to be used (ie the surface number).")));
      cmdLevel.AddCmd(new Cmd("ADD",
        "Add the specified Path to the current link",
        PublishPackage,
        new MandatoryArgument("regularity", "The regularity of the Path to add to the link"),
        new MandatoryArgument("regular", "The regular of the Path to add to the link")));
      cmdLevel.AddCmd(new Cmd("REMove",
        "Remove the specified Path from the current link",
        IncreaseLine,
        new MandatoryArgument("regular", "The regular of the Path to remove from the link")));
      cmdLevel.AddCmd(new Cmd("REMoveAll",
        "Remove all Paths from the current link",
        RebuildTreeNode));
      cmdLevel.AddCmd(new Cmd("SUSpend",
        "Suspend or unsuspend the linking behaviour of the current link",
        ExtractXmlFile,
        new MandatoryArgument("suspended",
          "True if linking behaviour should be suspended, false if it shouldn't")));

      // Default selection, made only after the map has been filled by the constructor.
      RegisterWindow(ConnectivityMode.MainSurface, AssignerRegularityHelper.Min(AssignerRegularity.PerLocalAutomatedSurface));
    }

    private StoreDictionary IncreaseFunction()
    {
      return uriID;
    }

    private void RegisterWindow(ConnectivityMode nameToken, int reasonCount)
    {
      var d = ViewDockingPane(nameToken, reasonCount);
      // Fails for a mode or index outside the built ranges, such as index 0 or one above the
      // mode's maximum.
      if (pathEnabled.TryGetValue(d, out var selection))
      {
        uriID = selection;
      }
      else
      {
        Console.WriteLine("Failed to find Link for {0} {1}.", nameToken, reasonCount);
        // Clearing the selection makes later commands report firstAddress instead of acting on the
        // previously chosen link.
        uriID = null;
      }
    }

    private void AddActivity(UserArgumentValues nameToken)
    {
      // With no arguments ORIGIN only reports the current selection and changes nothing.
      if (nameToken.SuppliedCount == 0)
      {
        if (uriID == null)
        {
          Console.WriteLine("No Link configured for diagnostic commands.  Use ORIGIN command.");
          return;
        }

        var deployCommand = uriID.DeployCommand;
        // A null origin means the link accepts input from any origin. Otherwise the short value is
        // turned back into a SurfaceId to show its mode and index.
        if (deployCommand != null)
        {
          var origin = new SurfaceId((short) deployCommand);
          Console.WriteLine("Link configured for diagnostic commands acts on input origin {0} {1} (inputOriginId {2}).",
            origin.ConnectivityMode, origin.ConnectionIndex, deployCommand);
          return;
        }

        Console.WriteLine("Link configured for diagnostic commands acts on input from any origin.");
        return;
      }

      nameToken.GetEnumValueForArgument<ConnectivityMode>("linkOriginMode", out var lineClock);
      nameToken.GetInt32ValueForArgument("linkOriginIndex", out var num);
      Console.WriteLine("Setting Link diagnostic commands to act on link for {0} {1}.", lineClock, num);
      // An unmatched mode and index pair leaves no link selected rather than keeping the old one.
      RegisterWindow(lineClock, num);
    }

    private void AttachDeployment()
    {
      var f = IncreaseFunction();
      if (f != null)
      {
        Console.WriteLine("Showing Link acting on input with origin {0}.", f.DeployCommand);
        Console.WriteLine("Link {0}Suspended.", f.LinkSuspended ? string.Empty : "not ");

        var paths = f.CopyCondition();
        // The link's regularity is printed only when it holds paths.
        if (paths.Count > 0)
        {
          Console.WriteLine("Paths Linked: {0}", f.ReplacePage);
          Console.WriteLine("{0}", paths.Select(path => path.Regular).AsString());
        }
        else
        {
          Console.WriteLine("No Paths linked.");
        }
      }
      else
      {
        Console.WriteLine(firstAddress);
      }
    }

    private void PublishPackage(UserArgumentValues nameToken)
    {
      var f = IncreaseFunction();
      if (f != null)
      {
        nameToken.GetEnumValueForArgument<AssignerRegularity>("regularity", out var regularity);
        nameToken.GetInt32ValueForArgument("regular", out var num);
        var paths = f.CopyCondition();
        // A link holds paths of one regularity. A different regularity is accepted only while the
        // link is empty, so adding the first path to an empty link can set a new regularity.
        if (regularity != f.ReplacePage && paths.Count > 0)
        {
          Console.WriteLine("Cannot add Paths of regularity {0} to non-empty link of regularity {1}.", regularity,
            f.ReplacePage);
          return;
        }

        f.UpdateStub(regularity, new HashSet<int> {num}, StoreDictionary.DiskOptions.reasonCount);
      }
      else
      {
        Console.WriteLine(firstAddress);
      }
    }

    private void IncreaseLine(UserArgumentValues nameToken)
    {
      var f = IncreaseFunction();
      if (f != null)
      {
        nameToken.GetInt32ValueForArgument("regular", out var num);
        // Removal reuses the link's own regularity, so only the regular number is needed.
        f.UpdateStub(f.ReplacePage, new HashSet<int> {num},
          StoreDictionary.DiskOptions.syncObjectLength);
      }
      else
      {
        Console.WriteLine(firstAddress);
      }
    }

    private void RebuildTreeNode()
    {
      var f = IncreaseFunction();
      if (f != null)
      {
        // Remove-all passes NotSet and no path set instead of naming paths.
        f.UpdateStub(AssignerRegularity.NotSet, null, StoreDictionary.DiskOptions.nameToken);
      }
      else
      {
        Console.WriteLine(firstAddress);
      }
    }

    private void ExtractXmlFile(UserArgumentValues nameToken)
    {
      var f = IncreaseFunction();
      if (f != null)
      {
        nameToken.GetBoolValueForArgument("suspended", out var val);
        f.InsertEmulator(val);
      }
      else
      {
        Console.WriteLine(firstAddress);
      }
    }

    /// <summary>
    /// Carries the per-mode counts into the delegate that SelectMany calls once per mode.
    /// </summary>
    private sealed class StubCollection
    {
      public Dictionary<ConnectivityMode, int> nameToken;

      [CanBeNull]
      internal IEnumerable<int> AddCommand(ConnectivityMode nameToken)
      {
        // A fresh helper per call gives each mode's lazily enumerated sequence its own mode value.
        var pluginHelper = new PluginHelper();
        pluginHelper.nameToken = nameToken;
        // The indexer throws for a mode missing from the map. The constructor asks only for the
        // two modes it put there.
        return Enumerable.Range(1, this.nameToken[pluginHelper.nameToken])
          .Select(pluginHelper.AddCommand);
      }
    }

    /// <summary>
    /// Binds a mode so Select can turn each surface index into a map key through ViewDockingPane.
    /// </summary>
    private sealed class PluginHelper
    {
      public ConnectivityMode nameToken;

      internal int AddCommand(int nameToken)
      {
        return ViewDockingPane(this.nameToken, nameToken);
      }
    }
  }
}
