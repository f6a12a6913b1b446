/*
 * Keeps the console's machine name as an assigner value and renames the machine when a new text
 * value arrives. Input passes only text values that differ from the held one to SetName, which
 * asks the host-name utilities to rename the machine. SetName then reports the outcome as an error
 * or a status message. Only on success does it replace the held value and raise
 * ConsoleNameChanged. Every attempt ends by sending the held value to the displays, so after a
 * failure they show the previous name again.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using System.Diagnostics;
using PRIRORA.NetworkUtils;
using PRIRORA.UtilsLib;

namespace PRIRORA.RalneRen.ConsoleName
{
    public class ConsoleNameAssignerFunction : AssignerFunction
    {
        /// <summary>
        /// Raised only after a successful rename, with the new TextValueEventArgs as the event
        /// arguments.
        /// </summary>
        public event EventHandler ConsoleNameChanged;

        public ConsoleNameAssignerFunction(string name, AssignerRegularity regularity, int regular, int index, DisplayAs displayAs, ValueEventArgs initialValue) :
            base(name,
            regularity,
            regular,
            index,
            displayAs,
            initialValue,
            InputValidity.InputValid,
            OutputValidity.OutputValid,
            DisplayUnits.DisplayUnitsUnknown,
            LedColourType.NotSet,
            true)
        {
            // Loads the stored console name during construction, before any rename can be
            // attempted.
            Singleton<PRIRORA.NetworkUtils.Platform.HostNameUtils>.Instance.LoadConsoleNameFromFile();

            PriroraAssert.Assert(initialValue is TextValueEventArgs);
            // If the value is not a TextValueEventArgs and the assert does not stop execution,
            // `as` leaves the held value null.
            CurrentNameValue = initialValue as TextValueEventArgs;
        }

        static readonly SeverityTraceSource trace = new SeverityTraceSource("ConsoleNameAssignerFunction", SourceLevels.Information);
        private TextValueEventArgs _currentNameValue = null;

        public TextValueEventArgs CurrentNameValue
        {
            get => _currentNameValue;
            set => _currentNameValue = value;
        }

        public void UpdateControls()
        {
            SendToDisplays(CurrentNameValue);
        }

        protected override void Input(ValueEventArgs e)
        {
            if (e is TextValueEventArgs inputValue)
            {
                // An input equal to the held value causes no rename and no message; equality is
                // decided by the arguments' own Equals.
                if (!object.Equals(inputValue, CurrentNameValue))
                {
                    SetName(inputValue);
                }
            }
        }

        public void SetName(TextValueEventArgs tv)
        {
            trace.TraceEvent(TraceEventType.Information, 0, "Attempting to set the console name to \"{0}\"", tv.TxtValue);

            bool didSucceed = Singleton<PRIRORA.NetworkUtils.Platform.HostNameUtils>.Instance.SetNewMachineName(tv.TxtValue);

            if (!didSucceed)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Unable to set the console name.");
                SendMessage(new ErrorMsgEventArgs("Cannot set the console name to '" + tv.TxtValue + "' (did you use invalid characters?)", NetworkTypes.MsgAssignerArgs.StatusMessageDuration.Long));
            }
            else
            {
                trace.TraceEvent(TraceEventType.Information, 0, "Successfully set the console name.");
                SendMessage(new StatusMsgEventArgs("Updated the console name to: " + tv.TxtValue, NetworkTypes.MsgAssignerArgs.StatusMessageDuration.Long));
                // The held value changes only here, so a rejected name never replaces the last
                // good one.
                CurrentNameValue = tv;

                ConsoleNameChanged?.Invoke(this, CurrentNameValue);
            }

            // Runs on both branches; after a failure it resends the old name so the displays drop
            // the rejected text.
            this.UpdateControls();
        }
    }
}
