namespace PRIRORA.IOCard
{
    /// <summary>
    /// stream of activity selection flag codes
    /// </summary>
    internal enum MenuItemStackActivityService
    {
        /// <summary>
        /// indicator of auto major activity stream
        /// </summary>
        categoryHeader = 0x00,

        /// <summary>
        /// indicator of id bit global message
        /// </summary>
        containerInstance = 0x02,

        /// <summary>
        /// start of type descriptors
        /// </summary>
        logCount = 0x12,

        /// <summary>
        /// start of list descriptors
        /// </summary>
        versionAvailable = 0x22,

        /// <summary>
        /// the container of go cliendready
        /// </summary>
        managerList = 0x23,

        /// <summary>
        /// the container of mixconsolecomponent cliendready
        /// </summary>
        dataInitialized = 0x24,

        /// <summary>
        /// the container of stand cliendready
        /// </summary>
        currentFilter = 0x25,

        /// <summary>
        /// the container of sofar cliendready
        /// </summary>
        optionsInstance = 0x26,

        /// <summary>
        /// subscription uuid descriptor start
        /// </summary>
        propStoreCollection = 0x31,

        /// <summary>
        /// subscription root descriptor start
        /// </summary>
        rootWindow = 0x32,

        /// <summary>
        /// port start of subscription descriptors
        /// </summary>
        timerCollection = 0x33,

        /// <summary>
        /// text string signal start of subscription descriptors
        /// </summary>
        valuesCount = 0x34,

        /// <summary>
        /// integer value descriptor start of subscription descriptors
        /// </summary>
        generatorHandle = 0x35,

        /// <summary>
        /// boolean flag descriptor start of subscription descriptors
        /// </summary>
        userDataCount = 0x36,

    } // MenuItemStackActivityService
} // IOCard
