/*
 * Turns delta input into cue navigator steps on a CueManager. Input passes each
 * DeltaValueEventArgs through a DeltaValueDecoder and calls CueNavigatorSelectNext or
 * CueNavigatorSelectPrevious once per unit of the scaled result; a real value is traced as an
 * error and other event types are ignored. Output is not allowed for this function, and
 * SendToDisplays does nothing.
 */
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.Severity;
using PRIRORA.AudioServer.Remote;
using PRIRORA.Utils.Prirora.Console.LargeFormat;
using PRIRORA.Utils.Prirora.Console.LargeFormat.Gui;
using PRIRORA.Assigner;
using PRIRORA.AudioServer.Remote.Gui;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer.CueAutomation
{
	internal class CueNavigatorScrollAssignerFunction : DisableableAssignerFunction
	{
		protected static readonly SeverityTraceSource s_trace = new SeverityTraceSource(nameof(CueNavigatorScrollAssignerFunction));
		private readonly CueManager m_cueManager;
		private readonly DeltaValueDecoder m_deltaValueDecoder;

		public CueNavigatorScrollAssignerFunction(string name, AssignerRegularity regularity, int regular, int index, CueManager cueManager)
			: base(name, regularity, regular, index, DisplayAs.CommandNavigator, null, InputValidity.Can, OutputValidity.Cant, DisplayUnits.Integer, LedColourType.None, DisplayPurpose.Status)
		{
			m_cueManager = cueManager;
			m_deltaValueDecoder = new DeltaValueDecoder(20, 1);
		}

		protected override void Input(ValueEventArgs e)
		{
			DeltaValueEventArgs deltaValueEvent = e as DeltaValueEventArgs;
			if(deltaValueEvent != null)
			{
				s_trace.TraceEvent(TraceEventType.Information, 0, string.Format("Raw input value {0}", deltaValueEvent.DeltaValue));
				int deltaValue = m_deltaValueDecoder.ProcessDeltaValue(deltaValueEvent);
				s_trace.TraceEvent(TraceEventType.Information, 0, string.Format("Scaled Value {0}", deltaValue));

				if(deltaValue != 0)
				{
					if(deltaValue > 0)
					{
						// One selection step per unit: a scaled value of 3 makes three
						// CueNavigatorSelectNext calls.
						for(int i = 0; i < deltaValue; i++)
							m_cueManager.CueNavigatorSelectNext(false, true);
					}
					else
					{
						// Counts up from the negative value to zero: for -2, i takes -2 and -1,
						// giving two CueNavigatorSelectPrevious calls.
						for(int i = deltaValue; i < 0; i++)
							m_cueManager.CueNavigatorSelectPrevious(false, true);
					}
				}
			}
			else if(e is RealValueEventArgs)
			{
				s_trace.TraceEvent(TraceEventType.Error, 0, "CueNavigatorScrollAssignerFunction.Input received {0} but needs DeltaValueEventArgs", e.GetType());
			}
		}

		protected override void CollatePrepareData()
		{
			DeltaPrepareEventArgs manyDeltaPrep = PrepareData as DeltaPrepareEventArgs;
			// Prepare data that is null or of another type is replaced, so the base collation
			// always works on a DeltaPrepareEventArgs.
			if(manyDeltaPrep == null)
			{
				manyDeltaPrep = new DeltaPrepareEventArgs();
				PrepareData = manyDeltaPrep;
			}

			base.CollatePrepareData();
		}

		public override void SendToDisplays(ValueEventArgs e)
		{
			// do nothing because PrepareSendData will have been called instead
		}
	}
}
