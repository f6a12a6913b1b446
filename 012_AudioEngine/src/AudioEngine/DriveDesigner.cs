/*
 * Receives pushed Auto BPM speed reports under ID 6929 and keeps the latest values in a fixed-size
 * float buffer. The constructor registers the handler, which fills the buffer and then raises
 * DataReceived, and listeners read entries with GetValue.
 */
using System;

namespace AudioEngine
{
    public class AutoBpmDataPushReceiver
    {
        private const int _AutoBPM_SPEED_READ_ID = 6929;

        private readonly PRIRORA.AudioEngineLib.DspConnections urlList;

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
        public event Action<AutoBpmDataPushReceiver> DataReceived;

        public AutoBpmDataPushReceiver(PRIRORA.AudioEngineLib.DspConnections urlList, int cancelInitialized)
        {
            this.cancelInitialized = new float[cancelInitialized];
            this.urlList = urlList;
            this.urlList.ShowBitmap(_AutoBPM_SPEED_READ_ID, UnregisterEditor);
        }

        private void UnregisterEditor(ConnectionConverter urlList)
        {
            // Reports are applied only when they come from the active DSP connection.
            if (this.urlList.MessageSourceIsActiveConnection(urlList.CloseBookmark))
            {
                uint num = urlList.SaveStub();
                // Copies the smaller of the reported count and the buffer size; a report of 4 into
                // a buffer of 2 makes only two NavigateTextFile calls.
                for (var i = 0; i < num && i < cancelInitialized.Length; ++i)
                    cancelInitialized[i] = urlList.NavigateTextFile();
                var action = DataReceived;
                if (action != null)
                    action(this);
            }
        }

        /// <summary>
        /// Throws IndexOutOfRangeException outside 0 to JoinAspect minus 1.
        /// </summary>
        public float GetValue(int urlList)
        {
            return cancelInitialized[urlList];
        }
    }
}
