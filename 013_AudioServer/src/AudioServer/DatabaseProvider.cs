/*
 * A read-back display that accepts real or integer input and shows it in logarithmic dB units,
 * with toggle-style output. Its Input override does nothing, so incoming values trigger no action
 * of its own.
 */
using PRIRORA.AssignerLib;
using PRIRORA.MusicFormatLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// The read back device.
    /// </summary>
    class DatabaseProvider : AssignerFunction
    {
        public DatabaseProvider(string activeSession, AssignerRegularity parentLock,
                          int optionsCache, int managerCollection) 
            : base(activeSession, parentLock, optionsCache, managerCollection, DisplayAs.ReadBack,
                    validInput: InputValidity.RealInteger, validOutput: OutputValidity.Toggle, units: DisplayUnits.LOG_DB, colourValidOverride: true)
        {
        }

        protected override void Input(ValueEventArgs e)
        {
        }
    }
}
