/*
 * Requests DSP load statistics over a DSP connection, decodes the reply into a LoadData tree, and
 * can print that tree as console tables. DatabaseCollection also registers a handler that logs DMA
 * error counts from incoming message 48. Its constructor creates an ImageStack, which at once
 * requests load data and forwards it to displays. ImageStack handles LoadDataRequest input in two
 * ways: it sends message 44 through UncheckStream, or it requests load data again through
 * LoadMenu. PartitionStream holds the static flag that firmware updates set and release with
 * Interlocked calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioEngineLib.PacMech;
using PRIRORA.AudioEngineLib.UsbBlaster;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
	internal class DatabaseCollection
	{
		private static readonly SeverityTraceSource log = new SeverityTraceSource("DspLoadData");
		private readonly DspConnections dspConnections;

		public DatabaseCollection(DspConnections dspConnections)
		{
			this.dspConnections = dspConnections;

			// Every message with id 48 from any connection reaches this handler; the active or
			// dormant source only changes the log text.
			this.dspConnections.RegisterNetReceiver(48, this.NetMsgDspLoadDataRspHandler);

			// The ImageStack constructor sends a load request straight away, so the request goes
			// out during construction and uses dspConnections.ActiveConnection; the instance is
			// not stored in a field.
			new ImageStack(this);
		}

		private void NetMsgDspLoadDataRspHandler(NetMessage netMessage)
		{
			// The payload is one unsigned 32-bit total, and it is logged at error level on every
			// message, with no comparison to earlier values.
			UInt32 dmaErrors = netMessage.ReadU32();
			log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "New DMA errors on {0} DSP (\"{1}\"), total errors={2}",
				this.dspConnections.MessageSourceIsActiveConnection(netMessage.Connection) ? "Active" : "Dormant", netMessage.Connection.DisplayName, dmaErrors);
		}

		public void UncheckStream(Connection connection = null)
		{
			TxMessage msg = TxMessage.Allocate(44, 128);
			(connection ?? this.dspConnections.ActiveConnection).SendMessage(msg, true); // send to all modules
		}

		/// <summary>
		/// Send a request to obtain the DSP load data for given connection/DSP.  If no connection is specified, then the
		/// request is sent to the active connection.
		/// </summary>
		/// <param name="connection">Connection specifying the module which we want load data from or null if we want load data from the active connection.</param>
		/// <returns>LoadData instance received from server, or null if there was a problem</returns>
		public LoadData LoadMenu(Connection connection = null)
		{
			// send request message
			TxMessage msg = TxMessage.Allocate(45, 128);
			// A null reply is treated as failure, and LoadMenu returns null before reading any
			// field.
			NetMessage rxMessage = (connection ?? this.dspConnections.ActiveConnection).SendMessageWithReply(msg, true); // send to all modules

			if (rxMessage == null)
			{
				return null;
			}

			// Header fields must be read in wire order: two U32 error counts, then a U64 sample
			// count, then a U32 rebalance count.
			LoadData loadData = new LoadData
			{
				DmaErrors = rxMessage.ReadU32(),
				TotalDmaErrors = rxMessage.ReadU32(),
				SampleCount = rxMessage.ReadU64(),
				RebalanceCount = rxMessage.ReadU32()
			};

			// get compute load
			uint computeIndex;
			// Compute records repeat until a compute index of UInt32.MaxValue arrives; that value
			// ends the list and is not stored.
			while (true)
			{
				computeIndex = rxMessage.ReadU32();
				if (computeIndex == UInt32.MaxValue)
				{
					break;
				}

				ComputeData computeData = new ComputeData
				{
					Compute = computeIndex,
					ComputeName = rxMessage.ReadString(),
					ComputeType = rxMessage.ReadU32(),
					Funcs = new List<FuncData>()
				};
				UInt32 numFuncs = rxMessage.ReadU32();

				// For each of the numFuncs entries, the inner loop reads function records until
				// its own UInt32.MaxValue terminator, so each compute holds numFuncs terminated
				// groups; when numFuncs is 0, no function data or terminator is read.
				for (Int32 funcNum = 0; funcNum < numFuncs; funcNum++)
				{
					while (true)
					{
						UInt32 funcIndex = rxMessage.ReadU32();
						if (funcIndex == UInt32.MaxValue)
						{
							break;
						}

						// Fields are read in exactly this order, and FuncType is the only 16-bit
						// field, so reordering it or widening it would misalign every later read.
						computeData.Funcs.Add(new FuncData
						{
							Func = funcIndex,
							FuncType = rxMessage.ReadU16(),
							Num = rxMessage.ReadU32(),
							Size = rxMessage.ReadU32(),
							Thread = rxMessage.ReadU32(),
							Item = rxMessage.ReadU32(),
							AverageTime = rxMessage.ReadF32(),
							MaxTime = rxMessage.ReadF32(),
							Load = rxMessage.ReadF32(),
						});
					}
				}

				loadData.Computes.Add(computeData);
			}

			// get per-thread base load, i.e. all load not counted under the compute load
			uint numThreads = rxMessage.ReadU32();

			// Thread records have a count before them instead of a terminator, and each holds four
			// F32 values; a record's position in the list is the thread number that
			// GenerateAssembly prints.
			for (Int32 threadnum = 0; threadnum < numThreads; threadnum++)
			{
				ThreadData threadData = new ThreadData
				{
					ComputesAverageTime = rxMessage.ReadF32(),
					ComputesMaxTime = rxMessage.ReadF32(),
					AllAverageTime = rxMessage.ReadF32(),
					AllMaxTime = rxMessage.ReadF32()
				};

				loadData.Threads.Add(threadData);
			}

			return loadData;
		}

		/// <summary>
		/// Prints the load tree as fixed-width console tables; a null argument, which a failed
		/// LoadMenu returns, prints nothing.
		/// </summary>
		internal static void GenerateAssembly(LoadData netLoadData)
		{
			if (netLoadData == null)
			{
				return;
			}

			System.Console.Out.WriteLine();
			System.Console.Out.WriteLine("Cpt  Name    Type  FnType  Num   Size  Thd  Itm    Ave    Max   Load  LoadErr");
			foreach (ComputeData computeData in netLoadData.Computes)
			{
				foreach (FuncData funcData in computeData.Funcs)
				{
					// A Load of exactly -1 leaves both the Load and LoadErr columns blank;
					// otherwise LoadErr is Load minus AverageTime with an explicit sign, so Load
					// 0.500 and Ave 0.400 print +0.100.
					System.Console.Out.WriteLine(
						"{0, -3}  {1, -6}  {2, -4}  {3, 6}  {4, 3}  {5, 5}  {6, 3}  {7, 3}  {8:0.000}  {9:0.000}  " +
						(funcData.Load.Equals(-1f) ? "     " : "{10:0.000}  ")  +
						(funcData.Load.Equals(-1f) ? "       " : "{11: +0.000; -0.000}"),
						computeData.Compute, computeData.ComputeName, computeData.ComputeType,
						funcData.FuncType, funcData.Num, funcData.Size, funcData.Thread, funcData.Item,
						funcData.AverageTime, funcData.MaxTime, funcData.Load, funcData.Load - funcData.AverageTime);
				}
			}

			System.Console.Out.WriteLine();
			System.Console.Out.WriteLine("Thd  CptAve  AllAve  AllMax");
			for (int threadNum = 0; threadNum < netLoadData.Threads.Count; threadNum++)
			{
				System.Console.Out.WriteLine("{0, -3} {1: 0.000}  {2: 0.000}  {3: 0.000}",
					threadNum, netLoadData.Threads[threadNum].ComputesAverageTime,
					netLoadData.Threads[threadNum].AllAverageTime, netLoadData.Threads[threadNum].AllMaxTime);
			}

			System.Console.Out.WriteLine();
			System.Console.Out.WriteLine("DmaErrs={0} (Total={1}), SampleCount={2}, RebalCount={3}", netLoadData.DmaErrors, netLoadData.TotalDmaErrors,
				netLoadData.SampleCount, netLoadData.RebalanceCount);
		}
	}

	internal class ImageStack : AssignerFunction
	{
		private readonly DatabaseCollection dspLoadData;

		/// <summary>
		/// Takes no data input and gives data output; the constructor publishes a first snapshot
		/// through JoinImage.
		/// </summary>
		public ImageStack(DatabaseCollection dspLoadData) 
			: base("DSPLoadData", AssignerRegularity.Static, 0, 0, DisplayAs.DspLoadData, null, InputValidity.NoData, OutputValidity.Data)
		{
			this.dspLoadData = dspLoadData;
            this.JoinImage();
		}

		protected static SeverityTraceSource parentLog = new SeverityTraceSource("LoadDataAssignerFunction", System.Diagnostics.SourceLevels.Information);

		protected override void Input(ValueEventArgs e)
		{
			// The cast assumes every input is a LoadDataValueEventArgs; request values other than
			// Uncheck and Load are ignored.
			switch (((LoadDataValueEventArgs)e).LoadDataRequest)
			{
				case LoadDataRequest.Uncheck:
					this.dspLoadData.UncheckStream();
					break;
				case LoadDataRequest.Load:
					this.JoinImage();
					break;
			}
		}

		public void JoinImage()
		{
			// A failed request yields null, and that null is still sent to displays inside a
			// LoadDataValueEventArgs.
			LoadData netLoadData = this.dspLoadData.LoadMenu();
			this.SendToDisplays(new LoadDataValueEventArgs(netLoadData));
		}
	}

	/// <summary>
	/// Firmware update requests set this static counter from 0 to 1 with
	/// Interlocked.CompareExchange, and the update thread decrements it when it ends, so 0 means no
	/// update is running.
	/// </summary>
	internal class PartitionStream
	{
		// atomic int to prevent multiple threads simultaneously updating firmware
		public static Int32 parentUri;
	}
}
