namespace SolteRen.ConMon
{
    /// <summary>
    /// Provides a static interface for creating a query to retrieve device manufacturer specific
    /// firmware version information
    /// </summary>
    //FNV-1011.Implementation.ConMon.Services.Device.ManufacturerVersions.1.QueryMessage
    public sealed class ManufacturerVersionsQueryMessageFactory
    {

        #region Public Interfaces
        #endregion

        #region Infrastructure
        #endregion

    }
}
