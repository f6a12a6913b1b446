/*
 * Retrieves and prints DSP load statistics. On construction it registers RebuildMenu with the
 * context under 48 to log error counts, then creates the PackageTree assigner function, which
 * reads load data at once through RebuildStore. OrderDisk asks the DSP to produce load data.
 * RebuildStore later requests that data, waits for the reply and parses it into a LoadData graph
 * of computes, functions, threads and balanced threads. AttachAssistant takes such a graph and
 * writes fixed-width text tables to standard output.
 */
using PRIRORA.Severity;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes;

namespace AudioEngine
{
    /// <summary>
    /// Implementation of service interface that accesses DSP source code (DspLoad) data.
    /// </summary>
    internal class ProcessService
    {
        protected static SeverityTraceSource SeverityLogger = new SeverityTraceSource("DspLoadData", true);

        /// <summary>
        /// Handles unsolicited streams under 48. It reads a single value and logs it at Error level
        /// whatever its size, including zero.
        /// </summary>
        void RebuildMenu(TextFileScope readStream)
        {
            var dmaErrors = readStream.SplitControl();
            SeverityLogger.TraceEvent(TraceEventType.Error, 0, " DmaErrs=" + dmaErrors);
        }

        readonly ContextDictionary context;
        readonly PackageTree assignerFunc;

        /// <summary>
        /// Initialises a new instance of the <see cref="ProcessService"/> class.
        /// </summary>
        /// <param name="context">
        /// Provides access to DSP functions that allow communication with the DSP.
        /// </param>
        public ProcessService(ContextDictionary context)
        {
            this.context = context;
            context.CleanTextFile(48, RebuildMenu);
            // This must come after context is set. PackageTree's constructor calls
            // ReplaceAssembly, which calls back into RebuildStore and so sends a request over
            // context before this constructor has returned.
            assignerFunc = new PackageTree(this);
        }

        /// <summary>
        /// Sends a command to the DSP to generate DSP load data.
        /// </summary>
        public void OrderDisk()
        {
            // This only sends the request. No reply stream is read here; the generated data is
            // fetched by a later RebuildStore call.
            var computeStreamStart = PathDesigner.ShowDockingPane(44, 8192);

            computeStreamStart.SearchPackage();
            context.DisconnectBookmark(computeStreamStart, true);
        }

        /// <summary>
        /// Reads the latest DSP load data from the DSP.
        /// </summary>
        /// <returns>Returns a <see cref="PRIRORA.NetworkTypes.LoadData"/> object with all load data available.</returns>
        public LoadData RebuildStore()
        {
            // Ask the DSP for the data, and wait until it arrives
            var readStartStream = PathDesigner.ShowDockingPane(45, 8192);

            readStartStream.SearchPackage();
            // ExtractToolbar returns the reply stream for the request. When it is null the method
            // returns null, and AttachAssistant returns early for a null argument.
            TextFileScope readStream = context.ExtractToolbar(readStartStream, true);

            if (readStream == null)
                return null;

            try
            {

            // Read start of load data
            LoadData dspLoadData = new LoadData
            {
                DmaErrors = readStream.SplitControl(),
                TotalDmaErrors = readStream.SplitControl(),
                SampleCount = readStream.GenerateSymbol(),
                RebalanceCount = readStream.SplitControl(),
            };
            
            // Read compute/function/load data
            var compute = readStream.SplitControl();
            // Computes are not counted up front. Records repeat until the value read in the
            // compute slot equals uint.MaxValue, so the reply must close this list with that
            // marker, or later fields are consumed as more computes.
            while(compute != uint.MaxValue)
            {
                // Read all functions of the compute
                ComputeData computeData = new ComputeData
                {
                    Compute = compute,
                    ComputeName = readStream.DeployDisk(),
                    ComputeType = readStream.SplitControl(),
                    Funcs = new List<FuncData>()
                };

                var functions = readStream.SplitControl();
                // The count read just before gives a number of function groups, and each group is
                // itself a list closed by uint.MaxValue. For example, functions = 2 with groups
                // [f1, MAX] and [f2, f3, MAX] yields three FuncData entries.
                for (var f = 0; f < functions; f++)
                {
                    var func = readStream.SplitControl();
                    while (func != uint.MaxValue)
                    {
                        // Read this function
                        var funcData = new FuncData
                        {
                            Func = func,
                            FuncType = readStream.ChangeDrive(),
                            Num = readStream.SplitControl(),
                            Size = readStream.SplitControl(),
                            Thread = readStream.SplitControl(),
                            Item = readStream.SplitControl(),
                            AverageTime = readStream.DetachPlugin(),
                            MaxTime = readStream.DetachPlugin(),
                            Load = readStream.DetachPlugin()
                        };
                        
                        computeData.Funcs.Add(funcData);

                        func = readStream.SplitControl();
                    }
                }

                dspLoadData.Computes.Add(computeData);

                // Read the next Compute - will be -1 if no more
                compute = readStream.SplitControl();
            }

            // Read thread data
            var threads = readStream.SplitControl();
            // Threads are stored in reply order, so a thread's list index becomes the thread
            // number used in AttachAssistant's thread table.
            for (var thread = 0; thread < threads; thread++)
            {
                var threadData = new ThreadData
                {
                    ComputesAverageTime = readStream.DetachPlugin(),
                    ComputesMaxTime = readStream.DetachPlugin(),
                    AllAverageTime = readStream.DetachPlugin(),
                    AllMaxTime = readStream.DetachPlugin()
                };

                dspLoadData.Threads.Add(threadData);
            }

            // Read balanced data
            var balancedThreads = readStream.SplitControl();
            // Balanced entries have their own count and carry their own thread number, so they
            // need not line up with the thread list. AttachAssistant matches them by that number,
            // not by position.
            for (var thread = 0; thread < balancedThreads; thread++)
            {
                // Read balance info for the thread
                var balancedThreadData = new BalancedThreadData
                {
                    Thread = readStream.SplitControl(),
                    TotalLoad = readStream.DetachPlugin(),
                    Items = new List<BalancedThreadItem>()
                };

                var items = readStream.SplitControl();
                for (var item = 0; item < items; item++)
                {
                    BalancedThreadItem finsItem = new BalancedThreadItem
                    {
                        Compute = readStream.SplitControl(),
                        ComputeName = readStream.DeployDisk(),
                        Num = readStream.SplitControl(),
                        StartTime = readStream.DetachPlugin(),
                        EndTime = readStream.DetachPlugin()
                    };

                    balancedThreadData.Items.Add(finsItem);
                }

                dspLoadData.BalancedThreads.Add(balancedThreadData);
            }

            return dspLoadData;
            }
            finally
            {
                // The stream is released on every path, including when a read fails partway.
                TextFileScope.ClearTextFile(readStream);
            }
        }

        /// <summary>
        /// Outputs generic DSP load data to stdout.
        /// </summary>
        /// <param name="dspLoadData">The load data that should be output to stdout.</param>
        internal static void AttachAssistant(LoadData dspLoadData)
        {
            // Just outputs summary data to stdout
            if (dspLoadData == null)
                return;

            // Output function data
            Console.Out.WriteLine();
            Console.Out.WriteLine(@"Cpt  Name    Type  FnType  Num   Size  Thd  Itm    Ave    Max   Load  LoadErr");
            foreach (var computeData in dspLoadData.Computes)
            {
                foreach (var funcData in computeData.Funcs)
                {
                    // A Load of exactly -1 blanks both the Load and LoadErr columns with spaces of
                    // the same width. Otherwise LoadErr is Load minus AverageTime. For example,
                    // Load 0.250 and Ave 0.200 print as 0.250 and +0.050, with the sign forced by
                    // the two-section format.
                    Console.Out.WriteLine(
                        @"{0, -3}  {1, -6}  {2, -4}  {3, 6}  {4, 3}  {5, 5}  {6, 3}  {7, 3}  {8:0.000}  {9:0.000}  " +
                        (funcData.Load.Equals(-1) ? "     " : @"{10:0.000}  ") + (funcData.Load.Equals(-1) ? "       " : @"{11: +0.000; -0.000}"),
                        computeData.Compute,
                        computeData.ComputeName,
                        computeData.ComputeType,
                        funcData.FuncType,
                        funcData.Num,
                        funcData.Size,
                        funcData.Thread,
                        funcData.Item,
                        funcData.AverageTime,
                        funcData.MaxTime,
                        funcData.Load,
                        funcData.Load - funcData.AverageTime);
                }
            }

            // Output thread data
            Console.Out.WriteLine();
            Console.Out.WriteLine(@"Thd  CptAve   Load  LoadErr  AllAve  AllMax");
            for (var thread = 0; thread < dspLoadData.Threads.Count; thread++)
            {
                // Each thread row uses its list index as the thread number and looks up the first
                // balanced entry with that number. When none exists, the Load and LoadErr columns
                // are padded blank.
                var balancedThread = dspLoadData.BalancedThreads.FirstOrDefault(t => t.Thread == thread);
                if (balancedThread == null)
                {
                    Console.Out.WriteLine(
                        @"{0, -3}  {1: 0.000}                  {2: 0.000}  {3: 0.000}",
                        thread,
                        dspLoadData.Threads[thread].ComputesAverageTime,
                        dspLoadData.Threads[thread].AllAverageTime,
                        dspLoadData.Threads[thread].AllMaxTime);
                }
                else
                {
                    // LoadErr here is the balanced TotalLoad minus the thread's
                    // ComputesAverageTime. For example, 0.900 and 0.850 print a LoadErr of +0.050.
                    Console.Out.WriteLine(
                        @"{0, -3}  {1: 0.000}  {2:0.000}  {3: +0.000; -0.000}  {4: 0.000}  {5: 0.000}",
                        thread,
                        dspLoadData.Threads[thread].ComputesAverageTime,
                        balancedThread.TotalLoad,
                        balancedThread.TotalLoad - dspLoadData.Threads[thread].ComputesAverageTime,
                        dspLoadData.Threads[thread].AllAverageTime,
                        dspLoadData.Threads[thread].AllMaxTime);
                }
            }

            Console.Out.WriteLine();
            // The header counters read at the start of RebuildStore are printed after the thread
            // table.
            Console.Out.WriteLine(@"DmaErrs={0} (Total={1}), SampleCount={2}, RebalCount={3}", dspLoadData.DmaErrors, dspLoadData.TotalDmaErrors, dspLoadData.SampleCount, dspLoadData.RebalanceCount);

            // Output balancing data
            Console.Out.WriteLine();
            Console.Out.WriteLine(@"Thd  Cpt  Name    Num  Start    End");
            // Balancing rows are printed in reply order, one per item, each prefixed with the
            // thread number of its entry.
            foreach (var balancedThreadData in dspLoadData.BalancedThreads)
            {
                foreach (var balancedThreadItem in balancedThreadData.Items)
                {
                    Console.Out.WriteLine(
                        @"{0, -3}  {1, -3}  {2, -6}  {3, -3}  {4:0.000}  {5:0.000}",
                        balancedThreadData.Thread,
                        balancedThreadItem.Compute,
                        balancedThreadItem.ComputeName,
                        balancedThreadItem.Num,
                        balancedThreadItem.StartTime,
                        balancedThreadItem.EndTime);
                }
            }
        }
    }
}
