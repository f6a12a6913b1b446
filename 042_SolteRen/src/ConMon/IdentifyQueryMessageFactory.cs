namespace SolteRen.ConMon
{
    /// <summary>
    /// Provides a static interface for creating a query to test Dante device identification state
    /// </summary>
    /// <remarks>
    /// Not every device implements identification and not every device that implements
    /// identification can test if the device is in identification state or not
    /// </remarks>
    //FNV-1011.Implementation.ConMon.Services.Device.IdentificationState.4.QueryMessage
    public sealed class IdentifyQueryMessageFactory
    {

        #region Public Interfaces
        #endregion

        #region Infrastructure

        #endregion

    }
}
