/*
 * Gets DSP load statistics over the shared DspConnections and prints them to the console. The
 * constructor registers HandleLoadDataError under id 48, and that handler logs the single count
 * carried by each such message. CheckMenu sends request 45 and walks the reply in a fixed order:
 * first header counters, then a sentinel-terminated list of computes with their function groups,
 * then a counted list of threads, all built into a LoadData. NavigateLine prints that result as
 * tables. FormatLine sends message 44 and does not wait for or read any reply.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioEngine
{
    /// <summary>
    /// Service for getting useful load data from the DSP.
    /// </summary>
    internal class DiskLoader
    {
        // Handles information returning from the DSP network relating to network use statistics
        // This class is referenced by Connection.cs

        #region Private member variables

        private readonly DspConnections connections;
        private readonly ActionInfo actionInfo;

        #endregion

        #region Constructor

        /// <summary>
        /// The handler is registered before actionInfo is built, so load data error messages are
        /// handled from this point on.
        /// </summary>
        public DiskLoader(DspConnections connections)
        {
            this.connections = connections;
            // Set up load data error message handler.  Convenient to consolidate this here since this is the only place data error messages are handled.
            this.connections.ReduceIcon(48, HandleLoadDataError);
            actionInfo = new ActionInfo(this);
        }
        #endregion

        #region Private methods

        #region Event reponse methods
        /// <summary>
        /// Static, so every DiskLoader instance writes to the same "DspLoadData" trace source.
        /// </summary>
        protected static SeverityTraceSource trace = new SeverityTraceSource("DspLoadData");
        /// <summary>
        /// Reads exactly one value from the message and logs it at Error level as "
        /// DmaErrs=&lt;n&gt;"; nothing else in the message is read.
        /// </summary>
        private void HandleLoadDataError(TemplateScope message)
        {
            // DSP registers LoadData error
            uint dmaErrors = message.NavigateClient();
            trace.TraceEvent(TraceEventType.Error, 0, " DmaErrs=" + dmaErrors);
        }
        #endregion

        #endregion

        #region Public methods

        #region Event update methods

        /// <summary>
        /// A null connection falls back to connections.ActiveConnection at the moment of the call,
        /// so it follows whichever connection is active at that time.
        /// </summary>
        public void FormatLine(Connection connection = null)
        {
            TxMessage message = TxMessage.Allocate(44, 0x80);
            (connection ?? connections.ActiveConnection).SendMessage(message, true);
        }

        /// <summary>
        /// Get current DSP load data from the FPGA.
        /// </summary>
        /// <param name="connection">Connection to request data from. If null, the engine's configured connection is used.</param>
        /// <returns>Network statistics or null if FPGA did not return any data.</returns>
        public LoadData CheckMenu(Connection connection = null)
        {
            TxMessage request = TxMessage.Allocate(45, 0x80);
            // The reply is read strictly in sequence, so every read below must match the layout
            // the DSP sends; dropping or swapping one read shifts all later fields.
            TemplateScope reply = (connection ?? connections.ActiveConnection).ConnectFunction(request, true);
            // reply will be null if the network call did not return parsable data (e.g. timeout)
            if (reply == null)
            {
                return null;
            }
            // The header is four values read in this order: two NavigateClient values, one
            // JoinIcon value, then one NavigateClient value.
            LoadData loadData = new LoadData
            {
                DmaErrors = reply.NavigateClient(),
                TotalDmaErrors = reply.NavigateClient(),
                SampleCount = reply.JoinIcon(),
                RebalanceCount = reply.NavigateClient()
            };

            // Computes
            for (; ; )
            {
                // The compute list has no count; it ends when the first value of an entry is
                // 0xffffffff, and a reply that begins with that value gives no computes.
                uint compute = reply.NavigateClient();
                if (compute == 0xffffffff) { break; }
                ComputeData computeData = new ComputeData
                                            {
                                                Compute = compute,
                                                ComputeName = reply.DeployDrive(),
                                                ComputeType = reply.NavigateClient(),
                                                Funcs = new List<FuncData>()
                                            };
                // Funcs
                uint funcCount = reply.NavigateClient();
                // funcCount counts groups, not functions, and each group is its own
                // sentinel-terminated list. For example, funcCount 2 with groups [a, b, end] and
                // [c, end] gives three FuncData in one compute.
                for (int i = 0; i < funcCount; i++)
                {
                    for (; ; )
                    {
                        uint func = reply.NavigateClient();
                        if (func == 0xffffffff) { break; }
                        // Each function takes nine reads: a value, a ConnectFunction type, four
                        // NavigateClient values, then average time, max time and load from
                        // ReducePackage.
                        computeData.Funcs.Add(new FuncData
                        {
                            Func = func,
                            FuncType = reply.ConnectFunction(),
                            Num = reply.NavigateClient(),
                            Size = reply.NavigateClient(),
                            Thread = reply.NavigateClient(),
                            Item = reply.NavigateClient(),
                            AverageTime = reply.ReducePackage(),
                            MaxTime = reply.ReducePackage(),
                            Load = reply.ReducePackage()
                        });
                    }
                }
                // The compute is only added after all of its function groups are read, so a reply
                // that fails partway never leaves a half-built compute in the list.
                loadData.Computes.Add(computeData);
            }

            // Threads
            uint threadCount = reply.NavigateClient();
            // Unlike computes, threads are prefixed by a count, and each takes four ReducePackage
            // reads.
            for (int i = 0; i < threadCount; i++)
            {
                ThreadData threadData = new ThreadData
                {
                    ComputesAverageTime = reply.ReducePackage(),
                    ComputesMaxTime = reply.ReducePackage(),
                    AllAverageTime = reply.ReducePackage(),
                    AllMaxTime = reply.ReducePackage(),
                };
                loadData.Threads.Add(threadData);
            }
            return loadData;
        }
        #endregion

        /// <summary>
        /// A null result, as returned by CheckMenu when there is no reply, prints nothing.
        /// </summary>
        internal static void NavigateLine(LoadData loadData)
        {
            if (loadData == null)
            {
                return;
            }
            Console.Out.WriteLine();
            Console.Out.WriteLine("Cpt  Name    Type  FnType  Num   Size  Thd  Itm    Ave    Max   Load  LoadErr");
            foreach (ComputeData c in loadData.Computes)
            {
                foreach (FuncData f in c.Funcs)
                {
                    // A load of -1.0 blanks the Load and LoadErr columns with spaces. Otherwise
                    // LoadErr is Load minus AverageTime: with load 0.500 and average 0.420 it
                    // prints " +0.080", and with load 0.300 it prints " -0.120".
                    Console.Out.WriteLine("{0, -3}  {1, -6}  {2, -4}  {3, 6}  {4, 3}  {5, 5}  {6, 3}  {7, 3}  {8:0.000}  {9:0.000}  "
                    + (f.Load.Equals(-1.0f) ? "     " : "{10:0.000}  ")
                    + (f.Load.Equals(-1.0f) ? "       " : "{11: +0.000; -0.000}"),
                    c.Compute, c.ComputeName, c.ComputeType, f.FuncType, f.Num, f.Size, f.Thread, f.Item, f.AverageTime, f.MaxTime, f.Load, f.Load - f.AverageTime);
                }
            }

            Console.Out.WriteLine();
            Console.Out.WriteLine("Thd  CptAve  AllAve  AllMax");
            // The row label is the list index, and ComputesMaxTime is read but not printed.
            for (int i = 0; i < loadData.Threads.Count; i++)
            {
                Console.Out.WriteLine("{0, -3} {1: 0.000}  {2: 0.000}  {3: 0.000}",
                    i,
                    loadData.Threads[i].ComputesAverageTime,
                    loadData.Threads[i].AllAverageTime,
                    loadData.Threads[i].AllMaxTime);
            }
            Console.Out.WriteLine();
            Console.Out.WriteLine("DmaErrs={0} (Total={1}), SampleCount={2}, RebalCount={3}", loadData.DmaErrors, loadData.TotalDmaErrors, loadData.SampleCount, loadData.RebalanceCount);
        }
        #endregion
    }
}
