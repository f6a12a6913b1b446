/*
 * Reads DSP load statistics and hands them to displays and the console. PaneResolver passes
 * HandleDmaErrors to connections.FreeEmulator under the DSP_LOAD_DATA code. It also sends reset
 * and get-load requests and parses the get-load reply into a LoadData tree of computes, functions
 * and threads. ContextProvider is the assigner function in front of it: it publishes a fresh
 * reading at construction and on each ReadLoad request, and it passes ResetPeaks on as a reset
 * request. ExtractComponent prints a LoadData as text tables.
 */
using System;
using System.Collections.Generic;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioEngineLib;
using PRIRORA.AssignerLib;
using System.Diagnostics;

namespace AudioEngine
{
    class PaneResolver
    {
        private readonly DspConnections connections;
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("DspLoadData");

        public PaneResolver(DspConnections connections)
        {
            this.connections = connections;
            this.connections.FreeEmulator((int)ServerState.DSP_LOAD_DATA, HandleDmaErrors);
            // The provider is not kept in a field. Its constructor reads and publishes the load at
            // once, so it must be created after connections has been assigned.
            var _ = new ContextProvider(this);
        }

        private void HandleDmaErrors(CommandTree message)
        {
            // Reads a single value, the running total, and logs it with whether the message came
            // from the active or the dormant connection.
            var totalErrors = message.DeleteAction();
            Log.TraceEvent(TraceEventType.Error, 0, "New DMA errors on {0} DSP (\"{1}\"), total errors={2}",
               (connections.MessageSourceIsActiveConnection(message.FreeEmulator)) ? "Active" : "Dormant",
               message.FreeEmulator.DisplayName, totalErrors);
        }

        public void CopyResource(Connection connection = null)
        {
            // Targets the given connection, or the active one when none is passed. No reply is
            // read.
            var request = TxMessage.Allocate((int)ServerState.DSP_RESET_LOAD, 128);
            (connection ?? connections.ActiveConnection).SendMessage(request, true);
        }

        public LoadData CheckPath(Connection connection = null)
        {
            var request = TxMessage.Allocate((int)ServerState.DSP_GET_LOAD, 128);
            // The reply is awaited here. Its fields must be read in exactly the order they were
            // written, because each read consumes the next value: one read too many or too few
            // shifts every later field.
            var reply = (connection ?? connections.ActiveConnection).ShowPackage(request, true);

            if (reply == null)
                return null;

            var loadData = new LoadData
            {
                DmaErrors = reply.DeleteAction(),
                TotalDmaErrors = reply.DeleteAction(),
                SampleCount = reply.FindTemplate(),
                RebalanceCount = reply.DeleteAction()
            };

            // Compute records repeat until a compute id of UInt32.MaxValue, which ends the list.
            while (true)
            {
                var compute = reply.DeleteAction();
                if (compute == UInt32.MaxValue)
                    break;

                var computeData = new ComputeData
                {
                    Compute = compute,
                    ComputeName = reply.NavigateImage(),
                    ComputeType = reply.DeleteAction(),
                    Funcs = new List<FuncData>()
                };

                // funcCount counts groups, not functions: each group is a run of function records
                // closed by its own UInt32.MaxValue. Example: funcCount 2 with groups of 3 records
                // and 1 record yields 4 FuncData entries and consumes two sentinels.
                var funcCount = reply.DeleteAction();

                for (int i = 0; i < funcCount; ++i)
                {
                    while (true)
                    {
                        var func = reply.DeleteAction();
                        if (func == UInt32.MaxValue)
                            break;

                        computeData.Funcs.Add(new FuncData
                        {
                            Func = func,
                            FuncType = reply.ShowPackage(),
                            Num = reply.DeleteAction(),
                            Size = reply.DeleteAction(),
                            Thread = reply.DeleteAction(),
                            Item = reply.DeleteAction(),
                            AverageTime = reply.ExtractWindow(),
                            MaxTime = reply.ExtractWindow(),
                            Load = reply.ExtractWindow()
                        });
                    }
                }

                loadData.Computes.Add(computeData);
            }

            // After the compute list comes the thread count, then four timing values per thread in
            // a fixed order.
            var threadCount = reply.DeleteAction();

            for (int j = 0; j < threadCount; ++j)
            {
                var threadData = new ThreadData
                {
                    ComputesAverageTime = reply.ExtractWindow(),
                    ComputesMaxTime = reply.ExtractWindow(),
                    AllAverageTime = reply.ExtractWindow(),
                    AllMaxTime = reply.ExtractWindow()
                };

                loadData.Threads.Add(threadData);
            }

            return loadData;
        }

        /// <summary>
        /// Prints one row per function, then the thread rows, then the DMA and sample counters. A
        /// null LoadData prints nothing.
        /// </summary>
        internal static void ExtractComponent(LoadData loadData)
        {
            if (loadData == null)
                return;

            Console.Out.WriteLine();
            Console.Out.WriteLine("Cpt  Name    Type  FnType  Num   Size  Thd  Itm    Ave    Max   Load  LoadErr");

            foreach (var compute in loadData.Computes)
            {
                foreach (var func in compute.Funcs)
                {
                    // A Load of -1 blanks both the Load and LoadErr columns. Otherwise LoadErr is
                    // Load minus AverageTime, printed with an explicit sign. Example: a Load of
                    // 0.250 with an AverageTime of 0.200 shows +0.050.
                    Console.Out
                        .WriteLine("{0, -3}  {1, -6}  {2, -4}  {3, 6}  {4, 3}  {5, 5}  {6, 3}  {7, 3}" + 
                            "  {8:0.000}  {9:0.000}  " + (func.Load.Equals(-1) ? "     " : "{10:0.000}  ") +
                            (func.Load.Equals(-1) ? "       " : "{11: +0.000; -0.000}"),
                            compute.Compute, compute.ComputeName, compute.ComputeType, func.FuncType, func.Num, 
                            func.Size, func.Thread, func.Item, func.AverageTime, func.MaxTime, 
                            func.Load, func.Load - func.AverageTime);
                }
            }

            Console.Out.WriteLine();
            Console.Out.WriteLine("Thd  CptAve  AllAve  AllMax");

            // Thread rows are numbered by their position in the list.
            for (int i = 0; i < loadData.Threads.Count; ++i)
                Console.Out.WriteLine("{0, -3} {1: 0.000}  {2: 0.000}  {3: 0.000}",
                    i, loadData.Threads[i].ComputesAverageTime, loadData.Threads[i].AllAverageTime, loadData.Threads[i].AllMaxTime);

            Console.Out.WriteLine();
            Console.Out.WriteLine("DmaErrs={0} (Total={1}), SampleCount={2}, RebalCount={3}",
                loadData.DmaErrors, loadData.TotalDmaErrors, loadData.SampleCount, loadData.RebalanceCount);
        }
    }

    /// <summary>
    /// Assigner function that serves LoadData to displays. Only ResetPeaks and ReadLoad requests do
    /// anything, and any other request value is ignored.
    /// </summary>
    class ContextProvider : AssignerFunction
    {
        private readonly PaneResolver dspLoadData;

        public ContextProvider(PaneResolver dspLoadData)
            : base("DSPLoadData", AssignerRegularity.InitialisationAndSync, 0, 0, DisplayAs.Base64TLV_DSPLoadData, null,
                   InputValidity.VALUE_EVENT_ARGS,
                   OutputValidity.VALUE_EVENT_ARGS)
        {
            this.dspLoadData = dspLoadData;

            // Publishes a reading straight away, so displays have data before any request arrives.
            AllocateCommandAndJoinDirectory();
        }

        protected static SeverityTraceSource urlInstance = new SeverityTraceSource("LoadDataAssignerFunction", System.Diagnostics.SourceLevels.Information);

        protected override void Input(ValueEventArgs e)
        {
            switch (((LoadDataValueEventArgs)e).LoadDataRequest)
            {
                case LoadDataRequest.ResetPeaks:
                    // This only resets the peaks. The new values reach displays on the next
                    // ReadLoad.
                    dspLoadData.CopyResource();
                    break;

                case LoadDataRequest.ReadLoad:
                    AllocateCommandAndJoinDirectory();
                    break;
            }
        }

        public void AllocateCommandAndJoinDirectory()
        {
            // Reads from the active connection. When no reply arrives, a null LoadData is sent
            // with request None.
            var loadData = dspLoadData.CheckPath();
            SendToDisplays(new LoadDataValueEventArgs(loadData, LoadDataRequest.None));
        }
    }
}
