/*
 * Requests DSP load statistics over the active or a given connection, parses the reply into a
 * LoadData tree, and prints it as console tables; messages registered under 48 are logged as DMA
 * error reports. The constructor registers that handler and then creates a ToolbarType, whose
 * constructor at once calls BatchBuildMemory, so connections must be assigned first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using AssignerLib;

using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioEngine
{
  class DeploymentSite
  {
    private readonly DspConnections connections;

    public DeploymentSite(DspConnections connections)
    {
      this.connections = connections;
      this.connections.EnableDeployment(48, OnDspLoadData);
      new ToolbarType(this);
    }

    static readonly SeverityTraceSource Log = new SeverityTraceSource("DspLoadData");

    private void OnDspLoadData(PageCollection message)
    {
      var totalErrors = message.ReplaceDeployment();
      Log.TraceEvent(TraceEventType.Error, 0, "New DMA errors on {0} DSP (\"{1}\"), total errors={2}",
        connections.MessageSourceIsActiveConnection(message.EnableDeployment) ? "Active" : "Dormant",
        message.EnableDeployment.DisplayName, totalErrors);
    }

    /// <summary>
    /// Sends the request without reading a reply; with no argument it targets whichever connection
    /// is active at call time.
    /// </summary>
    public void InsertXmlFile(Connection connection = null)
    {
      var request = TxMessage.Allocate(44, 128);
      (connection ?? connections.ActiveConnection).SendMessage(request, true);
    }

    /// <summary>
    /// Returns null when no reply arrives. Fields are read from the reply in strict order, and
    /// object initializers evaluate left to right, so reordering any property here shifts every
    /// later read.
    /// </summary>
    public LoadData BatchBuildMemory(Connection connection = null)
    {
      var request = TxMessage.Allocate(45, 128);
      var reply = (connection ?? connections.ActiveConnection).ViewForm(request, true);
      if (reply == null) return null;

      var loadData = new LoadData
      {
        DmaErrors = reply.ReplaceDeployment(), TotalDmaErrors = reply.ReplaceDeployment(),
        SampleCount = reply.CloneConfig(), RebalanceCount = reply.ReplaceDeployment()
      };

      // Compute records repeat until a compute value of uint.MaxValue; each holds groupCount
      // groups, each a func list also ended by uint.MaxValue. Funcs from all groups go into one
      // list, so group boundaries are not kept.
      while (true)
      {
        var compute = reply.ReplaceDeployment();
        if (compute == uint.MaxValue) break;
        var computeData = new ComputeData
        {
          Compute = compute, ComputeName = reply.JoinTreeNode(), ComputeType = reply.ReplaceDeployment(),
          Funcs = new List<FuncData>()
        };
        var groupCount = reply.ReplaceDeployment();

        for (var group = 0; group < groupCount; ++group)
        {
          while (true)
          {
            var func = reply.ReplaceDeployment();
            if (func == uint.MaxValue) break;

            computeData.Funcs.Add(new FuncData
            {
              Func = func, FuncType = reply.ViewForm(), Num = reply.ReplaceDeployment(), Size = reply.ReplaceDeployment(),
              Thread = reply.ReplaceDeployment(), Item = reply.ReplaceDeployment(), AverageTime = reply.PrintPane(),
              MaxTime = reply.PrintPane(), Load = reply.PrintPane()
            });
          }
        }

        loadData.Computes.Add(computeData);
      }

      // Thread records follow the last compute sentinel, preceded by their count.
      var threadCount = reply.ReplaceDeployment();
      for (int thread = 0; thread < threadCount; ++thread)
      {
        var threadData = new ThreadData
        {
          ComputesAverageTime = reply.PrintPane(), ComputesMaxTime = reply.PrintPane(),
          AllAverageTime = reply.PrintPane(), AllMaxTime = reply.PrintPane()
        };
        loadData.Threads.Add(threadData);
      }

      return loadData;
    }

    /// <summary>
    /// Does nothing for null. A Load of exactly -1 blanks the Load and LoadErr columns; LoadErr is
    /// Load minus AverageTime with an explicit sign, e.g. 0.5 and 0.3 print as +0.200. The thread
    /// table uses position in Threads as the id and leaves out ComputesMaxTime.
    /// </summary>
    internal static void JoinCondition(LoadData loadData)
    {
      if (loadData == null) return;

      Console.Out.WriteLine();
      Console.Out.WriteLine("Cpt  Name    Type  FnType  Num   Size  Thd  Itm    Ave    Max   Load  LoadErr");

      foreach (var compute in loadData.Computes)
      {
        foreach (var func in compute.Funcs)
        {
          Console.Out.WriteLine("{0, -3}  {1, -6}  {2, -4}  {3, 6}  {4, 3}  {5, 5}  {6, 3}  {7, 3}  {8:0.000}  {9:0.000}  " +
                                (func.Load.Equals(-1f) ? "     " : "{10:0.000}  ") +
                                (func.Load.Equals(-1f) ? "       " : "{11: +0.000; -0.000}"),
            compute.Compute, compute.ComputeName, compute.ComputeType,
            func.FuncType, func.Num, func.Size, func.Thread, func.Item, func.AverageTime, func.MaxTime, func.Load,
            func.Load - func.AverageTime);
        }
      }

      Console.Out.WriteLine();
      Console.Out.WriteLine("Thd  CptAve  AllAve  AllMax");

      for (int thread = 0; thread < loadData.Threads.Count; thread++)
      {
        Console.Out.WriteLine("{0, -3} {1: 0.000}  {2: 0.000}  {3: 0.000}", thread,
          loadData.Threads[thread].ComputesAverageTime, loadData.Threads[thread].AllAverageTime,
          loadData.Threads[thread].AllMaxTime);
      }

      Console.Out.WriteLine();
      Console.Out.WriteLine("DmaErrs={0} (Total={1}), SampleCount={2}, RebalCount={3}", loadData.DmaErrors,
        loadData.TotalDmaErrors,
        loadData.SampleCount, loadData.RebalanceCount);
    }
  }
}
