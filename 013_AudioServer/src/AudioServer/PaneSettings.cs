using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioServer.ProductionAutomation;
using PRIRORA.AssignerLib;
using PRIRORA.ConsoleIO;

namespace AudioServer
{
	/// <summary>
	/// A prod auto assigner which sends state to ProdAutoMessage.
	/// </summary>
	abstract class PaneSettings : AssignerControl
	{
		PRIRORA.NetworkTypes.ValueEventArgs currentPropStore;
		bool activeLine;
		bool query;
		bool parentColor;
		PaneSettings containerEnabled;
		readonly bool nameList;

		protected static readonly PRIRORA.Severity.SeverityTraceSource syncObjectPosition = new PRIRORA.Severity.SeverityTraceSource("ProdAutoAssignerControl");

		protected PaneSettings(PRIRORA.NetworkTypes.ControlId queryHeader, bool currentKeywords = false)
			: base(queryHeader)
		{
			nameList = currentKeywords;
			// All three state flags start false, so until the first Prepare the control reports
			// invalid output and input and no touch.
			OutputValid = false;
			InputValid = false;
			FunctionTouched = false;
		}

		/// <summary>
		/// The most recent control value.
		/// </summary>
		public PRIRORA.NetworkTypes.ValueEventArgs LastValue
		{
			get { return currentPropStore; }
			private set { currentPropStore = value; }
		}
		protected bool OutputValid
		{
			get { return activeLine; }
			private set { activeLine = value; }
		}
		bool InputValid
		{
			get { return query; }
			set { query = value; }
		}
		protected bool FunctionTouched
		{
			get { return parentColor; }
			private set { parentColor = value; }

		}

		/// <inheritdoc />
		public override void Display(PRIRORA.NetworkTypes.ValueEventArgs e)
		{
			LastValue = e;
			// Every new display value is reported, whatever the validity flags are.
			RebuildOptions();
		}

		/// <inheritdoc />
		public override void Prepare(PRIRORA.NetworkTypes.PrepareEventArgs e)
		{
			bool stateChanged = OutputValid != (e.OutputValid == OutputValidity.Valid) || FunctionTouched != e.IsTouched;
			OutputValid = e.OutputValid == OutputValidity.Valid;
			InputValid = e.InputValid == InputValidity.Valid;
			FunctionTouched = e.IsTouched;

			// A report is pushed when input is invalid or when touch or output validity changed.
			if (!InputValid || stateChanged)
			{
				RebuildOptions();
			}
		}

		/// <summary>
		/// If ReportChanges is set to true, adds this control (or the control
		/// set to report in its place) to ProdAutoSystem's ValuePusher.
		/// </summary>
		void RebuildOptions()
		{
			if (ProdAutoSystem.TheSystem.CommsConfig.ReportChanges)
			{
				ProdAutoSystem.TheSystem.ControlValuePusher.JoinCommand(containerEnabled ?? this);
			}
		}

		/// <summary>
		/// Sets the control that is reported in place of this one when its state changes.
		/// </summary>
		public void BatchBuildMemory(PaneSettings queryHeader)
		{
			containerEnabled = queryHeader;
		}

		/// <summary>
		/// Applies to this control the received value.
		/// </summary>
		/// <param name="queryHeader">The value to apply.</param>
		protected void DisableTeltanex(ValueEventArgs queryHeader)
		{
			// The value is applied when either the system-wide setting or the flag given at
			// construction allows it; otherwise it is only logged as discarded.
			var other = ProdAutoSystem.TheSystem.Config.JoinCommand || nameList;
			if (other)
			{
				Send(queryHeader);
			}
			// The check avoids formatting the trace message when Information tracing is off.
			if (syncObjectPosition.Switch.ShouldTrace(TraceEventType.Information))
			{
				syncObjectPosition.TraceEvent(TraceEventType.Information, 0, "Received and {0} value {1} for control {2}", other ? "applied" : "discarded", queryHeader, Id);
			}
		}

		/// <summary>
		/// Implement this function in derived classes to send state.
		/// </summary>
		public abstract void AddAssistant();
	}

}
