using GenericDanteDevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.GenericDanteDevice {
    ///<summary>Provides a simple method to compose your driver.</summary>
    public static class DriverComposer {
        /// <summary>Adds your driver to the list of managed driver factories.</summary>
        public static void ComposeDriver() {
            // The factory is handed a fresh classification, so every driver it registers is
            // reported under the "Generic" classification name.
            GlobalDanteDeviceDriversFactory.Instance.RegisterDeviceDriverFactory(new MenuStackDriveConverter(new VectorHelperDriveConverter()));
        }

    }
}
