/*
 * Queries and reports DSP load statistics through the DSP connection manager. The constructor
 * registers a handler that traces DMA error indications, then creates the load-data assigner
 * function, which immediately calls GetLoadData, so the connection manager must already be stored
 * by then. GetLoadData sends a load request and decodes the reply, in a fixed read order, into
 * computes, their function records and per-thread timings. Rebalance only sends a request.
 * PrintLoadData writes a decoded result as console tables.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioEngine
{
  internal class ClientDictionary
  {
    private readonly DspConnections _connManager;

    public ClientDictionary(DspConnections connManager)
    {
      _connManager = connManager;
      _connManager.OrderConfig((int)PRIRORA.AudioEngineLib.Message.Type.RtDmaErrorIndMsg, HandleRtDmaErrorIndMessage);
      // This must follow the assignment above, because the new function's constructor calls
      // GetLoadData through this instance.
      new MethodFactory(this);
    }

    private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("DspLoadData");

    private void HandleRtDmaErrorIndMessage(AspectToken rxMessage)
    {
      // The value read is logged as the total error count, with whether the sending DSP is the
      // active connection.
      var totalErrors = rxMessage.ToggleImage();
      TraceSource.TraceEvent(TraceEventType.Error, 0,
        "New DMA errors on {0} DSP (\"{1}\"), total errors={2}",
        _connManager.MessageSourceIsActiveConnection(rxMessage.OrderConfig) ? "Active" : "Dormant",
        rxMessage.OrderConfig.DisplayName,
        totalErrors);
    }

    public void Rebalance(Connection connection = null)
    {
      // No reply is read here. The target defaults to the active connection when none is passed.
      var txMessage = TxMessage.Allocate((int)PRIRORA.AudioEngineLib.Message.Type.GetMaxLoadInfo, 128);

      (connection ?? _connManager.ActiveConnection).SendMessage(txMessage, true);
    }

    public LoadData GetLoadData(Connection connection = null)
    {
      var txMessage = TxMessage.Allocate((int)PRIRORA.AudioEngineLib.Message.Type.GetDspLoad, 128);
      // Reply fields must be read in exactly the order the DSP writes them, since each read moves
      // on through the message.
      var rxMessage = (connection ?? _connManager.ActiveConnection).UpdateView(txMessage, true);

      // A missing reply yields null, and PrintLoadData prints nothing for null.
      if (rxMessage == null)
      {
        return null;
      }

      var loadData = new LoadData
      {
        DmaErrors = rxMessage.ToggleImage(),
        TotalDmaErrors = rxMessage.ToggleImage(),
        SampleCount = rxMessage.RegisterCondition(),
        RebalanceCount = rxMessage.ToggleImage()
      };

      // Computes are listed until a uint.MaxValue sentinel appears in place of a compute number.
      for (;;)
      {
        var compute = rxMessage.ToggleImage();
        if (compute == uint.MaxValue)
        {
          break;
        }

        var computeData = new ComputeData
        {
          Compute = compute,
          ComputeName = rxMessage.AllocateServer(),
          ComputeType = rxMessage.ToggleImage(),
          Funcs = new List<FuncData>(),
        };

        var numFuncs = rxMessage.ToggleImage();

        // For each of the numFuncs slots, function records are read until a uint.MaxValue
        // sentinel. One slot can therefore hold zero or several records: with numFuncs 2 and the
        // stream "A, B, Max, C, Max", the result is records A, B and C.
        for (var func = 0; func < numFuncs; func++)
        {
          for (;;)
          {
            var funcType = rxMessage.ToggleImage();
            if (funcType == uint.MaxValue)
              break;
            var funcData = new FuncData
            {
              Func = funcType,
              FuncType = rxMessage.UpdateView(),
              Num = rxMessage.ToggleImage(),
              Size = rxMessage.ToggleImage(),
              Thread = rxMessage.ToggleImage(),
              Item = rxMessage.ToggleImage(),
              AverageTime = rxMessage.ExtractMemory(),
              MaxTime = rxMessage.ExtractMemory(),
              Load = rxMessage.ExtractMemory()
            };
            computeData.Funcs.Add(funcData);
          }
        }
        loadData.Computes.Add(computeData);
      }

      // Thread timings follow the last compute: a count, then four values per thread.
      var numThreads = rxMessage.ToggleImage();

      for (uint i = 0; i < numThreads; i++)
      {
        var threadData = new ThreadData
        {
          ComputesAverageTime = rxMessage.ExtractMemory(),
          ComputesMaxTime = rxMessage.ExtractMemory(),
          AllAverageTime = rxMessage.ExtractMemory(),
          AllMaxTime = rxMessage.ExtractMemory()
        };

        loadData.Threads.Add(threadData);
      }

      return loadData;
    }

    internal static void PrintLoadData(LoadData loadData)
    {
      if (loadData == null)
      {
        return;
      }

      Console.Out.WriteLine();

      Console.Out.WriteLine("Cpt  Name    Type  FnType  Num   Size  Thd  Itm    Ave    Max   Load  LoadErr");

      foreach (var computeData in loadData.Computes)
      {
        foreach (var funcData in computeData.Funcs)
        {
          Console.Out.WriteLine(
            "{0, -3}  {1, -6}  {2, -4}  {3, 6}  {4, 3}  {5, 5}  {6, 3}  {7, 3}  {8:0.000}  {9:0.000}  " +
            (funcData.Load.Equals(-1f) ? "     " : "{10:0.000}  ") +
            (funcData.Load.Equals(-1f) ? "       " : "{11: +0.000; -0.000}"),
            computeData.Compute, computeData.ComputeName, computeData.ComputeType,
            funcData.FuncType, funcData.Num, funcData.Size, funcData.Thread,
            funcData.Item, funcData.AverageTime, funcData.MaxTime, funcData.Load,
            funcData.Load - funcData.AverageTime);
        }
      }

      Console.Out.WriteLine();
      Console.Out.WriteLine("Thd  CptAve  AllAve  AllMax");

      for (var noThread = 0; noThread < loadData.Threads.Count; noThread++)
      {
        Console.Out.WriteLine("{0, -3} {1: 0.000}  {2: 0.000}  {3: 0.000}",
          noThread,
          loadData.Threads[noThread].ComputesAverageTime,
          loadData.Threads[noThread].AllAverageTime,
          loadData.Threads[noThread].AllMaxTime);
      }

      Console.Out.WriteLine();
      Console.Out.WriteLine("DmaErrs={0} (Total={1}), SampleCount={2}, RebalCount={3}",
        loadData.DmaErrors, loadData.TotalDmaErrors,
        loadData.SampleCount, loadData.RebalanceCount);
    }
  }
}
