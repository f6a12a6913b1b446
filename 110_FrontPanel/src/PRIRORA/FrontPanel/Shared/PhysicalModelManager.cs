/*
 * Holds the console's physical model in a per-console generic function and exposes it through a
 * PHYSICALModel command level with SHOW and SET. The constructor picks the initial value, creates
 * the store and hooks console storage initialisation. It then wraps the store in a configuration
 * object and registers the commands. Each time console storage is initialised from file, the
 * configuration is notified.
 */
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.FrontPanel.Shared.Functions;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration;
using PRIRORA.UtilsLib;

namespace PRIRORA.FrontPanel.Shared
{
    /// <summary>
    /// Manages the interaction between the hardware and user for setting Physical Models
    /// </summary>
    public class PhysicalModelManager
    {
        #region Local Data Members
        private readonly IPhysicalModelStore physicalModelStore;
        private readonly PhysicalModelConfiguration physicalModelConfiguration;
        #endregion Local Data Members

        private void OnInitialisedFromFile(object sender, System.EventArgs args)
        {
            // Called for every InitialisedFromFile event raised after construction, since the
            // subscription is on a static event.
            physicalModelConfiguration.ConsoleStorageGenericStorage_InitialisedFromFile();
        }

        private void RegisterCommands()
        {
            var cmdLevel = new CmdLevel("PHYSICALModel", "Commands to manage Physical Model of console");
            cmdLevel.AddCmd(new Cmd("SHOW", "Shows the current physical model", ShowPhysicalModel));
            cmdLevel.AddCmd(new Cmd("SET",
                "Sets the system to run as the specified physical model", SetPhysicalModel,
                new MandatoryArgument("PhysModel", "The new physical model to run as")));

            Singleton<Interp>.Instance.AddCmd(cmdLevel);
        }

        private void ShowPhysicalModel()
        {
            System.Console.WriteLine("App is currently running as physical model: {0}", physicalModelStore.CurPhysicalModel);
        }

        private void SetPhysicalModel(UserArgumentValues arguments)
        {
            PhysicalModel newPhysicalModel;
            // If the argument does not parse as a PhysicalModel value, the store is left unchanged
            // and nothing is printed.
            if (arguments.GetEnumValueForArgument<PhysicalModel>("PhysModel", out newPhysicalModel))
            {
                physicalModelStore.CurPhysicalModel = newPhysicalModel;
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public PhysicalModelManager()
        {
            // Defaults to Unknown. It becomes TempestPC only when the process is neither in
            // development mode nor on a real or pretend console.
            var initialPhysicalModel = EnumValueEventArgs<PhysicalModel>.GetEnumValueEventArgs(PhysicalModel.Unknown);

            if (!UtilsLib.ProcessUtil.IsInDevelopmentMode && !UtilsLib.ProcessUtil.IsOnAConsole && !UtilsLib.ProcessUtil.PretendOnAConsole)
            {
                // Panel specific initial value
                initialPhysicalModel = EnumValueEventArgs<PhysicalModel>.GetEnumValueEventArgs(PhysicalModel.TempestPC);
            }

            physicalModelStore = new PhysicalModelGenericFunction(
                "ConsolePhysicalModel", AssignerRegularity.PerConsole, 0, 0, initialPhysicalModel);
            // The handler uses physicalModelConfiguration, which is assigned on the next step, so
            // that assignment has to stay in this constructor.
            ConsoleStorageGenericStorage.InitialisedFromFile += OnInitialisedFromFile;

            // The configuration shares the store that the SET command writes to, so console
            // changes reach it directly.
            physicalModelConfiguration = new PhysicalModelConfiguration(physicalModelStore);

            // Done last, so SHOW and SET only run once the store they use exists.
            RegisterCommands();
        }
    }
}
