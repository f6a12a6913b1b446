/*
 * Gathers DSP load statistics and reports DSP stream errors. The constructor passes message code
 * 48 with HandlePushMessage to SaveEditor, and each such message is traced as an error naming the
 * active or dormant DSP. GetLoadData sends request 45 and parses the reply into computes, their
 * funcs and per-thread timings; QueryLoad sends request 44 and reads nothing back.
 * LoadDataAssignerFunction exposes both as the DSPLoadData assigner function and sends fetched
 * load data to displays, and PrintLoadData writes a LoadData as console tables.
 */
using System;
using System.Diagnostics;

using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioEngine
{
	internal class LoadDataManager
	{
		#region Members

		private const int dspStreamErrorsMessageCode = 48;

		private static readonly SeverityTraceSource log = new SeverityTraceSource("DspLoadData");
		private readonly DspConnections connections;

		#endregion

		#region Public Methods

		public LoadDataManager(DspConnections connections)
		{
			this.connections = connections;
			this.connections.SaveEditor(dspStreamErrorsMessageCode, HandlePushMessage);

			// connections must already be set here, because the assigner function's constructor
			// calls GetLoadData at once, and that falls back to connections.ActiveConnection.
			new LoadDataAssignerFunction(this);
		}

		#endregion

		#region Private Methods

		private void HandlePushMessage(PluginSettings message)
		{
			uint totalDmaErrors = message.SaveEditor();
			log.TraceEvent(TraceEventType.Error, 0, "New DMA errors on {0} DSP (\"{1}\"), total errors={2}", connections.MessageSourceIsActiveConnection(message.NavigateForm) ? "Active" : "Dormant", message.NavigateForm.DisplayName, totalDmaErrors);
		}

		#endregion

		#region Methods

		/// <summary>
		/// With no connection given, the request goes to the active connection.
		/// </summary>
		public void QueryLoad(Connection connection = null)
		{
			TxMessage queryMessage = TxMessage.Allocate(44, 128);

			(connection ?? connections.ActiveConnection).SendMessage(queryMessage, true);
		}

		public LoadData GetLoadData(Connection connection = null)
		{
			TxMessage queryMessage = TxMessage.Allocate(45, 128);

			PluginSettings message = (connection ?? connections.ActiveConnection).DisableOutline(queryMessage, true);
			// With no reply, null is returned, and UpdateLoadData then sends that null on to
			// displays.
			if (message == null)
			{
				return null;
			}

			LoadData loadData = new LoadData();


			loadData.DmaErrors = message.SaveEditor();
			loadData.TotalDmaErrors = message.SaveEditor();
			loadData.SampleCount = message.FindContext();
			loadData.RebalanceCount = message.SaveEditor();

			// There is no compute count up front; the list ends with a uint.MaxValue marker where
			// the next compute number would be.
			while (true)
			{
				uint compute = message.SaveEditor();
				if (compute == uint.MaxValue)
				{
					break;
				}

				ComputeData computeData = new ComputeData();
				computeData.Compute = compute;
				computeData.ComputeName = message.TestMemory();
				computeData.ComputeType = message.SaveEditor();
				computeData.Funcs = new System.Collections.Generic.List<FuncData>();

				uint funcsCount = message.SaveEditor();
				// funcsCount counts groups, not funcs: each group is a run of funcs closed by its
				// own uint.MaxValue marker. For example, a count of 2 with runs of 3 and 1 gives 4
				// FuncData entries in one list.
				for (int count = 0; count < funcsCount; ++count)
				{
					uint func;
					while ((func = message.SaveEditor()) != uint.MaxValue)
					{
						FuncData funcData = new FuncData();
						funcData.Func = func;
						funcData.FuncType = message.SplitPackage();
						funcData.Num = message.SaveEditor();
						funcData.Size = message.SaveEditor();
						funcData.Thread = message.SaveEditor();
						funcData.Item = message.SaveEditor();
						funcData.AverageTime = message.IncreaseStream();
						funcData.MaxTime = message.IncreaseStream();
						funcData.Load = message.IncreaseStream();
						computeData.Funcs.Add(funcData);
					}
				}

				loadData.Computes.Add(computeData);
			}

			// After the compute marker comes a plain count of thread records, each made of four
			// timing values.
			uint threadsCount = message.SaveEditor();

			for (int count = 0; count < threadsCount; count++)
			{
				ThreadData threadData = new ThreadData();
				threadData.ComputesAverageTime = message.IncreaseStream();
				threadData.ComputesMaxTime = message.IncreaseStream();
				threadData.AllAverageTime = message.IncreaseStream();
				threadData.AllMaxTime = message.IncreaseStream();
				loadData.Threads.Add(threadData);
			}

			return loadData;
		}

		internal static void PrintLoadData(LoadData loadData)
		{
			if (loadData == null)
				return;

			Console.Out.WriteLine();
			Console.Out.WriteLine("Cpt  Name    Type  FnType  Num   Size  Thd  Itm    Ave    Max   Load  LoadErr");

			for (int computeCount = 0; computeCount < loadData.Computes.Count; computeCount++)
			{
				for (int funcCount = 0; funcCount < loadData.Computes[computeCount].Funcs.Count; funcCount++)
				{
					// A Load of exactly -1.0 blanks both the Load and LoadErr columns. Otherwise
					// LoadErr shows Load minus AverageTime with a sign; for example, Load 0.500
					// and Ave 0.450 print +0.050.
					Console.Out.WriteLine(
						"{0, -3}  {1, -6}  {2, -4}  {3, 6}  {4, 3}  {5, 5}  {6, 3}  {7, 3}  {8:0.000}  {9:0.000}  " +
							(loadData.Computes[computeCount].Funcs[funcCount].Load.Equals(-1.0f) ? "     " : "{10:0.000}  ") +
							(loadData.Computes[computeCount].Funcs[funcCount].Load.Equals(-1.0f) ? "       " : "{11: +0.000; -0.000}"),
						loadData.Computes[computeCount].Compute,
						loadData.Computes[computeCount].ComputeName,
						loadData.Computes[computeCount].ComputeType,
						loadData.Computes[computeCount].Funcs[funcCount].FuncType,
						loadData.Computes[computeCount].Funcs[funcCount].Num,
						loadData.Computes[computeCount].Funcs[funcCount].Size,
						loadData.Computes[computeCount].Funcs[funcCount].Thread,
						loadData.Computes[computeCount].Funcs[funcCount].Item,
						loadData.Computes[computeCount].Funcs[funcCount].AverageTime,
						loadData.Computes[computeCount].Funcs[funcCount].MaxTime,
						loadData.Computes[computeCount].Funcs[funcCount].Load,
						loadData.Computes[computeCount].Funcs[funcCount].Load - loadData.Computes[computeCount].Funcs[funcCount].AverageTime);
				}
			}

			Console.Out.WriteLine();
			Console.Out.WriteLine("Thd  CptAve  AllAve  AllMax");
			for (int cpuCount = 0; cpuCount < loadData.Threads.Count; cpuCount++)
			{
				// The thread number printed is the record's position in the Threads list.
				Console.Out.WriteLine("{0, -3} {1: 0.000}  {2: 0.000}  {3: 0.000}",
					cpuCount,
					loadData.Threads[cpuCount].ComputesAverageTime,
					loadData.Threads[cpuCount].AllAverageTime,
					loadData.Threads[cpuCount].AllMaxTime);
			}

			Console.Out.WriteLine();
			Console.Out.WriteLine("DmaErrs={0} (Total={1}), SampleCount={2}, RebalCount={3}", loadData.DmaErrors, loadData.TotalDmaErrors, loadData.SampleCount, loadData.RebalanceCount);
		}

		#endregion
	}

	internal class LoadDataAssignerFunction : AssignerFunction
	{
		#region Members

		private readonly LoadDataManager loadDataManager;

		protected static SeverityTraceSource log = new SeverityTraceSource("LoadDataAssignerFunction", SourceLevels.Information);

		#endregion

		public LoadDataAssignerFunction(LoadDataManager loadDataManager)
			: base("DSPLoadData", AssignerRegularity.OnNewValue, 0, 0, DisplayAs.DSPComputers, null, InputValidity.LoadDataType, OutputValidity.LoadDataType, DisplayUnits.None, LedColourType.None, true)
		{
			this.loadDataManager = loadDataManager;
			// Displays get load data once at creation, before any request arrives.
			UpdateLoadData();
		}

		protected override void Input(ValueEventArgs e)
		{
			// A ValueEventArgs of any other type fails this cast with InvalidCastException.
			// Requests other than the two below, such as LoadReceived, are ignored.
			switch (((LoadDataValueEventArgs)e).LoadDataRequest)
			{
				case LoadDataRequest.QueryLoad:
					loadDataManager.QueryLoad();
					break;

				case LoadDataRequest.RequestLoadData:
					UpdateLoadData();
					break;

				default:
					//Do Nothing
					break;
			}
		}

		public void UpdateLoadData()
		{
			LoadData loadData = loadDataManager.GetLoadData();
			SendToDisplays(new LoadDataValueEventArgs(loadData, LoadDataRequest.LoadReceived));
		}
	}
}
