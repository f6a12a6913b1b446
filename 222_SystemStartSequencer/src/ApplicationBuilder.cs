using System;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace SystemStartSequencer
{
    #region Delegates

    /// <summary>
    /// Receives the overall start progress as a percentage.
    /// </summary>
    public delegate void Domain(int percent);

    #endregion 

    #region Enumerations

    /// <summary>
    /// enum for describing whether the process is 32bit or 64 bit
    /// </summary>
    public enum IconInfo
    {
        /// <summary>
        /// can not tell yet whether process is 32bit or 64bit
        /// </summary>
        lastLine,

        /// <summary>
        /// the process is 32 bit
        /// </summary>
        userDataID,

        /// <summary>
        /// the process is 64 bit
        /// </summary>
        fontID

    }
    #endregion Enumerations

    /// <summary>
    /// Public interface for the SSS settings that
    /// client sub applications may need to get at.
    /// </summary>
    public interface ToolbarSettings
    {
        #region Properties

        /// <summary>
        /// Whether an application in this configuration has faulted startup
        /// </summary>
        bool Faulted { get; set; }

        /// <summary>
        /// Retrieves the ComponentSet for this toolbar instance.
        /// </summary>
        ComponentSet FindConfig { get; }

        /// <summary>
        /// Retrieves the *unique* ID for this toolbar instance.
        /// </summary>
        string Id { get; }

        /// <summary>
        /// Whether to include this configuration in the 'SSS Please Wait' calculations.
        /// </summary>
        bool IncludeInProgress { get; set; }

        /// <summary>
        /// Whether an application in this configuration was last Restarted
        /// </summary>
        bool Restarted { get; set; }

        /// <summary>
        /// Whether an application in this configuration has requested a restart.
        /// </summary>
        bool RestartRequested { get; set; }

        /// <summary>
        /// Whether an application in this configuration has requested a GC dump.
        /// </summary>
        bool GcDumpRequested { get; set; }

        /// <summary>
        /// enum for whether the application being started is 32 bit or 64bit
        /// </summary>
        IconInfo ProcessBitness { get; set; }

        #endregion

        /// <summary>
        /// Whether to suspend monitoring this configuration.
        /// </summary>
        bool Suspended { get; set; }

        #region API

        /// <summary>
        /// Implemented by each configuration's settings.
        /// </summary>
        void NavigateActivator();

        #endregion

    }


}
