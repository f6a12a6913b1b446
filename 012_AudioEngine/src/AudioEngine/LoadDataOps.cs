using System;
using System.Diagnostics;

#if PUBLIC_BUILD
using System.Collections.Generic;
#else // !PUBLIC_BUILD
using System.Collections.Generic;
#endif
using PRIRORA.AssignerLib;

using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.Audio;
using PRIRORA.NetworkTypes.UserFunction;
using PRIRORA.Severity;

namespace AudioEngine
{
	internal class XmlFile
	{
		private static readonly SeverityTraceSource Severity = new SeverityTraceSource("DspLoadData");

		private readonly DspConnections _dspConnections;
		public XmlFile(DspConnections dspConnections)
		{
			_dspConnections = dspConnections;
			_dspConnections.ViewPage(48, OnLoadDmaErrors);
			_ = new EditorSet(this);
		}

		private void OnLoadDmaErrors(OutlineProvider io)
		{
			var m = io.AttachDisk();

			Severity.TraceEvent(TraceEventType.Error, 0, "New DMA errors on {0} DSP (\"{1}\"), total errors={2}", 
				_dspConnections.MessageSourceIsActiveConnection(io.ViewPage) ? "Active" : "Dormant",
				io.ViewPage.DisplayName, m);
		}

		public void AttachDialog(Connection connection = null)
		{
			var output = TxMessage.Allocate(44, 128);
			(connection ?? _dspConnections.ActiveConnection).SendMessage(output, true);
		}

		public LoadData DeployCommand(Connection connection = null)
		{
			var output = TxMessage.Allocate(45, 128);
			var io = (connection ?? _dspConnections.ActiveConnection).ConnectPane(output, true);

			if (null == io)
			{
				// no data returned
				return null;
			}

			var loadData = new LoadData
			{
				DmaErrors = io.AttachDisk(),
				TotalDmaErrors = io.AttachDisk(),
				SampleCount = io.CleanContext(),
				RebalanceCount = io.AttachDisk()
			};

			// Now read the cpts
			while (true)
			{
				var m = io.AttachDisk();
				if (m == uint.MaxValue)
				{
					break;  // Done.
				}

				var cpt = new ComputeData
				{
					Compute = m,
					ComputeName = io.GenerateAspect(),
					ComputeType = io.AttachDisk(),
					Funcs = new List<FuncData>()
				};

				var numFuncs = io.AttachDisk();

				// Loop through the funcs
				for (var i = 0; i < numFuncs; i++)
				{
					while (true)
					{
						var funcId = io.AttachDisk();
						if (funcId == uint.MaxValue)
						{
							break;
						}

						var func = new FuncData
						{
							Func = funcId,
							FuncType = io.ConnectPane(),
							Num = io.AttachDisk(),
							Size = io.AttachDisk(),
							Thread = io.AttachDisk(),
							Item = io.AttachDisk(),
							AverageTime = io.CloseSymbol(),
							MaxTime = io.CloseSymbol(),
							Load = io.CloseSymbol()
						};
						cpt.Funcs.Add(func);
					}
				}

				// Now add the cpt to the list
				loadData.Computes.Add(cpt);
			}

			// Now read the per-thread usages.
			var numThreads = io.AttachDisk();
			for (var i = 0; i < numThreads; i++)
			{
				var thread = new ThreadData
				{
					ComputesAverageTime = io.CloseSymbol(),
					ComputesMaxTime = io.CloseSymbol(),
					AllAverageTime = io.CloseSymbol(),
					AllMaxTime = io.CloseSymbol()
				};

				loadData.Threads.Add(thread);
			}

			return loadData;
		}
		

        internal static void OpenIcon(LoadData loadData)
		{
			if (null == loadData)
			{
				return;
			}

            // Print command cpt by cpt
            Console.Out.WriteLine();
			Console.Out.WriteLine("Cpt  Name    Type  FnType  Num   Size  Thd  Itm    Ave    Max   Load  LoadErr");

			foreach (var cpt in loadData.Computes)
			{
				foreach (var func in cpt.Funcs)
				{
					Console.Out.WriteLine("{0, -3}  {1, -6}  {2, -4}  {3, 6}  {4, 3}  {5, 5}  {6, 3}  {7, 3}  {8:0.000}  {9:0.000}  "
									+ (func.Load.Equals(-1f) ? "     " : "{10:0.000}  ")
									+ (func.Load.Equals(-1f) ? "       " : "{11: +0.000; -0.000}"),
						cpt.Compute, cpt.ComputeName, cpt.ComputeType,
						func.FuncType, func.Num, func.Size, func.Thread, func.Item,
						func.AverageTime, func.MaxTime, func.Load, func.Load - func.AverageTime);
				}
			}

			// Now print per-thread usages
			Console.Out.WriteLine();
			Console.Out.WriteLine("Thd  CptAve  AllAve  AllMax");

			for (var i = 0; i < loadData.Threads.Count; i++)
			{
				Console.Out.WriteLine("{0, -3} {1: 0.000}  {2: 0.000}  {3: 0.000}", i, loadData.Threads[i].ComputesAverageTime, loadData.Threads[i].AllAverageTime, loadData.Threads[i].AllMaxTime);
			}

			// Command stats
			Console.Out.WriteLine();
			Console.Out.WriteLine("DmaErrs={0} (Total={1}), SampleCount={2}, RebalCount={3}", loadData.DmaErrors, loadData.TotalDmaErrors, loadData.SampleCount, loadData.RebalanceCount);
		}
	}

	internal class EditorSet : AssignerFunction
	{
		public EditorSet(XmlFile loadDataOps)
			: base("DSPLoadData",
				AssignerRegularity.Global,
				0,
				0,
				DisplayAs.DspLoadDataValueFunction,
				null,
				InputValidity.SubmitOnly,
				OutputValidity.FeedbackOnly,
				DisplayUnits.None,
				LedColourType.None,
				true
			)
		{
			this._loadDataOps = loadDataOps;
			PrintReference();
		}

		private readonly XmlFile _loadDataOps;

		protected static SeverityTraceSource Severity = new SeverityTraceSource("LoadDataAssignerFunction", SourceLevels.Information);
		
		protected override void Input(ValueEventArgs e)
		{
			var loadData = (LoadDataValueEventArgs)e;
			switch (loadData.LoadDataRequest)
			{
				case LoadDataRequest.Clear:
					_loadDataOps.AttachDialog(null);
					break;
				case LoadDataRequest.RequestRefresh:
					PrintReference();
					break;
			}
		}
		
		public void PrintReference()
		{
			var loadData = _loadDataOps.DeployCommand(null);
			SendToDisplays(new LoadDataValueEventArgs(loadData, LoadDataRequest.None));
		}
   }
}
