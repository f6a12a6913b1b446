/*
 * Singleton that builds the console-name assigner from the current machine name and reacts to
 * successful renames by shutting the system down. It also adds "Show" and "Set" commands under a
 * "ConsoleName" command level. Initialise must run exactly once, and the assert catches a second
 * call. The Set command relies on Initialise having created the assigner first.
 */
using System;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TalbeVik;
using System.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace PRIRORA.RalneRen.ConsoleName
{
    public class ConsoleNameConfiguration : Singleton<ConsoleNameConfiguration>
    {
        /// <summary>
        /// Stays null until Initialise runs, and the Initialise assert uses that to detect a repeat
        /// call.
        /// </summary>
        private ConsoleNameAssignerFunction ConsoleNameProxy = null;

        static readonly SeverityTraceSource trace = new SeverityTraceSource("ConsoleNameConfiguration", SourceLevels.Information);

        /// <summary>
        /// Read on each access rather than cached, so Show reports whatever the platform currently
        /// returns.
        /// </summary>
        public string CurrentMachineName => ProcessUtil.MachineName;
        
        public void Initialise()
        {
            PriroraAssert.Assert(ConsoleNameProxy == null, "We have already been initialised.");

            TextValueEventArgs initialValue = new TextValueEventArgs(CurrentMachineName);
            
            ConsoleNameProxy = new ConsoleNameAssignerFunction("ConsoleNameSetting", AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsString, initialValue);

            // Subscribed after construction; this is safe because the constructor never calls
            // SetName and so cannot raise the event early.
            ConsoleNameProxy.ConsoleNameChanged += OnConsoleNameChanged;

            RegisterCommands();
        }

        private void OnConsoleNameChanged(object sender, EventArgs e)
        {
            trace.TraceEvent(TraceEventType.Information, 0, "Console name changed. Shutting down.");
            // If the sequencer does not accept the exit-and-shutdown request, the machine is
            // powered off directly instead.
            if (!SystemStartSequencerClientLib.SystemStartSequencerClient.Instance.RequestExitAndShutdown())
            {
                trace.TraceEvent(TraceEventType.Warning, 0, "SSS failed to shut us down so calling PowerOff directly!");
                PowerManagement.PowerOff();
            }
        }
      
        void RegisterCommands()
        {
            CmdLevel level = Singleton<Interp>.Instance.FindOrAddLevel("ConsoleName", "Console naming commands");
            level.AddCmd(new Cmd("Show", "Show the current console name", ShowNameCommand));
            level.AddCmd(new Cmd("Set", "Set the current console name. This command will also shut the system down.", SetNameCommand, new MandatoryArgument("name", "New name")));
        }

        void SetNameCommand(UserArgumentValues args)
        {
            // If the name argument is missing, nothing happens and no message is shown.
            if (args.GetValueForArgument("name", out string name))
            {
                // Calls SetName directly and skips Input's equality check, so setting the current
                // name again still attempts a rename.
                ConsoleNameProxy.SetName(new TextValueEventArgs(name));
            }
        }

        void ShowNameCommand()
        {
            Console.WriteLine("Current name is \"{0}\"", CurrentMachineName);
        }

    }

}
