/*
 * Provides a diagnostic command that opens a short-lived ManagerClient and runs the client's Run
 * loop on a background task. It then polls until the client reports ready, for roughly five
 * seconds at most. If the SetActiveInterfaces argument was given, it applies that comma-separated
 * list of interfaces, and it always prints the manager state afterwards. The Verbose switch raises
 * the trace switch level only for the duration of one call. A finally block restores the previous
 * level on every exit path, including a failed wait or an exception.
 */
namespace PRIRORA.DanteDotNet.Diagnostics.ConMon
{
    using System;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using SolteRen.ConMon;

    using PRIRORA.CmdInterp;
    using PRIRORA.DanteDotNet;
    using PRIRORA.DanteDotNet.Diagnostics.ConMon;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// The manager interaction.
    /// </summary>
    [Export(typeof(Command))]
    internal class ManagerInteraction : Command
    {
        #region Constants

        /// <summary>
        /// The client name.
        /// </summary>
        private const string ClientName = "ConMon Manager Client diagnostics";

        /// <summary>
        /// The cmd name.
        /// </summary>
        private const string CmdName = "MANager";

        /// <summary>
        /// The wait seconds.
        /// </summary>
        private const int WaitSeconds = 5;

        #endregion

        #region Fields

        /// <summary>
        /// The set active interfaces argument.
        /// </summary>
        private static readonly OptionalArgument setActiveInterfacesArgument = new OptionalArgument("SetActiveInterfaces", "Set the active network interface(s); comma-separate in quotes, i.e. \"primary, secondary\".", new object[0]);

        /// <summary>
        /// The verbose argument.
        /// </summary>
        private static readonly SwitchArgument verboseArgument = new SwitchArgument('v', "Verbose", "Display verbose output.", new object[0]);

        /// <summary>
        /// The environment.
        /// </summary>
        private readonly PRIRORA.DanteDotNet.Environment environment;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ManagerInteraction"/> class.
        /// </summary>
        /// <param name="environmentAccessor">
        /// The environment accessor.
        /// </param>
        [ImportingConstructor]
        private ManagerInteraction([Import(RequiredCreationPolicy = CreationPolicy.Shared)] EnvironmentAccessor environmentAccessor)
        {
            // Only the Environment is kept. The accessor is imported with a shared creation
            // policy, so all importers receive the same accessor instance.
            this.environment = environmentAccessor.Environment;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the cmd.
        /// </summary>
        public override CmdBase Cmd
        {
            get
            {
                // Both arguments are optional. With neither present, the command only prints the
                // manager status.
                return new Cmd(
                    CmdName,
                    "Interact with the ConMon Manager; provide no args for status.",
                    this.Interact,
                    setActiveInterfacesArgument,
                    verboseArgument);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The interact.
        /// </summary>
        /// <param name="args">
        /// The user arguments.
        /// </param>
        private void Interact(UserArgumentValues args)
        {
            // The level is saved before any change so the finally block can put it back.
            // Otherwise, one verbose run would leave verbose tracing on for every later command.
            var previousLevel = Trace.Switch.Level;
            if (args.ArgumentIsPresent(verboseArgument.Name))
            {
                Trace.Switch.Level = SourceLevels.Verbose;
            }

            try
            {
                // The client exists only for this one command. The using block disposes it on
                // every exit, including the early return after a failed wait.
                using (var manager = new ManagerClient((SolteRen.Environment)this.environment, Trace, ClientName))
                {
                    // Run is started on a thread-pool task so this thread can poll IsReady at the
                    // same time. The task is never awaited, and its exceptions are dealt with
                    // inside CmdCallback.
                    Task.Factory.StartNew(() => CmdCallback(manager));
                    if (!WaitForManagerReady(manager))
                    {
                        // The timeout error has already been traced. Nothing is printed, and the
                        // finally block still restores the trace level.
                        return;
                    }

                    string interfacesValue;
                    // The interface list changes only when SetActiveInterfaces was supplied. For
                    // example, "primary, secondary" splits into "primary" and " secondary", and
                    // the trim below turns these into two names without spaces.
                    if (args.GetValueForArgument(setActiveInterfacesArgument.Name, out interfacesValue))
                    {
                        // Pieces are trimmed before empty ones are dropped, so ", ," and "a,,b"
                        // leave no blank entry.
                        var interfaces =
                            interfacesValue.Split(',')
                                .Select(x => x.Trim())
                                .Where(x => x.Length > 0)
                                .ToArray();
                        Console.WriteLine("Setting interfaces to {0}...", interfaces.AsString());
                        // If the value held only commas and spaces, this passes an empty array.
                        manager.SetActiveInterfaces(interfaces);
                    }

                    // This runs whether or not interfaces were set, which is how the no-argument
                    // form produces its status output.
                    ManagerPrinter.PrintManager(manager);
                }
            }
            finally
            {
                Trace.Switch.Level = previousLevel;
            }
        }

        /// <summary>
        /// The cmd callback.
        /// </summary>
        /// <param name="manager">
        /// The manager.
        /// </param>
        private void CmdCallback(ManagerClient manager)
        {
            try
            {
                // The debug name is set on the task's thread before Run starts. The finally block
                // clears it however Run exits.
                ThreadManager.AddAndSetDebugName("PRIRORA.DanteDotNet.Diagnostics.ConMon.CmdCallback");
                manager.Run();
            }
            catch (Exception e)
            {
                // Every exception from Run is written to the console first.
                Console.WriteLine("CmdCallback: Exception {0}", e);
                // The exception is rethrown only when the process is configured to terminate on
                // unhandled exceptions. Otherwise the task ends after logging it.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// The wait for manager ready.
        /// </summary>
        /// <param name="manager">
        /// The manager.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        private static bool WaitForManagerReady(ManagerClient manager)
        {
            // TickCount counts milliseconds. The subtraction below still gives the elapsed time
            // across TickCount's wraparound, because int subtraction wraps the same way.
            var startWait = System.Environment.TickCount;
            while (!manager.IsReady)
            {
                Trace.TraceEvent(TraceEventType.Information, 0, "Waiting for ConMon Manager Client to be ready...");
                // The check comes after each one-second sleep, so a client that never becomes
                // ready is abandoned after about five to six seconds, depending on timer
                // resolution.
                Thread.Sleep(1000);
                // The time check comes before IsReady is read again. A client that becomes ready
                // during the final sleep is therefore still reported as a failure.
                if (System.Environment.TickCount - startWait > 5000)
                {
                    Trace.TraceEvent(TraceEventType.Error, 0, "Failed to configure ConMon Manager Client in time.");
                    return false;
                }
            }

            // A client that is already ready on entry returns true immediately, without sleeping.
            return true;
        }
        #endregion
    }
}
