using System;

namespace PRIRORA.FrontPanel.ScreenPageMenu
{
    /// <summary>
    /// Describes screen pages available from the screen menu
    /// </summary>
    public enum ScreenPageMenuRootItem
    {
        /// <summary>
        /// Channel View page
        /// </summary>
        ChannelView = 0,

        /// <summary>
        /// Setup view page
        /// </summary>
        Setup = 1,

        /// <summary>
        /// Automation page
        /// </summary>
        Automation = 2,

        /// <summary>
        /// Overview page
        /// </summary>
        Overview = 3,

        /// <summary>
        /// Effects page
        /// </summary>
        Effects = 4,

        /// <summary>
        /// Matrix page
        /// </summary>
        Matrix = 5,

        /// <summary>
        /// Mix Select page
        /// </summary>
        MixSelect = 6
    }


    /// <summary>
    /// Describes screen pages available from the setup menu
    /// </summary>
    public enum ScreenPageMenuSetupItem
    {
        /// <summary>
        /// Options Page
        /// </summary>
        Options = 0,

        /// <summary>
        /// Console configuration page
        /// </summary>
        ConsoleConfiguration = 1,

        /// <summary>
        /// IO Page
        /// </summary>
        IO = 2,

        /// <summary>
        /// MelleNor page
        /// </summary>
        MelleNor = 3,

        /// <summary>
        /// Showfiles' screen
        /// </summary>
        Showfiles = 4,

        /// <summary>
        /// Presets' screen
        /// </summary>
        Presets = 5,

        /// <summary>
        /// Layer manager page
        /// </summary>
        LayerManager = 6,

        /// <summary>
        /// System's setup screen
        /// </summary>
        System = 7,

        /// <summary>
        /// Power Off screen
        /// </summary>
        Power = 8
    }

    /// <summary>
    /// Describes screen pages available from the options menu
    /// </summary>
    public enum ScreenPageMenuSetupOptionsItem
    {
        /// <summary>
        /// Console info screen
        /// </summary>
        Console = 0,

        /// <summary>
        /// System information screen
        /// </summary>
        System = 1,

        /// <summary>
        /// Surface info screen
        /// </summary>
        Surface = 2,

        /// <summary>
        /// Users' management screen
        /// </summary>
        User = 3,

        /// <summary>
        /// Remote mode screen
        /// </summary>
        Remote = 4,

        /// <summary>
        /// Networking options' screen
        /// </summary>
        Network = 5
    }
}
