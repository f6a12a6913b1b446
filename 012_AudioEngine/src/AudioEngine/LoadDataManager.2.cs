namespace AudioEngine
{
    using System;
    using System.Collections.Generic;
    using PRIRORA.AssignerLib;
    using PRIRORA.AudioEngineLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;

    /// <summary>
    /// Sends DSP load requests, parses the replies and prints load tables.
    /// </summary>
    class BitmapSettings
    {
        /// <summary>
        /// The Load Data manager.
        /// </summary>
        private readonly DspConnections manager;

        /// <summary>
        /// Internal disply assigner for requesting load data from the manager.
        /// </summary>
        private readonly DiskDictionary loadDataAssigner;

        /// <summary>
        /// Initializes a new instance of the <see cref="BitmapSettings"/> class.
        /// </summary>
        /// <param name="manager">The manager.</param>
        public BitmapSettings(DspConnections manager)
        {
            this.manager = manager;
            // Registered before the assigner is built, because the assigner's constructor sends a
            // blocking request at once.
            this.manager.DetachDirectory(48, HandleLoadDataReply); // Register only for load data LoadDataReply messages

            this.loadDataAssigner = new DiskDictionary(this);
        }

        /// <summary>
        /// Static, so all instances write to one "DspLoadData" trace source.
        /// </summary>
        protected static SeverityTraceSource parentName = new SeverityTraceSource("DspLoadData", true);

        /// <summary>
        /// Handles incoming messages in LoadData byte format and dispatches to registered callback functions.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        private void HandleLoadDataReply(FileService message)
        {
            var dmaErrors = message.JoinMethod();

            // Only the DMA error count of the non-blocking reply is used, and it is traced at
            // error level.
            parentName.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, " DmaErrs=" + dmaErrors);
        }

        /// <summary>
        /// Requests a dsp load data update.
        /// </summary>
        /// <param name="targetConnection">The connection to the DSP that will provide the load data</param>
        public void CheckAction(Connection targetConnection = null)
        {
            // Type 44 is fire-and-forget; its reply comes back through the type 48 handler.
            var lm = TxMessage.Allocate(44, 128); // load data request
            // When no connection is given, the request goes to whichever connection is active at
            // the time of the call.
            var connection = targetConnection ?? manager.ActiveConnection;
            connection.SendMessage(lm, true);
        }

        /// <summary>
        /// Requests, receives and parses a dsp load data object from the DSP port defined by targetConnection
        /// <para>this is a synchronous call, so is intended to be called from a dedicated thread</para>
        /// </summary>
        /// <param name="targetConnection">The DSP that will receive the request and reply with the load data.</param>
        /// <returns>
        /// Null if no response.
        /// </returns>
        public LoadData DetachMethod(Connection targetConnection = null)
        {
            var lm = TxMessage.Allocate(45, 128); // blocking load data request
            var connection = targetConnection ?? manager.ActiveConnection;
            // Blocks until a reply comes or the call gives up; null means no reply.
            var response = connection.ExitContext(lm, true);
            if (response == null)
            {
                return null;
            }

            var ld = new LoadData();
            // Header fields must be read in this exact order, because each read moves through the
            // reply.
            ld.DmaErrors = response.JoinMethod();
            ld.TotalDmaErrors = response.JoinMethod();
            ld.SampleCount = response.ToggleEditor();
            ld.RebalanceCount = response.JoinMethod();

            // The compute list has no count up front; a compute id of uint.MaxValue ends it.
            while (true)
            {
                var compute = response.JoinMethod();
                if (compute == uint.MaxValue) break;

                var c = new ComputeData();
                c.Compute = compute;
                c.ComputeName = response.DeleteAspect();
                c.ComputeType = response.JoinMethod();
                c.Funcs = new System.Collections.Generic.List<FuncData>();

                // For each count given here, a list of funcs is read until a uint.MaxValue marker.
                // A count of 0 reads no funcs.
                var funcsPresent = response.JoinMethod();
                for (int i = 0; i < funcsPresent; ++i)
                {
                    while (true)
                    {
                        var func = response.JoinMethod();
                        if (func == uint.MaxValue) break;

                        var f = new FuncData();
                        f.Func = func;
                        f.FuncType = response.FreeProject();
                        f.Num = response.JoinMethod();
                        f.Size = response.JoinMethod();
                        f.Thread = response.JoinMethod();
                        f.Item = response.JoinMethod();
                        f.AverageTime = response.NavigateSelection();
                        f.MaxTime = response.NavigateSelection();
                        f.Load = response.NavigateSelection();
                        c.Funcs.Add(f);
                    }
                }

                ld.Computes.Add(c);
            }

            // The thread section comes after the compute end marker and does carry a count first.
            var numThreads = response.JoinMethod();
            for (int i = 0; i < numThreads; ++i)
            {
                var t = new ThreadData();
                t.ComputesAverageTime = response.NavigateSelection();
                t.ComputesMaxTime = response.NavigateSelection();
                t.AllAverageTime = response.NavigateSelection();
                t.AllMaxTime = response.NavigateSelection();
                ld.Threads.Add(t);
            }

            return ld;
        }

        /// <summary>
        /// Prints load data to console
        /// </summary>
        /// <param name="loadData"></param>
        internal static void RebuildOutline(LoadData loadData)
        {
            // A null result, meaning no reply, prints nothing.
            if (loadData == null)
            {
                return;
            }

            Console.Out.WriteLine();
            Console.Out.WriteLine("Cpt  Name    Type  FnType  Num   Size  Thd  Itm    Ave    Max   Load  LoadErr");

            foreach (var computeData in loadData.Computes)
            {
                foreach (var func in computeData.Funcs)
                {
                    Console.Out.WriteLine(
                        "{0, -3}  {1, -6}  {2, -4}  {3, 6}  {4, 3}  {5, 5}  {6, 3}  {7, 3}  {8:0.000}  {9:0.000}  " +
                        (func.Load.Equals(-1) ? "     " : "{10:0.000}  ") +
                        (func.Load.Equals(-1) ? "       " : "{11: +0.000; -0.000}"),
                        computeData.Compute,
                        computeData.ComputeName,
                        computeData.ComputeType,
                        func.FuncType,
                        func.Num,
                        func.Size,
                        func.Thread,
                        func.Item,
                        func.AverageTime,
                        func.MaxTime,
                        func.Load,
                        func.Load - func.AverageTime
                        );
                }
            }

            Console.Out.WriteLine();
            Console.Out.WriteLine("Thd  CptAve  AllAve  AllMax");
            for (int i = 0; i < loadData.Threads.Count; ++i)
            {
                // The compute max time is parsed but left out of this table.
                Console.Out.WriteLine("{0, -3} {1: 0.000}  {2: 0.000}  {3: 0.000}", i, loadData.Threads[i].ComputesAverageTime, loadData.Threads[i].AllAverageTime, loadData.Threads[i].AllMaxTime);
            }

            Console.Out.WriteLine();
            Console.Out.WriteLine("DmaErrs={0} (Total={1}), SampleCount={2}, RebalCount={3}", loadData.DmaErrors, loadData.TotalDmaErrors, loadData.SampleCount, loadData.RebalanceCount);
        }
    }

    /// <summary>
    /// Display assigner that answers load data requests by sending to displays or by asking the
    /// manager.
    /// </summary>
    class DiskDictionary : AssignerFunction
    {
        /// <summary>
        /// Instance of containing load date manager.
        /// </summary>
        private BitmapSettings loadDataManager;
        /// <summary>
        /// Internal disply assigner for requesting load data from the manager.
        /// </summary>
        public DiskDictionary(BitmapSettings manager)
            : base(
                "DSPLoadData",
                PRIRORA.NetworkTypes.AssignerRegularity.RegularlyPerIndex,
                0,
                0,
                PRIRORA.NetworkTypes.DisplayAs.DspLoad,
                null,
                InputValidity.ReadWrite,
                OutputValidity.ReadOnly)
        {
            loadDataManager = manager;
            // The constructor makes a blocking request, so building this object waits on the DSP.
            ConnectMenuAndClearCommand();
        }

        /// <summary>
        /// The external trace.
        /// </summary>
        protected static SeverityTraceSource previousNode = new SeverityTraceSource("LoadDataAssignerFunction", System.Diagnostics.SourceLevels.Information, true);

        /// <summary>
        /// Processes the Input ValueEventArgs, e.
        /// </summary>
        /// <param name="e">
        /// ValueEventArgs to process
        /// </param>
        protected override void Input(ValueEventArgs e)
        {
            // Check the incoming value and requests the new load data block from the Load Data Manager
            var lde = (LoadDataValueEventArgs)e;
            // A blocking request sends fresh data to displays at once. A non-blocking one only
            // sends a request, and its reply is traced, not displayed.
            switch (lde.LoadDataRequest)
            {
                case LoadDataRequest.LoadDataRequestBlocking:
                    ConnectMenuAndClearCommand();
                    break;

                case LoadDataRequest.LoadDataRequestNonBlocking:
                    loadDataManager.CheckAction();
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Send the current Load Data fields out to registered displays.  ALARA.
        /// </summary>
        public void ConnectMenuAndClearCommand()
        {
            // May be null when the DSP does not reply, and a null result is sent to displays as
            // is.
            var ld = loadDataManager.DetachMethod();

            SendToDisplays(new LoadDataValueEventArgs(ld, LoadDataRequest.LoadDataRequestUnknown));
        }
    }
}
