/*
 * Fetches DSP load statistics over a connection, decodes them into LoadData and publishes them to
 * displays through a global assigner function. ActivatorType holds the connections. Its
 * constructor hooks a handler for DMA error reports, then creates an ActionInfo, which requests
 * and publishes load data at once. Later input to ActionInfo either sends the reset request or
 * fetches and publishes fresh data. The response is read one field at a time, so the reads must
 * stay in this exact sequence.
 */
using System;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
    internal class ActivatorType
    {
        private readonly DspConnections dspConnections;

        public ActivatorType(DspConnections connections)
        {
            // This must be assigned before ActionInfo is created, because that constructor calls
            // ToggleImage, which reaches dspConnections through SelectDockingPane.
            dspConnections = connections;
            // Hooks the handler to the connections under message number 48, and each report passed
            // to it is traced as an error.
            dspConnections.ResolveStub(48, OnDmaErrorLogReport);
            // The ActionInfo is not stored here; its constructor publishes an initial load reading
            // straight away.
            var actionInfo = new ActionInfo(this);
        }

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("DspLoadData");

        private void OnDmaErrorLogReport(BookmarkSet message)
        {
            // Consumes one value from the report, which is logged as the total error count. The
            // source is labelled Active when it is the current active connection and Dormant
            // otherwise.
            var errs = message.CleanDatabase();
            ((TraceSource)trace).TraceEvent(TraceEventType.Error, 0, "New DMA errors on {0} DSP (\"{1}\"), total errors={2}",
                (dspConnections.MessageSourceIsActiveConnection(message.ResolveStub) ? "Active" : "Dormant"),
                message.ResolveStub.DisplayName, errs);            
        }

        /// <summary>
        /// Sends a fixed request to the given connection, or to the active connection when none is
        /// passed; ActionInfo calls it for ResetNumDmaErrors.
        /// </summary>
        public void CheckDatabase(Connection connection = null)
        {
            var msg = TxMessage.Allocate(44, 128);
            (connection ?? dspConnections.ActiveConnection).SendMessage(msg, true);
        }

        /// <summary>
        /// Requests load data and decodes the reply into a LoadData: four header values, then
        /// compute records up to a uint.MaxValue marker, then a thread count followed by that many
        /// thread records. Returns null when no response comes back, and ToggleImage passes that
        /// null on to displays unchanged.
        /// </summary>
        public LoadData SelectDockingPane(Connection connection = null)
        {
            var request = TxMessage.Allocate(45, 128);
            var response = (connection ?? dspConnections.ActiveConnection).ShowEmulator(request, true);
            if (response == null)
            {
                return null;
            }
            // Object initializers run in textual order, so these four reads consume the header
            // fields in sequence. The code relies on LoadData creating its Computes and Threads
            // lists.
            var load = new LoadData
            {
                DmaErrors = response.CleanDatabase(),
                TotalDmaErrors = response.CleanDatabase(),
                SampleCount = response.ExtractAction(),
                RebalanceCount = response.CleanDatabase()
            };
            while (true)
            {
                // A compute id of uint.MaxValue ends the compute list; no further compute fields
                // follow it.
                var compute = response.CleanDatabase();
                if (compute == uint.MaxValue)
                {
                    break;
                }
                var computeData = new ComputeData
                {
                    Compute = compute,
                    ComputeName = response.SearchClient(),
                    ComputeType = response.CleanDatabase(),
                    Funcs = new System.Collections.Generic.List<FuncData>()
                };
                // Number of function entries announced for this compute, read after its name and
                // type.
                var funcsInThisCompute = response.CleanDatabase();
                var f = 0;
                while (f < funcsInThisCompute)
                {
                    var func = response.CleanDatabase();
                    // An entry of uint.MaxValue has no further fields, so only the counter
                    // advances and nothing is added for it.
                    if (func == uint.MaxValue)
                    {
                        f++;
                        continue;
                    }
                    // The initializer order is the read order: type, four counts, then average
                    // time, max time and load.
                    computeData.Funcs.Add(new FuncData
                    {
                        Func = func,
                        FuncType = response.ShowEmulator(),
                        Num = response.CleanDatabase(),
                        Size = response.CleanDatabase(),
                        Thread = response.CleanDatabase(),
                        Item = response.CleanDatabase(),
                        AverageTime = response.FormatXmlFile(),
                        MaxTime = response.FormatXmlFile(),
                        Load = response.FormatXmlFile()
                    });

                }
                load.Computes.Add(computeData);
            }
            // Thread records follow the terminated compute list; each carries four timing values
            // read in the order assigned below.
            var totalThreads = response.CleanDatabase();
            for (var i = 0; i < totalThreads; i++)
            {
                var threadData = new ThreadData
                {
                    ComputesAverageTime = response.FormatXmlFile(),
                    ComputesMaxTime = response.FormatXmlFile(),
                    AllAverageTime = response.FormatXmlFile(),
                    AllMaxTime = response.FormatXmlFile()
                };
                load.Threads.Add(threadData);
            }
            return load;
        }

        #region Test Load Data
        
        /// <summary>
        /// Prints the decoded load data to the console as fixed-width tables for testing; a null
        /// argument prints nothing.
        /// </summary>
        internal static void AllocateBookmark(LoadData loadData)
        {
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
                    // When Load equals -1, the load and load-error columns are replaced by spaces,
                    // and String.Format ignores the unused arguments. Otherwise LoadErr is Load
                    // minus AverageTime, so 0.750 - 0.500 prints as " +0.250".
                    Console.Out.WriteLine("{0, -3}  {1, -6}  {2, -4}  {3, 6}  {4, 3}  {5, 5}  {6, 3}  {7, 3}  {8:0.000}  {9:0.000}  " +
                        (func.Load.Equals(-1f) ? "     " : "{10:0.000}  ") +
                        (func.Load.Equals(-1f) ? "       " : "{11: +0.000; -0.000}"),
                        computeData.Compute, computeData.ComputeName, computeData.ComputeType, func.FuncType, func.Num, func.Size, func.Thread, func.Item, func.AverageTime, func.MaxTime, func.Load,
                        func.Load - func.AverageTime);
                }
            }
            Console.Out.WriteLine();
            Console.Out.WriteLine("Thd  CptAve  AllAve  AllMax");
            for (var thread = 0; thread < loadData.Threads.Count; thread++)
            {
                // Prints the thread index with ComputesAverageTime, AllAverageTime and AllMaxTime,
                // matching the header columns.
                Console.Out.WriteLine("{0, -3} {1: 0.000}  {2: 0.000}  {3: 0.000}", thread, loadData.Threads[thread].ComputesAverageTime,
                    loadData.Threads[thread].AllAverageTime, loadData.Threads[thread].AllMaxTime);
            }
            Console.Out.WriteLine();
            Console.Out.WriteLine("DmaErrs={0} (Total={1}), SampleCount={2}, RebalCount={3}",
                loadData.DmaErrors, loadData.TotalDmaErrors, loadData.SampleCount, loadData.RebalanceCount);
        }
        
        #endregion
    }

    /// <summary>
    /// Global assigner function that carries DSP load data to displays and takes load-data requests
    /// from them.
    /// </summary>
    internal class ActionInfo : AssignerFunction
    {
        private readonly ActivatorType dspLoadData;

        public ActionInfo(ActivatorType loadDataSource) :
            base("DSPLoadData", AssignerRegularity.Global, 0, 0, DisplayAs.DspLoad, null, InputValidity.ValidOrNull, OutputValidity.ValidOrNull, DisplayUnits.None, LedColourType.Green, true)
        {
            // Stored before ToggleImage so that the first publish can reach the data source.
            dspLoadData = loadDataSource;
            ToggleImage();
        }

        #region Trace and Debug
        protected static SeverityTraceSource loadDataTrace = new SeverityTraceSource("LoadDataAssignerFunction", SourceLevels.Information);
        #endregion

        /// <summary>
        /// Casts the input to LoadDataValueEventArgs, so any other argument type throws; requests
        /// other than the two handled cases are ignored.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
            var request = ((LoadDataValueEventArgs)e).LoadDataRequest;
            switch (request)
            {
                case LoadDataRequest.ResetNumDmaErrors:
                    {
                        dspLoadData.CheckDatabase();
                        break;
                    }
                case LoadDataRequest.GetLoadData:
                    {

                        // A get request fetches fresh data and pushes it to displays rather than
                        // returning it.
                        ToggleImage();
                        break;
                    }
            }
        }

        /// <summary>
        /// Queries the active connection and sends the result, possibly null, to displays with
        /// request None.
        /// </summary>
        public void ToggleImage()
        {
            var load = dspLoadData.SelectDockingPane();
            SendToDisplays(new LoadDataValueEventArgs(load, LoadDataRequest.None));
        }
    }
}
