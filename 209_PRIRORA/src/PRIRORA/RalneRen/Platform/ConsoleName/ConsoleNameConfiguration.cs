using System;
using System.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.Platform;
using PRIRORA.SystemStartSequencerClientLib;
using PRIRORA.UtilsLib;

namespace PRIRORA.RalneRen.Platform.ConsoleName
{
    /// <summary>
    /// Holds the configuration object for the console name.
    /// </summary>
    public class ConsoleNameConfiguration : Singleton<ConsoleNameConfiguration>
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("ConsoleNameConfiguration", SourceLevels.Information);
        private ConsoleNameAssignerFunction? consoleNameAssigner;

        /// <summary>
        /// The current machine name
        /// </summary>
        public string CurrentMachineName => ProcessUtil.MachineName;



        /// <summary>
        /// stage two init!
        /// </summary>
        public void Initialise()
        {
            // Initialise must run only once, because a second call would create a second assigner
            // and register the commands again.
            PriroraAssert.Assert(consoleNameAssigner == null, "We have already been initialised.");

            TextValueEventArgs currentConfiguration = new(CurrentMachineName);
            // The assigner is seeded with the current machine name, so it starts from the live
            // value rather than a stored one.
            consoleNameAssigner = new ConsoleNameAssignerFunction("ConsoleNameSetting", AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsString, currentConfiguration);
            consoleNameAssigner.ConsoleNameChanged += OnConsoleNameChanged;

            AddCommands();
        }

        /// <summary>
        /// Respond to a change in the console name
        /// </summary>
        /// <param name="sender">the console name</param>
        /// <param name="e">the event args</param>
        private void OnConsoleNameChanged(object? sender, EventArgs e)
        {
            // Any name change shuts down the whole system, so the new name takes effect at the
            // next start.
            trace.TraceEvent(TraceEventType.Information, 0, "Console name changed. Shutting down.");

            // First try to shut the console down politely.
            if (!SystemStartSequencerClient.Instance.RequestExitAndShutdown())
            {
                trace.TraceEvent(TraceEventType.Warning, 0, "SSS failed to shut us down so calling PowerOff directly!");
                // Falls back to a hard power-off so that the system never keeps running under a
                // name it has just been told to change.
                PowerManagement.PowerOff();
            }

            // Note if the shutdown worked then this will never return - the console will be terminated.
        }

        /// <summary>
        /// Add a command to allow the machine name to be set
        /// </summary>
        private void AddCommands()
        {
            // Obtain the command interpreter
            Interp interpreter = Singleton<Interp>.Instance;

            // Add a command interpreter level - this is where the *level* of the commands is set.
            CmdLevel level = interpreter.FindOrAddLevel("ConsoleName", "Console naming commands");

            // Registered under the "ConsoleName" level; FindOrAddLevel reuses that level if it
            // already exists.
            level.AddCmd(new Cmd("Show", "Show the current console name", ShowNameCommand));
            level.AddCmd(new Cmd("Set",
                                 "Set the current console name. This command will also shut the system down.",
                                 SetNameCommand,
                                 new MandatoryArgument("name", "New name")));
        }

        /// <summary>
        /// Run the "set name" command.
        /// </summary>
        /// <param name="argumentValues">Arguments to this command.</param>
        private void SetNameCommand(UserArgumentValues argumentValues)
        {
            // When the argument is missing, no name is set and the command does nothing.
            string newValue = "";

            if (argumentValues.GetValueForArgument("name", out newValue))
            {
                // Calling this can shut the system down through OnConsoleNameChanged, so this call
                // may never return.
                consoleNameAssigner!.SetName(new TextValueEventArgs(newValue));
            }
        }

        /// <summary>
        /// Run the "show name" command.
        /// </summary>
        private void ShowNameCommand()
        {
            // Reports the live machine name instead of a value cached by the assigner.
            Console.WriteLine("Current name is \"{0}\"", CurrentMachineName);
        }

    }
}
