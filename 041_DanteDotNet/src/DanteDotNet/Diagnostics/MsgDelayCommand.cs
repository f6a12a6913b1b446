/*
 * Adds a MsgDelay console command that reads a millisecond count from the interpreter's current
 * line and passes it to the ConMon client's message thread diagnostic delay.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;
using PRIRORA.UtilsLib;
using Client = PRIRORA.DanteDotNet.ConMon.Client;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class MsgDelayCommand : Command
    {
        public MsgDelayCommand()
        {
        }

        public override CmdBase Cmd => new Cmd("MsgDelay", "Set Diagnostic Message Delay in MS.", SetMessageDelay);

        private void SetMessageDelay()
        {
            // The value is read straight from the shared interpreter instance, so the end-of-line
            // check must come before GetInt; with nothing typed, the command prints a message and
            // changes nothing.
            if (Singleton<Interp>.Instance.EndOfLine())
            {
                Console.WriteLine("Missing time in ms paramaeter");
                return;
            }
            int delayMs;
            Singleton<Interp>.Instance.GetInt(out delayMs);
            // Negative entries are refused, as the cast to uint would turn them into a large delay;
            // for example -1 would become 4294967295.
            if (delayMs < 0)
            {
                Console.WriteLine("Time in ms must not be negative");
                return;
            }
            Client.SetMessageThreadDiagnosticDelay((uint) delayMs);
        }
    }
}
