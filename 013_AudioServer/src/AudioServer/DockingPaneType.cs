/*
 * Routes pack selections from the assigner to the system-wide audio processing pack: Input hands
 * an enum-valued event to the SystemAudioProcessingPack singleton, which decides whether the pack
 * is selected, and logs any other event type as an error.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioServer.SystemCapabilities;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System.Diagnostics;

namespace AudioServer
{
	class DockingPaneType : EnumAssignerFunction<AudioProcessingPack>
	{
		public DockingPaneType(string name, AssignerRegularity regularity, int instance, int disableBehaviours,
			AudioProcessingPack initialPack, AudioProcessingPack[] packOptions)
			: base(name, regularity, instance, disableBehaviours, initialPack, packOptions)
		{
		}

		private static readonly SeverityTraceSource manager = new SeverityTraceSource("AudioProcessingPackAssignerFunction");

		protected override void Input(ValueEventArgs e)
		{
			if (e is EnumValueEventArgs<AudioProcessingPack> argument)
			{
				Singleton<SystemAudioProcessingPack>.Instance.AttemptToSelectPack(argument);
			}
			else
			{
				// The event is dropped after logging, and no selection is attempted.
				manager.TraceEvent(TraceEventType.Error, 0, $"Received invalid event args: {e}");
			}
		}
	}
}
