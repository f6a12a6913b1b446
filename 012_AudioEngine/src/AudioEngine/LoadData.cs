/*
 * Asks a DSP for processing-load statistics, parses the reply into a LoadData tree of computes,
 * functions and threads, and can print that tree as console tables. DspLoadMonitor passes
 * OnDmaErrors to ShowBitmap for RxCmd.AlgoLoadInfo, which logs DMA error counts, and creates a
 * LoadDataAssignerFunction. That function fetches and pushes load data to displays as soon as it
 * is built. Later it either clears the DSP's counters on a Reset request or fetches and pushes
 * again on a SendData request. Requests go to the given connection, or to the active connection
 * when none is passed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.Severity;

namespace AudioEngine
{
    class DspLoadMonitor
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("DspLoadMonitor");
        private readonly DspConnections m_dspConnections;

        public DspLoadMonitor(DspConnections dspConnections)
        {
            // Must be set before the assigner function is created, because that constructor calls
            // back into GetLoadData, which reads this field.
            m_dspConnections = dspConnections;
            m_dspConnections.ShowBitmap(RxCmd.AlgoLoadInfo, OnDmaErrors);
            // The instance is not stored here, and its constructor already issues one GetLoadData
            // request.
            new LoadDataAssignerFunction(this);
        }

        private void OnDmaErrors(ConnectionConverter payload)
        {
            // The value read here is logged as the running total of errors.
            uint dmaErrors = payload.SaveStub();
            // The source connection is labelled Active or Dormant depending on whether it is the
            // active connection.
            s_trace.TraceEvent(TraceEventType.Error, 0, "New DMA errors on {0} DSP (\"{1}\"), total errors={2}",
                m_dspConnections.MessageSourceIsActiveConnection(payload.CloseBookmark) ? "Active" : "Dormant",
                payload.CloseBookmark.DisplayName, dmaErrors);
        }

        /// <summary>
        /// Sends the ClearLoadData command and returns without reading any reply.
        /// </summary>
        public void ClearLoadData(Connection connection = null)
        {
            TxMessage message = TxMessage.Allocate(TxCmd.ClearLoadData, 128);
            (connection ?? m_dspConnections.ActiveConnection).SendMessage(message, true);
        }

        /// <summary>
        /// Returns null when no reply payload comes back. Otherwise it parses the payload and hands
        /// it to HideTreeNode in the finally block, so this happens even if parsing throws.
        /// </summary>
        public LoadData GetLoadData(Connection connection = null)
        {
            TxMessage message = TxMessage.Allocate(TxCmd.GetLoadData, 128);
            ConnectionConverter payload = (connection ?? m_dspConnections.ActiveConnection).SendMessageWaitReply(message, true);
            if (payload == null)
                return null;
            try
            {
                return ReadLoadData(payload);
            }
            finally
            {
                ConnectionConverter.HideTreeNode(payload);
            }
        }

        /// <summary>
        /// Reads the reply strictly in wire order, and each read advances the payload. The order is
        /// four header values, then compute records up to a uint.MaxValue marker, then a thread
        /// count and that many thread records.
        /// </summary>
        private static LoadData ReadLoadData(ConnectionConverter payload)
        {
            LoadData loadData = new LoadData
            {
                DmaErrors = payload.SaveStub(),
                TotalDmaErrors = payload.SaveStub(),
                SampleCount = payload.FindToolbox(),
                RebalanceCount = payload.SaveStub(),
            };
            // The compute list has no count; it ends when the compute value read equals
            // uint.MaxValue.
            for (; ; )
            {
                uint compute = payload.SaveStub();
                if (compute == uint.MaxValue)
                    break;
                ComputeData computeData = new ComputeData
                {
                    Compute = compute,
                    ComputeName = payload.LoadTextFile(),
                    ComputeType = payload.SaveStub(),
                    Funcs = new List<FuncData>(),
                };
                // numFuncs counts groups, not functions. Each group is a run of function records
                // ending in its own uint.MaxValue marker. For example, numFuncs = 2 with runs of 3
                // and 1 records adds 4 entries to one Funcs list and reads 2 markers.
                uint numFuncs = payload.SaveStub();
                for (int n = 0; n < numFuncs; n++)
                {
                    for (; ; )
                    {
                        uint func = payload.SaveStub();
                        if (func == uint.MaxValue)
                            break;
                        FuncData funcData = new FuncData
                        {
                            Func = func,
                            FuncType = payload.BatchBuildGroup(),
                            Num = payload.SaveStub(),
                            Size = payload.SaveStub(),
                            Thread = payload.SaveStub(),
                            Item = payload.SaveStub(),
                            AverageTime = payload.NavigateTextFile(),
                            MaxTime = payload.NavigateTextFile(),
                            Load = payload.NavigateTextFile(),
                        };
                        computeData.Funcs.Add(funcData);
                    }
                }
                loadData.Computes.Add(computeData);
            }
            // Unlike computes, threads are prefixed by a count.
            uint numThreads = payload.SaveStub();
            for (int n = 0; n < numThreads; n++)
            {
                ThreadData threadData = new ThreadData
                {
                    ComputesAverageTime = payload.NavigateTextFile(),
                    ComputesMaxTime = payload.NavigateTextFile(),
                    AllAverageTime = payload.NavigateTextFile(),
                    AllMaxTime = payload.NavigateTextFile(),
                };
                loadData.Threads.Add(threadData);
            }
            return loadData;
        }

        /// <summary>
        /// Prints nothing for a null argument. The rows appear in the order the records were
        /// parsed.
        /// </summary>
        internal static void PrintLoadData(LoadData audioEngineLoadData)
        {
            if (audioEngineLoadData == null)
                return;
            Console.Out.WriteLine();
            Console.Out.WriteLine("Cpt  Name    Type  FnType  Num   Size  Thd  Itm    Ave    Max   Load  LoadErr");
            foreach (ComputeData compData in audioEngineLoadData.Computes)
            {
                foreach (FuncData funcData in compData.Funcs)
                {
                    // A Load of exactly -1.0 blanks the Load and LoadErr columns with spaces.
                    // Otherwise LoadErr prints Load minus AverageTime with a forced sign. For
                    // example, Load 0.500 and Ave 0.300 give " +0.200", while Ave 0.700 gives "
                    // -0.200".
                    Console.Out.WriteLine("{0, -3}  {1, -6}  {2, -4}  {3, 6}  {4, 3}  {5, 5}  {6, 3}  {7, 3}  {8:0.000}  {9:0.000}  " + (funcData.Load.Equals(-1.0f) ? "     " : "{10:0.000}  ") +
                        (funcData.Load.Equals(-1.0f) ? "       " : "{11: +0.000; -0.000}"),
                        compData.Compute, compData.ComputeName, compData.ComputeType, funcData.FuncType, funcData.Num, funcData.Size, funcData.Thread, funcData.Item, funcData.AverageTime, funcData.MaxTime, funcData.Load, funcData.Load - funcData.AverageTime);
                }
            }
            Console.Out.WriteLine();
            Console.Out.WriteLine("Thd  CptAve  AllAve  AllMax");
            // The thread number printed is the position in the Threads list.
            for (int n = 0; n < audioEngineLoadData.Threads.Count; n++)
                Console.Out.WriteLine("{0, -3} {1: 0.000}  {2: 0.000}  {3: 0.000}",
                    n, audioEngineLoadData.Threads[n].ComputesAverageTime, audioEngineLoadData.Threads[n].AllAverageTime, audioEngineLoadData.Threads[n].AllMaxTime);
            Console.Out.WriteLine();
            Console.Out.WriteLine("DmaErrs={0} (Total={1}), SampleCount={2}, RebalCount={3}",
                audioEngineLoadData.DmaErrors, audioEngineLoadData.TotalDmaErrors, audioEngineLoadData.SampleCount, audioEngineLoadData.RebalanceCount);
        }
    }

    /// <summary>
    /// A per-console "DSPLoadData" function with no display form. It carries load data to displays
    /// inside LoadDataValueEventArgs.
    /// </summary>
    class LoadDataAssignerFunction : AssignerFunction
    {
        private readonly DspLoadMonitor m_dspLoadData;
        public LoadDataAssignerFunction(DspLoadMonitor dspLoadData)
            : base("DSPLoadData", AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsNothing, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
        {
            m_dspLoadData = dspLoadData;
            SendLoadData();
        }

        protected static SeverityTraceSource s_trace = new SeverityTraceSource("LoadDataAssignerFunction", System.Diagnostics.SourceLevels.Information);
        protected override void Input(ValueEventArgs e)
        {
            // The cast throws InvalidCastException for any other argument type. Requests other
            // than Reset and SendData do nothing.
            switch (((LoadDataValueEventArgs)e).LoadDataRequest)
            {
                case LoadDataRequest.Reset:
                    m_dspLoadData.ClearLoadData();
                    break;
                case LoadDataRequest.SendData:
                    SendLoadData();
                    break;
            }
        }

        /// <summary>
        /// Fetches from the active connection. A null result from GetLoadData is sent on unchanged,
        /// tagged with LoadDataRequest.None.
        /// </summary>
        public void SendLoadData()
        {
            LoadData loadData = m_dspLoadData.GetLoadData();
            SendToDisplays(new LoadDataValueEventArgs(loadData, LoadDataRequest.None));
        }
    }
}
