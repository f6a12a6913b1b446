using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.SystemCapabilities;
using PRIRORA.CmdInterp;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer
{
  /// <summary>
  ///   Manages path usage and availability
  /// </summary>
  internal class QueueTable
  {
    private readonly ReferenceDesigner reasonCount;
    private readonly AssignerRegularity syncObjectLength;
    private readonly ReadonlyIntAssignerFunction colorEnabled;
    /// <summary>
    /// Paths by regular, created once in the constructor; their count is fixed even when capacity
    /// changes.
    /// </summary>
    private readonly Dictionary<int, IconStack> nameToken = new Dictionary<int, IconStack>();
    /// <summary>
    /// Paths that are both in use and enabled. The count is limited by activeKeywords when paths
    /// are added, but is not trimmed when the limit drops.
    /// </summary>
    private readonly HashSet<IconStack> firstId = new HashSet<IconStack>();
    /// <summary>
    /// ExitPackage, EditSymbol, FormatStream and ExtractControl all lock parentData, so reads and
    /// writes of the set share a lock.
    /// </summary>
    private readonly object parentData = new object();
    private readonly ReadonlyIntAssignerFunction reasonInstance;
    private readonly ReadonlyIntAssignerFunction keywords;
    private int activeKeywords;
    private int activeNames;

    public QueueTable(AssignerRegularity nameToken, bool syncCRC, [CanBeNull] CmdLevel cmdLevel = null)
    {
      syncObjectLength = nameToken;
      // Capacities are read once here and then refreshed by InsertControl when
      // SystemCapabilitiesManager reports a change for this regularity.
      activeKeywords = Singleton<SystemCapabilitiesManager>.Instance.DspLimitedNumRegulars(nameToken);
      activeNames = Singleton<SystemCapabilitiesManager>.Instance.LimitedNumRegulars(nameToken);
      Singleton<SystemCapabilitiesManager>.Instance.DspLimitedNumRegularsChanged += InsertControl;
      Singleton<SystemCapabilitiesManager>.Instance.LimitedNumRegularsChanged += InsertControl;
      foreach (var num in nameToken.AllRegulars())
      {
        // A path list with syncCRC set creates its paths without a DSPDeallocated linker.
        var path = new IconStack(nameToken, num, this, !syncCRC);
        Singleton<MenuItemType>.Instance.Add(path);
        this.nameToken.Add(num, path);
      }

      // For example, a PathEnabled regularity gives the function name NumPathEnabledPaths.
      var str = "Num" + nameToken + "Paths";
      reasonCount = new ReferenceDesigner(str, AssignerRegularity.PerConsole, 0, 0, nameToken, this,
        syncCRC ? nameToken.NumRegulars() : 0, !syncCRC);
      reasonCount.CloneProject();
      reasonInstance = new ReadonlyIntAssignerFunction(nameToken + "DspPathsUsed", AssignerRegularity.PerConsole, 0, 0,
        ExitPackage(), 0, null);
      keywords = new ReadonlyIntAssignerFunction(nameToken + "MaxDspPaths",
        AssignerRegularity.PerConsole, 0, 0, activeKeywords, 0, null);
      colorEnabled = new ReadonlyIntAssignerFunction(nameToken + "MaxPaths",
        AssignerRegularity.PerConsole, 0, 0, activeNames, 0, null);
      if (cmdLevel != null)
      {
        var cmdLevel1 = new CmdLevel(nameToken.ToString(), nameToken + " NonFormattedPath diagnostics.")
          .AddCmd(new Cmd("SHOW", "<regular> Displays info on specified path.", SearchVector))
          .AddCmd(new Cmd("NUM", "Displays number of regulars enabled.", EditSymbol)).AddCmd(new Cmd("SETNUM",
            "<num regulars> Sets number of regulars enabled.", DeploySymbol));
        cmdLevel.AddCmd(cmdLevel1);
      }
    }

    [CanBeNull]
    public IconStack UpdateStub(int nameToken)
    {
      this.nameToken.TryGetValue(nameToken, out var path);
      return path;
    }

    /// <summary>
    ///   Set the "DsplimitedNumPaths"
    /// </summary>
    /// <param name="nameToken"></param>
    public void InsertEmulator(int nameToken)
    {
      // Values above GroupedMax are ignored without any message; nothing checks for values below
      // zero.
      if (nameToken <= reasonCount.GroupedMax)
      {
        reasonCount.SetValue(new RealValueEventArgs(nameToken), false, FunctionNewValueOrigin.Unknown);
      }
    }

    /// <summary>
    ///   The number of "physical" paths fitted (the maximum number of paths that can be enabled)
    /// </summary>
    public int CopyCondition()
    {
      return syncObjectLength.NumRegulars();
    }

    /// <summary>
    ///   The maximum number of paths that can be enabled"
    /// </summary>
    public int IncreaseProject()
    {
      return activeNames;
    }

    /// <summary>
    ///   The number of link-able paths (limited by a DSP resource)
    /// </summary>
    public int ListMemory()
    {
      return activeKeywords;
    }

    /// <summary>
    ///   The number of paths that are both "InUse" and "Enabled".
    /// </summary>
    public int ExitPackage()
    {
      lock (parentData)
      {
        return firstId.Count;
      }
    }

    private void InsertControl(object nameToken, AssignerRegularityEventArgs reasonCount)
    {
      // The capacity events fire for every regularity, so only changes to this list's own
      // regularity are applied.
      if (reasonCount.Regularity == syncObjectLength)
      {
        activeKeywords =
          Singleton<SystemCapabilitiesManager>.Instance.DspLimitedNumRegulars(syncObjectLength);

        activeNames =
          Singleton<SystemCapabilitiesManager>.Instance.LimitedNumRegulars(syncObjectLength);
        keywords.SendValue(activeKeywords);
        colorEnabled.SendValue(activeNames);
        this.reasonCount.CloneProject();
      }
    }

    /// <summary>
    ///   Invoked by a path in managed by this PathList on receipt of an event to change its in use state.
    /// </summary>
    public bool FormatStream(IconStack nameToken)
    {
      bool accepted;

      var flag = false;
      lock (parentData)
      {
        // A path already in the set is accepted again without taking another slot or raising an
        // event.
        if (firstId.Contains(nameToken))
        {
          accepted = true;
        }
        else if (firstId.Count < activeKeywords)
        {
          flag = firstId.Add(nameToken);
          accepted = true;
        }
        else
        {
          accepted = false;
        }
      }

      // Displays are notified outside the lock, and only when the set actually grew.
      if (flag)
      {
        ConnectPath();
      }

      return accepted;
    }

    /// <summary>
    ///   Invoked by a path in managed by this PathList on receipt of an event to change its enabled state.
    /// </summary>
    public void ExtractControl(IconStack nameToken)
    {
      bool flag;
      lock (parentData)
      {
        flag = firstId.Remove(nameToken);
      }

      // Removing a path that was not in the set raises no event.
      if (flag)
      {
        ConnectPath();
      }
    }

    /// <summary>
    ///   Send an event if required to indicate that the number of paths in use and enabled has changed.
    /// </summary>
    private void ConnectPath()
    {
      // ExitPackage runs inside the constructor before these fields are assigned, so these null
      // checks keep early calls from failing.
      if (reasonInstance != null)
      {
        reasonInstance.SendToDisplays(new IntValueEventArgs(ExitPackage()));
      }

      if (reasonCount != null)
      {
        reasonCount.CloneProject();
      }
    }

    /// <summary>
    ///   PathList console command callback.
    /// </summary>
    private void SearchVector()
    {
      Singleton<Interp>.Instance.GetInt(out var num);
      var path = UpdateStub(num);
      if (path == null)
      {
        Console.WriteLine("Regular {0} not created.", num);
      }
      else
      {
        Console.WriteLine("Regular {0} : {1} : ({2}/{3}).", num, path, path.InUse ? "InUse" : "NotInUse",
          path.BuildTeltanex ? "Enabled" : "Disabled");
      }
    }

    /// <summary>
    ///   PathList console command callback.
    /// </summary>
    private void EditSymbol()
    {
      Console.WriteLine("Num Regulars InUse = {0} (GenericFunction requests {1}).",
        this.nameToken.Values.Count(path => path.InUse), reasonCount.CurrentIntValue);
      int num;
      lock (parentData)
      {
        num = firstId.Count;
      }

      Console.WriteLine("Num Regulars InUse AND Enabled = {0}.", num);
      Console.WriteLine("Max regulars currently allowed by Num Paths GenericFunction = {0}.",
        (int) reasonCount.GroupedMax);
    }

    /// <summary>
    ///   PathList console command callback.
    /// </summary>
    private void DeploySymbol()
    {
      Singleton<Interp>.Instance.GetInt(out var num);
      InsertEmulator(num);
    }
  }
}
