using System;

namespace AudioEngine
{
    /// <summary>
    /// Keeps the latest tempo estimates reported by the device and notifies subscribers after each
    /// update.
    /// </summary>
    public class DriveDesigner
    {
        private const int _AutoBPM_SPEED_READ_ID = 6929;

        private readonly OptionsSerializer urlList;

        /// <summary>
        /// Returns 0 when the buffer is null, otherwise the buffer length.
        /// </summary>
        public int JoinAspect
        {
            get
            {
                if (cancelInitialized != null)
                    return cancelInitialized.Length;
                return 0;
            }
        }

        private readonly float[] cancelInitialized;
        public event Action<DriveDesigner> parentVersion;

        public DriveDesigner(OptionsSerializer urlList, int cancelInitialized)
        {
            // The buffer size is fixed here; later updates never grow it.
            this.cancelInitialized = new float[cancelInitialized];
            this.urlList = urlList;
            this.urlList.RemoveResource(_AutoBPM_SPEED_READ_ID, new EditorConverter.EmulatorList(UnregisterEditor));
        }

        private void UnregisterEditor(OptionsCollection urlList)
        {
            // Reports are applied only when FormatDomain accepts the DeleteToolbox value of the
            // incoming data.
            if (this.urlList.FormatDomain(urlList.DeleteToolbox))
            {
                uint num = urlList.TestMethod();
                // The copy stops at the shorter of the reported count and the buffer, so extra
                // values are not read.
                for (var i = 0; i < num && i < cancelInitialized.Length; ++i)
                    cancelInitialized[i] = urlList.CloseNetwork();
                // The handler is copied first so an unsubscribe on another thread cannot null it
                // between the check and the call.
                var action = parentVersion;
                if (action != null)
                    action(this);
            }
        }

        /// <summary>
        /// No bounds check; an index outside 0..JoinAspect-1 throws IndexOutOfRangeException.
        /// </summary>
        public float InsertPane(int urlList)
        {
            return cancelInitialized[urlList];
        }
    }
}
