namespace LiveAudioServer {
    using PRIRORA.BulkIO;
    using PRIRORA.UtilsLib.Composition;
    using System.ComponentModel.Composition;

    /// <summary>
    ///     Closes the registration of MADI port range drivers while the server boots.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class MadiPortRangeRegistrationCloser : IServerBootstrapComponent {
        #region Construction

        [ImportingConstructor]
        private MadiPortRangeRegistrationCloser(DeviceManager deviceManager) {
            // Runs as a side effect of composing this bootstrap component, so drivers registered
            // after server boot are not accepted.
            deviceManager.MadiPortRangeDrivers.CloseRegistration();
        }

        #endregion
    }
}
