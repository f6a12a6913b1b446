/*
 * Links stored load data and the displays through an assigner function named DSPLoadData. Data is
 * read from the settings and pushed to the displays at construction and on a LoadData request,
 * while a SaveData request passes the save to the settings.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using System.Diagnostics;

namespace AudioEngine {
	internal class DialogLoader : AssignerFunction
	{
		protected static SeverityTraceSource firstName = new SeverityTraceSource("LoadDataAssignerFunction", SourceLevels.Information, true, false);

		private AddinSettings settings;

		public DialogLoader(AddinSettings settings) : base("DSPLoadData", AssignerRegularity.Constant, 0, 0, DisplayAs.Internal, null, InputValidity.Valid, OutputValidity.Valid, DisplayUnits.Linear, LedColourType.OnOff, true)
		{
			this.settings = settings;
			this.AddCommand();
		}

		protected override void Input(ValueEventArgs e)
		{
			// The cast throws InvalidCastException if any other argument type arrives here.
			LoadDataValueEventArgs loadDataValueEventArg = (LoadDataValueEventArgs)e;
			switch (loadDataValueEventArg.LoadDataRequest)
			{
				case LoadDataRequest.SaveData:
				{
					this.settings.PrintStub(null);
					return;
				}
				case LoadDataRequest.LoadData:
				{
					this.AddCommand();
					return;
				}
				default:
				{
					return;
				}
			}
		}

		public void AddCommand()
		{
			LoadData loadDatum = this.settings.DisconnectAspect(null);
			// Outgoing data always carries LoadDataRequest.Empty; only the requests arriving in
			// Input select an action.
			base.SendToDisplays(new LoadDataValueEventArgs(loadDatum, LoadDataRequest.Empty));
		}
	}
}
