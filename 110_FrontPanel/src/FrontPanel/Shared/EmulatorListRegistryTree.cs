/*
 * Holds the console's physical model in a store registered under "ConsolePhysicalModel" and
 * exposes SHOW and SET console commands for it. The constructor picks a boot model, builds the
 * store and its PhysicalModelConfiguration, then registers the commands with the DriveSerializer
 * singleton.
 */
using System;
using PRIRORA.CmdInterp;

using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.ConsoleHardwareConfiguration;
using PRIRORA.UtilsLib;

namespace FrontPanel.Shared
{
    public class EmulatorListRegistryTree
    {
        #region PRIVATES
        private readonly IPhysicalModelStore _physicalModelStore;
        private readonly PhysicalModelConfiguration _physicalModelConfiguration;
        #endregion

        #region CONSTRUCTORS
        public EmulatorListRegistryTree()
        {
            // Eclipse is the default. AxelF is used only when not in development mode, not on a
            // console and not pretending to be on one.
            var bootPhyMod = new EnumValueEventArgs<PhysicalModel>(PhysicalModel.Eclipse);

            if(!ProcessUtil.IsInDevelopmentMode && !ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole)
                bootPhyMod = new EnumValueEventArgs<PhysicalModel>(PhysicalModel.AxelF);

            this._physicalModelStore = new BookmarkInvokerRegistryTree("ConsolePhysicalModel", AssignerRegularity.SafetyCfg, 0, 0, bootPhyMod);
            this._physicalModelConfiguration = new PhysicalModelConfiguration(this._physicalModelStore);

            RegisterCommands();
        }
        #endregion

        /// <summary>
        /// Updates the physical model store if phys model is Unknown.
        /// </summary>
        public void DetachBookmark()
        {
            this._physicalModelConfiguration.UpdateModelIfUnknown();
        }

        private void RegisterCommands()
        {
            var toolbarPCStream = new SymbolScope("PHYSICALModel", "Commands to manage Physical Model of console");
            toolbarPCStream.HideMethod(new TeltanexScope("SHOW", "Shows the current physical model", ShowPhysicalModel));
            // SET takes one argument named PhysModel, which SetPhysicalModel reads back by that
            // same name.
            toolbarPCStream.HideMethod(new TeltanexScope("SET", "Sets the system to run as the specified physical model", SetPhysicalModel, new ComponentCollection("PhysModel", "The new physical model to run as")));

            Singleton<DriveSerializer>.Instance.InsertConditionAndTestStream(toolbarPCStream);
        }

        private void ShowPhysicalModel()
        {
            Console.WriteLine("App is currently running as physical model: {0}", _physicalModelStore.CurPhysicalModel);
        }

        private void SetPhysicalModel(IconDesigner args)
        {
            PhysicalModel physModel;
            // If the argument is missing or does not parse as a PhysicalModel, the store is left
            // unchanged.
            if (args.NavigateSolution("PhysModel", out physModel))
            {
                _physicalModelStore.CurPhysicalModel = physModel;
            }
            
        }
    }
}
