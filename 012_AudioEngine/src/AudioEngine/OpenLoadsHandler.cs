/*
 * Requests CPU load statistics from the DSP, decodes them, and either publishes them to displays
 * or prints them to the console. RegistryStream registers a handler that logs DMA error notices
 * and creates a ToolbarTree bound to itself. CopyBuilder sends a request and parses the
 * synchronous reply into a tree of computes, functions and threads. AttachWindow only sends a
 * request so that the DSP pushes data later. ToolbarTree reacts to display subscribe and
 * unsubscribe requests by calling these two methods.
 */
namespace AudioEngine
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;

    using PRIRORA.AssignerLib;
    using PRIRORA.AudioEngineLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;

    internal class RegistryStream
    {
        #region Fields

        readonly DspConnections dspConnections;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="RegistryStream"/> class.
        /// </summary>
        public RegistryStream(DspConnections dspConnections)
        {
            this.dspConnections = dspConnections;

            // dspConnections is assigned and the handler registered before ToolbarTree is built.
            // This order matters because ToolbarTree's constructor immediately calls CopyBuilder
            // through this instance.
            this.dspConnections.CheckGroup(48, this.OnDspLoads);
            new ToolbarTree(this);
        }

        #endregion

        #region Private Static Readonly Fields

        static readonly SeverityTraceSource Log = new SeverityTraceSource("DspLoadData");

        #endregion

        #region Methods

        /// <summary>
        /// Logs every DMA error notice from either DSP, labels it Active or Dormant, and includes
        /// the running total read from the message.
        /// </summary>
        void OnDspLoads(TemplateSet message)
        {
            uint totalErrors = message.TestToolbox();
            Log.TraceEvent(TraceEventType.Error, 0, "New DMA errors on {0} DSP (\"{1}\"), total errors={2}", this.dspConnections.MessageSourceIsActiveConnection(message.OpenAction) ? "Active" : "Dormant", message.OpenAction.DisplayName, totalErrors);
        }

        /// <summary>
        /// No reply is read here. A null connection means the currently active DSP.
        /// </summary>
        public void AttachWindow(Connection connection = null)
        {
            // Send a message to the DSP, asking for its current load data to follow
            TxMessage request = TxMessage.Allocate(44, 128);
            (connection ?? this.dspConnections.ActiveConnection).SendMessage(request, true);
        }

        /// <summary>
        /// Returns null when no reply comes back. The reply is read strictly in order: four header
        /// values, then compute records, then thread records. Any change to this read sequence must
        /// match the layout the DSP sends.
        /// </summary>
        public LoadData CopyBuilder(Connection connection = null)
        {
            TxMessage request = TxMessage.Allocate(45, 128);

            TemplateSet reply = (connection ?? this.dspConnections.ActiveConnection).InsertGroup(request, true);

            if (reply == null)
            {
                return null;
            }

            // errors and sample/rebalance counts
            LoadData loadData = new LoadData
                          {
                              DmaErrors = reply.TestToolbox(),
                              TotalDmaErrors = reply.TestToolbox(),
                              SampleCount = reply.OpenDatabase(),
                              RebalanceCount = reply.TestToolbox()
                          };

            // This value marks the end of the compute list and also the end of each function
            // group.
            const uint k_END_OF_COMPUTES = 0xffffffff;
            uint threadCount;

            // computes
            while (true)
            {
                uint compute = reply.TestToolbox();
                if (compute == k_END_OF_COMPUTES)
                {
                    break;
                }

                ComputeData computeData = new ComputeData
                                 {
                                     Compute = compute,
                                     ComputeName = reply.SaveMenu(),
                                     ComputeType = reply.TestToolbox(),
                                     Funcs = new List<FuncData>()
                                 };
                // funcCount counts sentinel-terminated groups, not functions. With funcCount 2,
                // the reader takes functions until a sentinel, then again until a second sentinel.
                // A funcCount of 0 reads no groups.
                uint funcCount = reply.TestToolbox();

                for (int i = 0; i < funcCount; i++)
                {
                    while (true)
                    {
                        uint func = reply.TestToolbox();
                        if (func == k_END_OF_COMPUTES)
                        {
                            break;
                        }

                        computeData.Funcs.Add(new FuncData
                                                  {
                                                      Func = func,
                                                      FuncType = reply.HideTemplate(),
                                                      Num = reply.TestToolbox(),
                                                      Size = reply.TestToolbox(),
                                                      Thread = reply.TestToolbox(),
                                                      Item = reply.TestToolbox(),
                                                      AverageTime = reply.OrderPath(),
                                                      MaxTime = reply.OrderPath(),
                                                      Load = reply.OrderPath()
                                                  });
                    }
                }

                loadData.Computes.Add(computeData);
            }

            // thread load data
            threadCount = reply.TestToolbox();
            // Each thread contributes four timings, read in the same order as the property
            // initializers.
            for (uint i = 0; i < threadCount; i++)
            {
                ThreadData threadData = new ThreadData
                                {
                                    ComputesAverageTime = reply.OrderPath(),
                                    ComputesMaxTime = reply.OrderPath(),
                                    AllAverageTime = reply.OrderPath(),
                                    AllMaxTime = reply.OrderPath(),
                                };

                loadData.Threads.Add(threadData);
            }

            return loadData;
        }

        /// <summary>
        /// Prints the load tables to standard output. A null snapshot prints nothing.
        /// </summary>
        internal static void RegisterTreeNode(LoadData loadData)
        {
            if (loadData == null)
            {
                return;
            }

            Console.Out.WriteLine();
            Console.Out.WriteLine("Cpt  Name    Type  FnType  Num   Size  Thd  Itm    Ave    Max   Load  LoadErr");
            foreach (ComputeData currentCompute in loadData.Computes)
            {
                foreach (FuncData currentFunc in currentCompute.Funcs)
                {
                    // A Load of exactly -1 blanks both the Load and LoadErr columns. Otherwise
                    // LoadErr is Load minus AverageTime with an explicit sign, so Load 0.250 with
                    // Ave 0.200 prints +0.050.
                    Console.Out.WriteLine("{0, -3}  {1, -6}  {2, -4}  {3, 6}  {4, 3}  {5, 5}  {6, 3}  {7, 3}  {8:0.000}  {9:0.000}  " + (currentFunc.Load.Equals(-1f) ? "     " : "{10:0.000}  ") + (currentFunc.Load.Equals(-1f) ? "       " : "{11: +0.000; -0.000}"),
                        currentCompute.Compute, currentCompute.ComputeName, currentCompute.ComputeType, currentFunc.FuncType, currentFunc.Num, currentFunc.Size, currentFunc.Thread, currentFunc.Item, currentFunc.AverageTime, currentFunc.MaxTime, currentFunc.Load, currentFunc.Load - currentFunc.AverageTime);
                }
            }

            Console.Out.WriteLine();
            Console.Out.WriteLine("Thd  CptAve  AllAve  AllMax");
            // The printed thread number is the list position, and ComputesMaxTime is not among the
            // printed columns.
            for (int i = 0; i < loadData.Threads.Count; i++)
            {
                Console.Out.WriteLine("{0, -3} {1: 0.000}  {2: 0.000}  {3: 0.000}", 
                    i, loadData.Threads[i].ComputesAverageTime, loadData.Threads[i].AllAverageTime, loadData.Threads[i].AllMaxTime);
            }

            Console.Out.WriteLine();
            Console.Out.WriteLine("DmaErrs={0} (Total={1}), SampleCount={2}, RebalCount={3}",
                loadData.DmaErrors, loadData.TotalDmaErrors, loadData.SampleCount, loadData.RebalanceCount);
        }

        #endregion
    }
    /// <summary>
    /// Load service class
    /// </summary>
    internal class ToolbarTree : AssignerFunction
    {
        #region Fields

        /// <summary>
        /// This is the load service that the function queries and triggers.
        /// </summary>
        readonly RegistryStream childContainer;

        #endregion

        #region Constructors and Destructors

        public ToolbarTree(RegistryStream loadService)
            : base("DSPLoadData", AssignerRegularity.General, 0, 0, DisplayAs.LoadData, null, InputValidity.Always, OutputValidity.Always, DisplayUnits.None, LedColourType.None, true)
        {
            this.childContainer = loadService;

            // Publishes an initial snapshot during construction, which needs a synchronous reply
            // from the active DSP.
            this.DisconnectReference();
        }
        protected static SeverityTraceSource parentCaption = new SeverityTraceSource("LoadDataAssignerFunction", SourceLevels.Information);

        protected override void Input(ValueEventArgs e)
        {
            // The cast assumes every input carries load data; any other event type throws
            // InvalidCastException.
            LoadDataRequest requestValue = ((LoadDataValueEventArgs)e).LoadDataRequest;

            switch (requestValue)
            {
                // Subscribing asks the DSP to push load data instead of waiting for a synchronous
                // reply.
                case LoadDataRequest.RequestSubscribe:
                    // request updates as soon as we've subscribed
                    this.childContainer.AttachWindow();
                    break;
                // Unsubscribing fetches one fresh snapshot and publishes it.
                case LoadDataRequest.RequestUnsubscribe:
                    this.DisconnectReference();
                    break;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// The args are sent even when CopyBuilder returns null, so in that case the displays
        /// receive args holding null.
        /// </summary>
        public void DisconnectReference()
        {
            LoadData loadData = this.childContainer.CopyBuilder();
            this.SendToDisplays(new LoadDataValueEventArgs(loadData, LoadDataRequest.RequestNone));
        }

        #endregion
    }
}
