using System.Collections.Generic;
using System.Linq;
using PRIRORA.IOCard;
using PRIRORA.IOCard.Adc;
using PRIRORA.IODevice.Memory;

namespace PRIRORA.IOCard
{
    /// <summary>
    /// stack of per name details for command loading
    /// </summary>
    internal struct DriveStreamActivityService
    {
        /// <summary>
        /// pointer to the desk activity handle
        /// </summary>
        private readonly MenuItemStackActivityService categoryHeader;

        /// <summary>
        /// stub definition for resource copy
        /// </summary>
        private readonly ParameterId containerInstance;

        /// <summary>
        /// true start of error descriptor
        /// </summary>
        private readonly bool logCount;

        /// <summary>
        /// how to load activity group
        /// </summary>
        /// <param name="categoryHeader">desk activity pointer</param>
        /// <param name="containerInstance">the mod id stub</param>
        /// <param name="logCount">mod list request</param>
        private DriveStreamActivityService(MenuItemStackActivityService categoryHeader, ParameterId containerInstance, bool logCount)
        {
            // The struct is immutable and only built inside its own table, so the five entries
            // fixed at type load are the only instances.
            this.categoryHeader = categoryHeader;
            this.containerInstance = containerInstance;
            this.logCount = logCount;
        } // DriveStreamActivityService

        /// <summary>
        /// current activities to use as request streams
        /// </summary>
        private static readonly DriveStreamActivityService[] versionAvailable =
        {
            new DriveStreamActivityService(MenuItemStackActivityService.versionAvailable, ParameterId.PhantomPower, false),
            new DriveStreamActivityService(MenuItemStackActivityService.managerList, ParameterId.Attention, false),
            new DriveStreamActivityService(MenuItemStackActivityService.dataInitialized, ParameterId.Pad, false),
            new DriveStreamActivityService(MenuItemStackActivityService.currentFilter, ParameterId.HpfIn, false),
            new DriveStreamActivityService(MenuItemStackActivityService.optionsInstance, ParameterId.Limiter, false)
        }; // versionAvailable

        /// <summary>
        /// this activity object instantiation request renders in isolation
        /// </summary>
        public MenuItemStackActivityService IncreaseAction
        {
            // Returns the enum code paired with the parameter, for example 0x22 for PhantomPower
            // and 0x26 for Limiter.
            get { return categoryHeader; }
        } // IncreaseAction
        /// <summary>
        /// memory stub description for this activity object stub resource
        /// </summary>
        public ParameterId CloseStub
        {
            // This value is the dictionary key in DeployDockingPane, and its ToString text becomes
            // the word name.
            get { return containerInstance; }
        } // CloseStub

        /// <summary>
        /// the option change signal
        /// </summary>
        public bool QuoteOptions
        {
            // Every table entry passes false here, and the call in DeployDockingPane always passes
            // false for the last driver argument.
            get { return logCount; }
        } // QuoteOptions

        /// <summary>
        /// process from active stack the set auto request collection
        /// </summary>
        /// <param name="categoryHeader">host signal manager</param>
        /// <returns>transmit the collection from that set</returns>
        public static Dictionary<ParameterId, WordInMemory> DeployDockingPane(CardDriver categoryHeader)
        {
            // Builds one memory word per table entry through the card driver, keyed by parameter
            // id. Each word is named by the enum member's ToString text, so renaming a ParameterId
            // member changes the name passed to the driver. ToDictionary throws if two entries
            // share a ParameterId, so each parameter must appear once in the table.
            return versionAvailable.ToDictionary(w => w.CloseStub, w => categoryHeader.OpenDirectoryAndClonePane(w.CloseStub.ToString(), w.IncreaseAction, w.QuoteOptions, false));
        } // DeployDockingPane
    } // DriveStreamActivityService
} // IOCard
