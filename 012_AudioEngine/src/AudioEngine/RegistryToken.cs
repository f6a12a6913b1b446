/*
 * Assigner function for DSP load data. A Request input only asks the back end, through
 * LineHelper.IncreaseAction. A Flush input, and construction, fetch the reply through CloseStub at
 * once and publish it to displays.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioEngine
{
	internal class RegistryToken : PRIRORA.AssignerLib.AssignerFunction
	{
		private readonly LineHelper loadDataHandler;

		public RegistryToken(LineHelper handler)
			: base("DSPLoadData", AssignerRegularity.AudioEngineDsp, 0, 0, DisplayAs.LoadDataRequestFunc)
		{
			loadDataHandler = handler;

			BuildFunctionAndClonePane();
		}

		protected static SeverityTraceSource trace = new SeverityTraceSource("LoadDataAssignerFunction",System.Diagnostics.SourceLevels.Information);

		protected override void Input(ValueEventArgs e)
		{
			// The cast throws if the input is not LoadDataValueEventArgs, and any other request
			// value is ignored.
			var dataReq = (LoadDataValueEventArgs) e;

			switch (dataReq.LoadDataRequest)
			{
				case LoadDataRequest.Request:
				{
					// Ask the back-end for load data
					loadDataHandler.IncreaseAction();
					break;
				}
				case LoadDataRequest.Flush:
				{
					BuildFunctionAndClonePane();
					break;
				}
			}
		}

		/// <summary>
		/// The reply is published even when it is null, so displays also receive the case where no
		/// load data exists.
		/// </summary>
		public void BuildFunctionAndClonePane()
		{
			var loadData = loadDataHandler.CloseStub();

			this.SendToDisplays(new LoadDataValueEventArgs(loadData, LoadDataRequest.Data));
		}
	}
}
