/*
 * Moves DSP load data between the RegistryToken function and the DSP connections, and logs pushed
 * DMA error counters. IncreaseAction sends a load data request. CloseStub sends a response-code
 * message, parses the returned message into a LoadData tree, and returns null when nothing comes
 * back. QuoteOptions prints a LoadData as console tables.
 */
using System;
using System.Collections.Generic;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioEngineLib.Connection;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioEngine
{
	/// <summary>
	/// This class connects the load data assigner function to the back end
	/// for DSP load requests and responses.
	/// </summary>
	/// <remarks>
	/// Also logs pushed DMA error counter messages.
	/// </remarks>
	class LineHelper
	{
		private readonly DspConnections dspConnections;

		public LineHelper(DspConnections connections)
		{
			this.dspConnections = connections;

			// Register for error counter pushed messages
			dspConnections.RegisterNetwork((ushort) RequestCode.PUSH_DMA_ERROR_COUNTER, OnDmaErrorCounter);

			// Create the function from which this receive the load data requests
			new RegistryToken(this);
		}

		private static readonly SeverityTraceSource trace = new SeverityTraceSource("DspLoadData");

		/// <summary>
		/// Reads one value from the push as the error count. The log names whether the sender is
		/// the active connection or the dormant one.
		/// </summary>
		private void OnDmaErrorCounter(QueueLoader message)
		{
			var count = message.UnregisterResource();

			// log the new DMA errors for the DSP that sent them
			trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "New DMA errors on {0} DSP (\"{1}\"), total errors={2}",
				dspConnections.MessageSourceIsActiveConnection(message.RegisterNetwork) ? "Active" : "Dormant",
				message.RegisterNetwork.DisplayName,
				count);
		}

		/// <summary>
		/// A null connection means the active connection, and CloseStub uses the same rule.
		/// </summary>
		public void IncreaseAction(Connection connection = null)
		{
			var txMessage = TxMessage.Allocate((ushort) RequestCode.REQ_DSP_LOAD_DATA, DatabaseIndex.ContentLength);

			(connection ?? dspConnections.ActiveConnection).SendMessage(txMessage, true);
		}

		/// <summary>
		/// The reply layout is four header fields, then compute records ended by uint.MaxValue,
		/// then a thread count and the thread records. The reads must match that order exactly or
		/// every later field is misread.
		/// </summary>
		public LoadData CloseStub(Connection connection = null)
		{
			var txMessage = TxMessage.Allocate((ushort) ResponseCode.RSP_DSP_LOAD_DATA, DatabaseIndex.ContentLength);

			var rxMessage = (connection ?? dspConnections.ActiveConnection).ResolveDatabase(txMessage, true);

			// If no load data is present, e.g. DSP is disabled, then return null so the status monitor handles it properly
			if (rxMessage == null)
			{
				return null;
			}

			// Object initializers run in written order, so the four header fields are read in the
			// sequence listed.
			LoadData loadData = new LoadData
			{
				DmaErrors = rxMessage.UnregisterResource(),
				TotalDmaErrors = rxMessage.UnregisterResource(),
				SampleCount = rxMessage.InsertBitmap(),
				RebalanceCount = rxMessage.UnregisterResource()
			};

			while (true)
			{
				uint compute = rxMessage.UnregisterResource();
				// uint.MaxValue in the compute number position ends the compute list, and no
				// record is built for it.
				if (compute == uint.MaxValue)
				{
					break;
				}

				var computeData = new ComputeData
				{
					Compute = compute,
					ComputeName = rxMessage.AllocatePath(),
					ComputeType = rxMessage.UnregisterResource(),
					Funcs = new List<FuncData>()
				};

				uint funcCount = rxMessage.UnregisterResource();
				// Each pass reads function records until uint.MaxValue, so funcCount counts
				// groups, not functions. For example, funcCount 2 with one record before each
				// terminator gives two FuncData in one flat list.
				for (int funcNum = 0; funcNum < funcCount; funcNum++)
				{
					uint func;
					while ((func = rxMessage.UnregisterResource()) != uint.MaxValue)
					{
						computeData.Funcs.Add(new FuncData
						{
							Func = func,
							FuncType = rxMessage.ResolveDatabase(),
							Num = rxMessage.UnregisterResource(),
							Size = rxMessage.UnregisterResource(),
							Thread = rxMessage.UnregisterResource(),
							Item = rxMessage.UnregisterResource(),
							AverageTime = rxMessage.DisposeOutline(),
							MaxTime = rxMessage.DisposeOutline(),
							Load = rxMessage.DisposeOutline()
						});
					}
				}

				loadData.Computes.Add(computeData);
			}

			uint threadCount = rxMessage.UnregisterResource();
			// Each thread record holds four times read in listed order.
			for (int threadNum = 0; threadNum < threadCount; threadNum++)
			{
				var threadData = new ThreadData
				{
					ComputesAverageTime = rxMessage.DisposeOutline(),
					ComputesMaxTime = rxMessage.DisposeOutline(),
					AllAverageTime = rxMessage.DisposeOutline(),
					AllMaxTime = rxMessage.DisposeOutline()
				};

				loadData.Threads.Add(threadData);
			}

			return loadData;
		}

		internal static void QuoteOptions(LoadData loadData)
		{
			// A null result, as CloseStub returns when there is no reply, prints nothing.
			if (loadData == null) return;

			Console.Out.WriteLine();
			Console.Out.WriteLine("Cpt  Name    Type  FnType  Num   Size  Thd  Itm    Ave    Max   Load  LoadErr");
			foreach (ComputeData computeData in loadData.Computes)
			{
				foreach (FuncData funcData in computeData.Funcs)
				{
					// A Load of -1 blanks the load and difference columns, and the format then
					// ignores the last two arguments. Otherwise the last column is Load minus
					// AverageTime. For example, 1.250 and 1.000 print as +0.250.
					Console.Out.WriteLine(
						"{0, -3}  {1, -6}  {2, -4}  {3, 6}  {4, 3}  {5, 5}  {6, 3}  {7, 3}  {8:0.000}  {9:0.000}  " +
						(funcData.Load.Equals(-1f) ? "     " : "{10:0.000}  ") +
						(funcData.Load.Equals(-1f) ? "       " : "{11: +0.000; -0.000}"),
						computeData.Compute, computeData.ComputeName, computeData.ComputeType, funcData.FuncType, funcData.Num, funcData.Size, funcData.Thread, funcData.Item,
						funcData.AverageTime, funcData.MaxTime, funcData.Load, funcData.Load - funcData.AverageTime);
				}
			}
			Console.Out.WriteLine();

			Console.Out.WriteLine("Thd  CptAve  AllAve  AllMax");
			// The thread number printed is its list position, starting at 0.
			for (int n = 0; n < loadData.Threads.Count; n++)
			{
				Console.Out.WriteLine("{0, -3} {1: 0.000}  {2: 0.000}  {3: 0.000}", n,
					loadData.Threads[n].ComputesAverageTime, loadData.Threads[n].AllAverageTime, loadData.Threads[n].AllMaxTime);
			}

			Console.Out.WriteLine();

			Console.Out.WriteLine("DmaErrs={0} (Total={1}), SampleCount={2}, RebalCount={3}",
				loadData.DmaErrors, loadData.TotalDmaErrors, loadData.SampleCount, loadData.RebalanceCount);

		}
	}
}
