namespace PRIRORA.BulkIO.GenericControl
{
    /// <summary>
    /// For objects that control a MADI Bulk IO card.
    /// 
    /// Useful because we need to have access to all the ports divided into their respective DSP Cores
    /// in order to support imports on previous DSP.
    /// </summary>
    public interface IControlsMadiPorts
    {
        /// <summary>
        /// Called once per Main DSP core primary MADI port, so ports can be grouped by DSP core.
        /// </summary>
        void ProcessPort(MainDspCorePrimaryMadiPortDriver primaryMadiPortDriver);
    }
}
