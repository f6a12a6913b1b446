/*
 * Abstract base that gives each instance a sequence number from a counter shared by all instances,
 * and keeps a registry and a number, exposed through HideMemory. ExtractPartition joins a byte
 * prefix and the sequence number, so prefix 7 on the third instance gives "7_3".
 */
using System.Threading;

namespace USBTiles
{
    public abstract class LineAttributePaneSite
    {
        //PROPERTIES
        public int HideMemory { get { return userDataAvailable; } }
        private static int instanceCounter;
        #region Fields

        protected readonly int sessionPosition;
        protected readonly ResourceTreePaneSite idInstance;
        protected readonly int userDataAvailable;
        protected readonly object containerInstance;

        #endregion
        //CONSTRUCTORS
        #region Constructors

        protected LineAttributePaneSite(ResourceTreePaneSite registry, int number)
        {
            // Interlocked.Increment keeps numbers distinct when constructors run on several
            // threads; the first instance gets 1.
            this.sessionPosition = Interlocked.Increment(ref USBTiles.LineAttributePaneSite.instanceCounter);
            idInstance = registry;
            userDataAvailable = number;
            containerInstance = new object();
        }
        #endregion

        //AUXILIARY METHODS
        public string ExtractPartition(byte prefix) { return string.Format("{0}_{1}", prefix, this.sessionPosition); }
        public abstract void NavigateActivator();
    }
}
