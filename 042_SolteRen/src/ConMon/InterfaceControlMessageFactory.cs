namespace SolteRen.ConMon
{
    /// <summary>
    /// Provides a static interface for creating a control to modify device identification state
    /// </summary>
    //FNV-1011.Implementation.ConMon.Services.Device.IdentificationState.1.ControlMessage
    public sealed class InterfaceControlMessageFactory
    {
        #region Public Interfaces
        #endregion

        #region Infrastructure

        #endregion
    }
}
