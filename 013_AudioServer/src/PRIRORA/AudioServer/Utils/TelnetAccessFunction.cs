/*
 * Provides a singleton that creates an assigner function named "TelnetAccess", shown as a green
 * switch LED legended "Enable Telnet". The starting state is read from the value loaded from file.
 * Each switch-on press flips the state. Every real change is traced and sent to the displays as
 * LED on or off.
 */
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.Initialisation;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer.Utils
{
	/// <summary>
	/// Singleton class to act as Enable Telnet Client
	/// </summary>
	public class TelnetAccessFunction : Singleton<TelnetAccessFunction>
	{
		/// <summary>
		/// Default constructor
		/// </summary>
		public TelnetAccessFunction()
		{
			// The created function is not kept in any field.
			new EnableTelnetFunction();
		}

		private static readonly SeverityTraceSource _trace = new SeverityTraceSource("TelnetAccessFunction", SourceLevels.Information);

		#region -- Private EnableTelnetFunction class --

		private sealed class EnableTelnetFunction : AssignerFunction
		{
			/// <summary>
			/// assigner function
			/// </summary>
            public EnableTelnetFunction() : base("TelnetAccess", AssignerRegularity.ModalOn, AssignerRegularityHelper.Min(AssignerRegularity.ModalOn), 0, DisplayAs.Bargraph, null, InputValidity.InputOnLedOff, OutputValidity.OutputOnLedOff, DisplayUnits.SwitchLed, LedColourType.FixedGreen, true)
			{
				AddLegends("Enable Telnet");
				// The backing field starts as null, so this first assignment always passes the
				// change check. It sends the loaded state to the displays even when that state is
				// false.
				TelnetEnabled = TelnetAndSeverityInit.TelnetEnabledFromFile;
			}

			protected override void Input(ValueEventArgs e)
			{
				var switchValueEventArgs = e as SwitchValueEventArgs;
				// Only switch-on events toggle the state; switch-off events and other value types
				// are ignored. One press and release therefore flips it once.
				if (switchValueEventArgs != null && switchValueEventArgs.SwitchValue == SwitchEventType.SwitchIsOn)
				{
					TelnetEnabled = !TelnetEnabled;
				}
			}

			#region -- Private members --

			/// <summary>
			/// Null means no state has been set or sent yet, and the getter then reports false.
			/// </summary>
			private bool? _telnetEnabled;

			private bool TelnetEnabled
			{
				get { return _telnetEnabled.GetValueOrDefault(); }
				set
				{
					// A repeated identical value is dropped, so the displays and the trace see
					// only real changes after the first setting.
					if (_telnetEnabled == null || _telnetEnabled.GetValueOrDefault() != value)
					{
						_telnetEnabled = value;
						_trace.TraceEvent(TraceEventType.Information, 0, string.Format("notify all controls - telnet enabled: {0}", _telnetEnabled));
						SendToDisplays(_telnetEnabled.GetValueOrDefault() ? LedValueEventArgs.On : LedValueEventArgs.Off);
					}
				}
			}

			#endregion -- Private members --
		}

		#endregion -- Private EnableTelnetFunction class --
	}
}
