/*
 * Fetches DSP load statistics over a DSP connection, parses the reply into a LoadData of computes,
 * functions and threads, and shows it on displays or on the console. DspLoadData keeps the
 * connections object and hands OnDmaErrors to it so that DMA error counts get traced. It also
 * creates the LoadDataAssignerFunction, which sends one snapshot at once and then reacts to Reset
 * and Refresh requests. GetLoadData and ResetLoadData use the connection passed in, or the active
 * connection when none is given.
 */
using System;
using System.Collections.Generic;

using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioEngine
{
    /// <summary>
    /// This class handles the request for DSP Load Stats.
    /// </summary>
    internal class DspLoadData
    {
        static readonly SeverityTraceSource Log = new SeverityTraceSource("DspLoadData");

        readonly DspConnections connections;

        /// <summary>
        /// Initializes a new instance of the <see cref="DspLoadData"/> class.
        /// </summary>
        public DspLoadData(DspConnections connections)
        {
            // Assigned first because the assigner function created below already calls GetLoadData
            // through SendLoadData in its constructor, and that reads ActiveConnection.
            this.connections = connections;
            // OnDmaErrors is handed over wrapped in a Connection.QueueToken; the handler only
            // traces and changes no state.
            this.connections.DisconnectContext(48, new Connection.QueueToken(this.OnDmaErrors));
            new LoadDataAssignerFunction(this);
        }

        /// <summary>
        /// Reads one uint from the message as the total error count, then traces it together with
        /// whether the message came from the active or the dormant DSP.
        /// </summary>
        private void OnDmaErrors(ActivityInvoker message)
        {
            uint totalErrors = message.CleanDisk();

            DspLoadData.Log.TraceEvent(
                System.Diagnostics.TraceEventType.Error,
                0,
                "New DMA errors on {0} DSP (\"{1}\"), total errors={2}",
                this.connections.MessageSourceIsActiveConnection(message.CloneForm) ? "Active" : "Dormant",
                message.CloneForm.DisplayName,
                totalErrors);
        }

        /// <summary>
        /// Reset load data.
        /// </summary>
        public void ResetLoadData(Connection connection = null)
        {
            // Sends the reset request without reading any reply, so displays keep their last load
            // data until a Refresh.
            TxMessage a;
            a = TxMessage.Allocate(44, 128);
            (connection ?? this.connections.ActiveConnection).SendMessage(a, true);
        }

        /// <summary>
        /// Gets the load data.
        /// </summary>
        /// <param name="connection">The connection</param>
        /// <returns>The load data, or null if there was no reply.</returns>
        public LoadData GetLoadData(Connection connection = null)
        {
            TxMessage a;
            a = TxMessage.Allocate(45, 128);
            // HideResource returns an ActivityInvoker, and a null result returns before any field
            // is read.
            ActivityInvoker b = (connection ?? this.connections.ActiveConnection).HideResource(a, true);

            if (b == null)
            {
                return null;
            }

            // Reply fields are read by successive calls in a fixed order, and object initializers
            // run in the order written, so every assignment order here and below must match the
            // order of the fields in the reply.
            var loadData = new LoadData
            {
                DmaErrors = b.CleanDisk(),
                TotalDmaErrors = b.CleanDisk(),
                SampleCount = b.CleanServer(),
                RebalanceCount = b.CleanDisk()
            };

            bool c;
            // Compute records repeat until uint.MaxValue appears where a compute number is
            // expected; that value is consumed and ends the list.
            do
            {
                uint c2 = b.CleanDisk();
                c = (c2 == uint.MaxValue);
                if (!c)
                {
                    ComputeData computeData = new ComputeData
                    {
                        Compute = c2,
                        ComputeName = b.RebuildStub(),
                        ComputeType = b.CleanDisk(),
                        Funcs = new List<FuncData>()
                    };

                    // Functions come in funcCount groups, each a run of function records closed by
                    // its own uint.MaxValue. For example, funcCount 1 followed by records 7 and 9
                    // and then uint.MaxValue adds two FuncData entries to this compute.
                    uint funcCount = b.CleanDisk(); // Num Funcs
                    for (int i = 0; i < funcCount; i++)
                    {
                        var func = b.CleanDisk();
                        while (func != uint.MaxValue)
                        {
                            computeData.Funcs.Add(new FuncData {
                                Func = func,
                                FuncType = b.DetachControl(),
                                Num = b.CleanDisk(),
                                Size = b.CleanDisk(),
                                Thread = b.CleanDisk(),
                                Item = b.CleanDisk(),
                                AverageTime = b.BatchBuildQueue(),
                                MaxTime = b.BatchBuildQueue(),
                                Load = b.BatchBuildQueue()
                            });
                            func = b.CleanDisk();
                        }
                    }

                    loadData.Computes.Add(computeData);
                }
            }
            while (!c);

            // After the compute sentinel come a thread count and then four timing values per
            // thread, with no terminator.
            uint threadCount = b.CleanDisk(); // Get Num Threads
            for (int i = 0; i < threadCount; i++)
            {
                ThreadData threadData = new ThreadData
                {
                    ComputesAverageTime = b.BatchBuildQueue(),
                    ComputesMaxTime = b.BatchBuildQueue(),
                    AllAverageTime = b.BatchBuildQueue(),
                    AllMaxTime = b.BatchBuildQueue()
                };

                loadData.Threads.Add(threadData);
            }

            return loadData;
        }

        /// <summary>
        /// Prints the load data to the console.
        /// </summary>
        /// <param name="loadData">The load data to print.</param>
        internal static void PrintLoadData(LoadData loadData)
        {
            // sometimes get null but we don't want to throw - just don't print
            if (loadData == null) return;

            Console.Out.WriteLine();
            Console.Out.WriteLine("Cpt  Name    Type  FnType  Num   Size  Thd  Itm    Ave    Max   Load  LoadErr");
            foreach (var c in loadData.Computes)
            {
                foreach (var value in c.Funcs)
                {
                    // A Load of exactly -1 blanks both the Load and LoadErr columns by leaving
                    // their placeholders out of the format string, and String.Format ignores the
                    // unused arguments. LoadErr is Load minus AverageTime with an explicit sign,
                    // so a Load of 0.5 and an average of 0.3 print as " +0.200".
                    Console.Out.WriteLine("{0, -3}  {1, -6}  {2, -4}  {3, 6}  {4, 3}  {5, 5}  {6, 3}  {7, 3}  {8:0.000}  {9:0.000}  " 
                        + (value.Load.Equals(-1f) ? "     " : "{10:0.000}  ") 
                        + (value.Load.Equals(-1f) ? "       " : "{11: +0.000; -0.000}"),
                        c.Compute, c.ComputeName, c.ComputeType, value.FuncType, value.Num, value.Size, value.Thread,
                        value.Item, value.AverageTime, value.MaxTime, value.Load, value.Load - value.AverageTime);
                }
            }

            Console.Out.WriteLine();
            Console.Out.WriteLine("Thd  CptAve  AllAve  AllMax");
            // Thread numbers printed here are list positions, since ThreadData carries no index of
            // its own.
            for (int i = 0; i < loadData.Threads.Count; i++)
            {
                Console.Out.WriteLine("{0, -3} {1: 0.000}  {2: 0.000}  {3: 0.000}",
                    i,
                    loadData.Threads[i].ComputesAverageTime,
                    loadData.Threads[i].AllAverageTime,
                    loadData.Threads[i].AllMaxTime);
            }

            Console.Out.WriteLine();
            Console.Out.WriteLine("DmaErrs={0} (Total={1}), SampleCount={2}, RebalCount={3}",
                loadData.DmaErrors, loadData.TotalDmaErrors, loadData.SampleCount, loadData.RebalanceCount);
        }
    }

    /// <summary>
    /// Display function for DSP load data: a Reset request goes to ResetLoadData, and a Refresh
    /// fetches and sends a new snapshot.
    /// </summary>
    internal class LoadDataAssignerFunction : AssignerFunction
    {
        public LoadDataAssignerFunction(DspLoadData dspLoadData)
            : base(
                "DSPLoadData",
                AssignerRegularity.regular5,
                0,
                0,
                DisplayAs.Custom3,
                null,
                InputValidity.Function,
                OutputValidity.Function,
                DisplayUnits.UnitA,
                LedColourType.Default,
                true)
        {
            // Must be set before SendLoadData runs, because SendLoadData reads this field.
            this.dspLoadData = dspLoadData;
            this.SendLoadData();
        }

        protected static SeverityTraceSource Log = new SeverityTraceSource("LoadDataAssignerFunction", System.Diagnostics.SourceLevels.Information);

        protected override void Input(ValueEventArgs e)
        {
            // Any ValueEventArgs other than LoadDataValueEventArgs throws on this cast, and a
            // request of None matches no case and does nothing.
            switch (((LoadDataValueEventArgs)e).LoadDataRequest)
            {
                case LoadDataRequest.Reset:
                    // Reset sends nothing to the displays, which show new figures only after the
                    // next Refresh.
                    this.dspLoadData.ResetLoadData();
                    break;

                case LoadDataRequest.Refresh:
                    this.SendLoadData();
                    break;
            }
        }

        public void SendLoadData()
        {
            // When GetLoadData returns null, the null is still wrapped and sent, with request
            // None.
            LoadData loadData = this.dspLoadData.GetLoadData(null);
            this.SendToDisplays(new LoadDataValueEventArgs(loadData, LoadDataRequest.None));
        }

        readonly DspLoadData dspLoadData;
    }
}
