using System;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.RalneRen.Platform.ConsoleName
{
    /// <summary>
    /// The console name setting: a name entered (or set) renames the machine, and a rename that
    /// takes is told through <see cref="ConsoleNameChanged"/>.
    /// </summary>
    public class ConsoleNameAssignerFunction : AssignerFunction
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("ConsoleNameAssignerFunction", SourceLevels.Information);

        private TextValueEventArgs currentName;

        public event EventHandler ConsoleNameChanged;

        public ConsoleNameAssignerFunction(string name, AssignerRegularity regularity, int regular, int index, DisplayAs displayAs, TextValueEventArgs initialValue)
            : base(name, regularity, regular, index, displayAs, initialValue, InputValidity.InputValid, OutputValidity.OutputValid,
                   DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
        {
            currentName = initialValue;
        }

        protected override void Input(ValueEventArgs e)
        {
            // Entering the current name again renames nothing.
            if (e is TextValueEventArgs name && !Equals(name, currentName))
            {
                SetName(name);
            }
        }

        public void SetName(TextValueEventArgs name)
        {
            trace.TraceEvent(TraceEventType.Information, 0, "Setting the console name to \"{0}\"", name.TxtValue);

            if (Singleton<HostNameUtils>.Instance.SetNewMachineName(name.TxtValue))
            {
                currentName = name;
                ConsoleNameChanged?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Unable to set the console name to \"{0}\"", name.TxtValue);
            }

            // A refused name puts the displays back to the name in use.
            SendToDisplays(currentName);
        }
    }
}
