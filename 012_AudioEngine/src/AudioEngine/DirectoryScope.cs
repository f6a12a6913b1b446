/*
 * Collects and prints DSP load statistics and traces DMA error counts that core reports.
 * SortPlugin sends a packet numbered 45 through core.ExtractToolbar and reads the reply stream
 * into a LoadData: a header of error and sample counts, then compute entries with their functions,
 * then per-thread timing, then balanced-thread entries with their items. The static UncheckAction
 * takes that LoadData and writes four console tables from it. The constructor passes
 * HandleDmaErrors to core so core can call it with its own stream. BatchBuildTemplate sends a
 * packet numbered 44 and reads nothing back.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Abstracts;
using PRIRORA.BulkIO;
using PRIRORA.NetworkTypes;
using ComputeData = PRIRORA.NetworkTypes.ComputeData;
using PRIRORA.Severity;

namespace AudioEngine
{
	internal class DirectoryScope
	{
		/// <summary>
		/// Static, so every instance shares it; HandleDmaErrors writes its Error-level events here.
		/// </summary>
		protected static SeverityTraceSource loadTrace = new SeverityTraceSource("DspLoadData", true);

		private readonly XmlFileFactory core;
		private readonly MenuContext menuContext;

		public DirectoryScope(XmlFileFactory core)
		{
			this.core = core;
			// Hands core a SymbolQueue delegate keyed by 48 so core can later call HandleDmaErrors
			// with an IconFactory stream. Without this call the DMA error count is never traced.
			this.core.ClearPlugin(48, new XmlFileFactory.SymbolQueue(HandleDmaErrors));
			this.menuContext = new MenuContext(this);
		}

		/// <summary>
		/// Takes one ResolveServer value from the stream core passes in and traces it at Error
		/// level. For a count of 3 the message text is " DmaErrs=3".
		/// </summary>
		void HandleDmaErrors(IconFactory stream)
		{
			UInt32 errors = stream.ResolveServer();
			DirectoryScope.loadTrace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, " DmaErrs=" + errors);
		}

		/// <summary>
		/// Closes the packet with CloseEmulator before handing it to core.QuoteDeployment. Unlike
		/// SortPlugin, it gets no stream back and returns nothing.
		/// </summary>
		public void BatchBuildTemplate()
		{
			PageProvider packetStream = PageProvider.ReplaceDeployment(44, 8192);
			packetStream.CloseEmulator();

			this.core.QuoteDeployment(packetStream, true);
		}

		/// <summary>
		/// Fields are taken from peekStream in call order, so each read below must keep its place.
		/// If the reply layout changes, these reads must change with it.
		/// </summary>
		public LoadData SortPlugin()
		{
			PageProvider packetStream = PageProvider.ReplaceDeployment(45, 8192);
			packetStream.CloseEmulator();

			IconFactory peekStream = this.core.ExtractToolbar(packetStream, true);
			// A null reply yields null without reaching UncheckEmulator. UncheckAction returns at
			// once on null, so the caller can pass this result straight through.
			if (peekStream == null)
			{
				return null;
			}

			// Object-initializer members are evaluated in the order written, so these four values
			// come from the first four reads of the reply.
			LoadData data = new LoadData()
			{
				DmaErrors = peekStream.ResolveServer(),
				TotalDmaErrors = peekStream.ResolveServer(),
				SampleCount = peekStream.ToggleControl(),
				RebalanceCount = peekStream.ResolveServer(),
			};

			// ComputeData
			while (true)
			{
				// A compute list of any length ends with a UInt32.MaxValue value in the compute
				// position. If the first value read is MaxValue, Computes stays empty and parsing
				// moves on to the thread count.
				UInt32 compute = peekStream.ResolveServer();
				if (compute == UInt32.MaxValue)
				{
					break;
				}

				ComputeData cdata = new ComputeData()
				{
					Compute = compute,
					ComputeName = peekStream.SaveSelection(),
					ComputeType = peekStream.ResolveServer(),
					Funcs = new List<PRIRORA.NetworkTypes.FuncData>(),
				};

				// For each of numFuncs passes, functions are read until a MaxValue function
				// number. A numFuncs of 0 reads no function entries for this compute.
				UInt32 numFuncs = peekStream.ResolveServer();
				for (int func = 0; func < numFuncs; ++func)
				{
					while (true)
					{
						UInt32 function = peekStream.ResolveServer();
						if (function == UInt32.MaxValue)
						{
							break;
						}

						cdata.Funcs.Add(new PRIRORA.NetworkTypes.FuncData()
						{
							Func = function,
							FuncType = peekStream.DeployIcon(),
							Num = peekStream.ResolveServer(),
							Size = peekStream.ResolveServer(),
							Thread = peekStream.ResolveServer(),
							Item = peekStream.ResolveServer(),
							AverageTime = peekStream.ToggleDirectory(),
							MaxTime = peekStream.ToggleDirectory(),
							Load = peekStream.ToggleDirectory(),
						});
					}
				}

				data.Computes.Add(cdata);
			}

			// ThreadData
			UInt32 numThreads = peekStream.ResolveServer();
			// Threads has a count prefix rather than a sentinel, so exactly numThreads entries of
			// four timing values are read.
			for (int thread = 0; thread < numThreads; ++thread)
			{
				ThreadData tdata = new ThreadData()
				{
					ComputesAverageTime = peekStream.ToggleDirectory(),
					ComputesMaxTime = peekStream.ToggleDirectory(),
					AllAverageTime = peekStream.ToggleDirectory(),
					AllMaxTime = peekStream.ToggleDirectory(),
				};
				data.Threads.Add(tdata);
			}

			// BalancedThreadData
			UInt32 numBalancedThreads = peekStream.ResolveServer();
			// Each balanced thread carries its own item count. Item entries are read right after
			// their thread's header, before the next thread's header.
			for (int balancedThread = 0; balancedThread < numBalancedThreads; ++balancedThread)
			{
				BalancedThreadData btdata = new BalancedThreadData()
				{
					Thread = peekStream.ResolveServer(),
					TotalLoad = peekStream.ToggleDirectory(),
					Items = new List<PRIRORA.NetworkTypes.BalancedThreadItem>(),
				};
				// BalancedThreadItem
				UInt32 numBalancedThreadItems = peekStream.ResolveServer();
				for (int balancedItem = 0; balancedItem < numBalancedThreadItems; ++balancedItem)
				{
					PRIRORA.NetworkTypes.BalancedThreadItem btitem = new PRIRORA.NetworkTypes.BalancedThreadItem()
					{
						Compute = peekStream.ResolveServer(),
						ComputeName = peekStream.SaveSelection(),
						Num = peekStream.ResolveServer(),
						StartTime = peekStream.ToggleDirectory(),
						EndTime = peekStream.ToggleDirectory(),
					};

					btdata.Items.Add(btitem);
				}

				data.BalancedThreads.Add(btdata);
			}

			// Release the packetstream.
			IconFactory.UncheckEmulator(peekStream);

			return data;
		}

		/// <summary>
		/// A null argument prints nothing. Otherwise it writes, in order, a per-function table, a
		/// per-thread table, a summary of the header counts, and a per-item table.
		/// </summary>
		static internal void UncheckAction(LoadData data)
		{
			if (data == null)
			{
				return;
			}

			// Now print DSP load data.
			Console.Out.WriteLine();
			Console.Out.WriteLine("Cpt  Name    Type  FnType  Num   Size  Thd  Itm    Ave    Max   Load  LoadErr");
			foreach (ComputeData cdata in data.Computes)
			{
				foreach (PRIRORA.NetworkTypes.FuncData fdata in cdata.Funcs)
				{
					// A Load of exactly -1 leaves the Load and LoadErr columns as spaces, so
					// arguments 10 and 11 are never formatted. Otherwise LoadErr is Load minus
					// AverageTime: Ave 0.250 and Load 0.300 print as " +0.050".
					string format = "{0, -3}  {1, -6}  {2, -4}  {3, 6}  {4, 3}  {5, 5}  {6, 3}  {7, 3}  {8:0.000}  {9:0.000}  "
						+ (fdata.Load.Equals(-1f) ? "     " : "{10:0.000}  ")
						+ (fdata.Load.Equals(-1f) ? "       " : "{11: +0.000; -0.000}");
					Console.Out.WriteLine(format,
						cdata.Compute, cdata.ComputeName, cdata.ComputeType, fdata.FuncType, fdata.Num, fdata.Size, fdata.Thread, fdata.Item, fdata.AverageTime, fdata.MaxTime, fdata.Load, fdata.Load - fdata.AverageTime);
				}
			}
			Console.Out.WriteLine();
			Console.Out.WriteLine("Thd  CptAve   Load  LoadErr  AllAve  AllMax");
			for (int thread = 0; thread < data.Threads.Count; ++thread)
			{
				// The list position of a Threads entry is matched against the Thread field of a
				// balanced entry. The first match wins, and the position alone decides which
				// thread a ThreadData row belongs to.
				BalancedThreadData btdata = data.BalancedThreads.FirstOrDefault(b => b.Thread == thread);
				if (btdata == null)
				{
					// There should not be a ThreadData without a BalancedThreadData.
					Console.Out.WriteLine("{0, -3}  {1: 0.000}                  {2: 0.000}  {3: 0.000}", thread, data.Threads[thread].ComputesAverageTime, data.Threads[thread].AllAverageTime, data.Threads[thread].AllMaxTime);
				}
				else
				{
					// LoadErr here is TotalLoad minus ComputesAverageTime. For example, TotalLoad
					// 0.600 against an average of 0.550 prints " +0.050".
					Console.Out.WriteLine("{0, -3}  {1: 0.000}  {2:0.000}  {3: +0.000; -0.000}  {4: 0.000}  {5: 0.000}", thread, data.Threads[thread].ComputesAverageTime, btdata.TotalLoad, btdata.TotalLoad - data.Threads[thread].ComputesAverageTime, data.Threads[thread].AllAverageTime, data.Threads[thread].AllMaxTime);
				}
			}

			Console.Out.WriteLine();
			Console.Out.WriteLine("DmaErrs={0} (Total={1}), SampleCount={2}, RebalCount={3}", data.DmaErrors, data.TotalDmaErrors, data.SampleCount, data.RebalanceCount);
			Console.Out.WriteLine();
			Console.Out.WriteLine("Thd  Cpt  Name    Num  Start    End");
			// Items are listed under their owning thread in the order they were read, not sorted
			// by time.
			foreach (BalancedThreadData btdata in data.BalancedThreads)
			{
				foreach (PRIRORA.NetworkTypes.BalancedThreadItem btitem in btdata.Items)
				{
					Console.Out.WriteLine("{0, -3}  {1, -3}  {2, -6}  {3, -3}  {4:0.000}  {5:0.000}", btdata.Thread, btitem.Compute, btitem.ComputeName, btitem.Num, btitem.StartTime, btitem.EndTime);
				}
			}
		}
	}
}
