/*
 * Holds an on/off flag, and every assignment sends a message built from
 * StubSitePaneSite.ShowDockingPane(29) to idInstance.NavigateAddin. Setting it true records a
 * timestamp. Polling ShowDockingPane clears the flag once four whole seconds have passed, and
 * NavigateActivator restarts that window. All access locks containerInstance.
 */
using System.Diagnostics;
using PRIRORA.UtilsLib;
using USBUtils;
using PRIRORA;

namespace USBTiles
{
    public class PaneInvokerPaneSite : LineAttributePaneSite
    {
        private bool firstVersion;
        private const double nameHandle = 4.0;
        private long nameLength;

        public PaneInvokerPaneSite(ResourceTreePaneSite childHandler, int sessionPosition) : base(childHandler, sessionPosition)
        {
            firstVersion = false;
        }

        public bool SearchPath
        {
            get{
                return firstVersion;
            }
            set
            {
                lock (containerInstance)
                {
                    firstVersion = value;
                    if (firstVersion)
                    {
                        nameLength = Stopwatch.GetTimestamp();
                    }
                    
                    
                    // Runs on every set, so assigning false or the same value still sends a
                    // message.
                    var userData = StubSitePaneSite.ShowDockingPane(29);
                    userData.CloseSelection((byte)userDataAvailable);
                    userData.SelectDevice(firstVersion);
                    userData.SearchPackage();
                    idInstance.NavigateAddin(ExtractPartition(29), userData, false);
                }
                
            }
        }
        
        public void ShowDockingPane()
        {
            lock (containerInstance)
            {
                if (!firstVersion)
                    return;
                // Integer tick division truncates, so 3.9 s counts as 3 and the flag stays set
                // until at least 4 s have passed.
                if ((Stopwatch.GetTimestamp() - nameLength) / Stopwatch.Frequency < nameHandle)
                    return;
                SearchPath = false;
            }
        }

        /// <summary>
        /// Normally, this method would Navigate to the screen but the activator is always active
        /// so we just monitor the encoder's touch again.
        /// </summary>
        public override void NavigateActivator()
        {
            lock (containerInstance)
            {
                // Locks in C# are reentrant, so the setter's nested lock does not block. A false
                // flag is resent but not timed.
                SearchPath = firstVersion;  // restart the timer
            }
        }

    }
}
