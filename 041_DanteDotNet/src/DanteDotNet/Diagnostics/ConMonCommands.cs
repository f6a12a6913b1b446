/*
 * Builds a "Conmon" command level and fills it with the ConMon diagnostic commands when an
 * instance is constructed; the class is exported as an ICommand through MEF. AddToLevel then
 * attaches that one prebuilt level under whatever level the host passes in. Two commands are
 * defined here: one starts or stops the client's diagnostic summary thread, and one connects a
 * manager client, optionally reconfigures its network interfaces and prints the manager's status
 * through ManagerPrinter. Each Cmd getter returns a new command object that binds a name, a help
 * text, a handler and any arguments.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;

using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.DanteDotNet.Network;
using PRIRORA.DanteDotNet.Profiling;

using SolteRen;
using SolteRen.Browsing;
using SolteRen.ConMon;

using TraceEventType = System.Diagnostics.TraceEventType;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    using PRIRORA.DanteDotNet.Diagnostics;
    using PRIRORA.DanteDotNet.Diagnostics.ConMon;
    using PRIRORA.UtilsLib;

    [System.ComponentModel.Composition.Export(typeof(ICommand))]
    class ConMonCommands :
        ICommand
    {
        void
        ICommand.
        AddToLevel(
            CmdLevel cmdLevel)
        {
            // Adds the whole Conmon level as a single entry, so its sub-commands sit beneath that
            // level name.
            cmdLevel.AddCmd(m_conmonLevel);
        }

        //  Name of command at this level.
        private const String levelName = "Conmon";

        private readonly CmdLevel m_conmonLevel = 
            new CmdLevel(levelName, "ConMon commands");

        /// <summary>
        /// Registers the sub-commands in this order, once per instance; each Cmd getter builds its
        /// command object at this moment.
        /// </summary>
        private
        ConMonCommands()
        {
            m_conmonLevel.AddCmd(new PartitionScopeDriveConverter().Cmd);
            m_conmonLevel.AddCmd(new ProjectOptionsDriveConverter().Cmd);
            m_conmonLevel.AddCmd(new DiagSummaryThreadCommand().Cmd);
            m_conmonLevel.AddCmd(new ManagerCommand().Cmd);
            m_conmonLevel.AddCmd(new ChannelDirectionsCommand().Cmd);
            m_conmonLevel.AddCmd(new ChannelTypesCommand().Cmd);
            m_conmonLevel.AddCmd(new ProfilerCommand().Cmd);
            m_conmonLevel.AddCmd(new XmlFileLoaderDriveConverter().Cmd);
            m_conmonLevel.AddCmd(new ActionHelperDriveConverter().Cmd);
            m_conmonLevel.AddCmd(new BookmarkDesignerDriveConverter().Cmd);
            m_conmonLevel.AddCmd(new TraceCommand().Cmd);
        }
    }

    sealed class DiagSummaryThreadCommand : Command
    {
        public override CmdBase Cmd
        {
            get
            {
                return new Cmd("DiagSummaryThread",
                               "Start and Stop Diagnostic Summary Thread.",
                               ControlThread,
                               new OptionalArgument("shouldRun",
                                                    @"(True|False) Whether to run the thread.")
                );
            }
        }

        void
        ControlThread(UserArgumentValues args)
        {
            // With no shouldRun argument the thread is started, so a bare DiagSummaryThread acts
            // like DiagSummaryThread True.
            if (!args.ArgumentIsPresent("shouldRun"))
            {
                DanteAPI.ConMonClient.StartDiagnosticSummaryThread();
                return;
            }
            bool active;
            args.GetBoolValueForArgument("shouldRun", out active);
            // True starts the thread and False stops it; for example, DiagSummaryThread False
            // calls StopDiagnosticSummaryThread.
            if (active)
                DanteAPI.ConMonClient.StartDiagnosticSummaryThread();
            else
                DanteAPI.ConMonClient.StopDiagnosticSummaryThread();
        }
    }

    class ManagerCommand : Command
    {
        /// <summary>
        /// This is static, so the same argument instance both declares the command's option and,
        /// through its Name, reads the user's value in InteractWithManager.
        /// </summary>
        private static readonly OptionalArgument configureInterfacesArg = new OptionalArgument(
            "ConfigureInterfaces", "Configure the network interface(s) to use for DAPI; "
                                 + "comma-separate in quotes, i.e. \"primary, secondary\".");

        private const string commandName = "MANager";

        public override CmdBase Cmd
        {
            get
            {
                return new Cmd(commandName,
                               "Interact with the ConMon Manager; provide no args for status.",
                               InteractWithManager, // Method to call if this cmd is matched.
                               configureInterfacesArg
                );
            }
        }

        static void
        InteractWithManager(UserArgumentValues args)
        {
            // The using block disposes the manager client on every path, including a failed
            // connection and an exception.
            using (ConMonManagerClient managerClient = DanteAPI.CreateConMonManagerClientInstance())
            {
                // Interfaces are configured and status is printed only after a successful
                // connection; otherwise only the error line is written.
                if (managerClient.ConnectToServer())
                {
                    if (args.GetValueForArgument(configureInterfacesArg.Name, out string interfaces))
                    {
                        // Splitting on commas, trimming and dropping empty pieces turns "primary,
                        // , secondary" into ["primary", "secondary"]. An all-blank value gives an
                        // empty array, which is still passed to ConfigureInterfaces.
                        string[] configuredInterfaces = interfaces
                                                        .Split(',')
                                                        .Select(name => name.Trim())
                                                        .Where(name => name.Length > 0)
                                                        .ToArray();
                        Console.WriteLine("Configuring interfaces to {0}...",
                                          configuredInterfaces.AsString());
                        managerClient.ConfigureInterfaces(configuredInterfaces);
                    }
                    // Status is printed whether or not interfaces were configured, so MANager with
                    // no arguments shows the current state.
                    ManagerPrinter.PrintManager(managerClient);
                }
                else
                {
                    Console.WriteLine("Cannot connect CMM to server.");
                }
            }
        }
    }
}
