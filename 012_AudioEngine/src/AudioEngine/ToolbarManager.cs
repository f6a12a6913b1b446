/*
 * Holds a fader's input route and gain, which DisposeSymbol resets to
 * MemoryCollection.cancelInitialized and 0.0. HideNetwork sends both values in one message under
 * the categoryID lock. Setting UpdateNode reports the gain under code 304, and AddView registers
 * both values.
 */
namespace AudioEngine
{
    public sealed class ToolbarManager : MenuSet
    {
        private double timerCache;

        public ToolbarManager(BuilderOptions urlList, int cancelInitialized)
            : base(urlList, cancelInitialized, 302, MemoryCollection.variableCollection)
        {
            // The constructor starts from the same reset state that DisposeSymbol sets.
            DisposeSymbol();
        }

        public override void DisposeSymbol()
        {
            userDataInitialized = MemoryCollection.cancelInitialized;
            timerCache = 0.0;
        }

        public override void HideNetwork(BuilderOptions urlList)
        {
            lock (categoryID)
            {
                ConfigQueue complexcommand = ConfigQueue.UnregisterEditor(300, 128);
                complexcommand.DisconnectDialog(SaveDialog);
                complexcommand.DisconnectDialog(userDataInitialized);
                // The gain is narrowed from double to float for the message, so precision beyond
                // float is lost.
                complexcommand.CheckMenuItem((float)timerCache);
                urlList.DeleteToolbox(complexcommand, false);
            }
        }

        public override double UpdateNode
        {
            get
            {
                return timerCache;
            }

            set
            {
                lock (categoryID)
                {
                    timerCache = value;
                    // The gain is stored and reported under the same lock that HideNetwork takes.
                    ReplaceRegistry(304, (float)timerCache);
                }
            }
        }

        public override bool AddView(EditorConverter urlList)
        {
            bool flag = true;
            // The && chain stops at the first failed registration. For example, if registering the
            // route returns false, the gain is never registered and the method returns false.
            flag = flag && CopyFunction(urlList, 303, "fader input route", userDataInitialized);
            flag = flag && QuoteStub(urlList, 305, "fader gain", (float)timerCache);
            return flag;
        }
    }
}
