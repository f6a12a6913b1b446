namespace SolteRen.ConMon
{
    /// <summary>
    /// Provides a static interface for creating a query to retrieve devices software, firmware and 
    /// modelspecific firmware version information
    /// </summary>
    //FNV-1011.Implementation.ConMon.Services.Device.Versions.1.QueryMessage
    public sealed class VersionsQueryMessageFactory
    {
        #region Public Interfaces
        #endregion

        #region Infrastructure

        #endregion
    }
}
