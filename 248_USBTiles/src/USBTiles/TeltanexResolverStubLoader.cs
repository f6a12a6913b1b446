/*
 * Base for devices reached over a shared connection. Each instance gets a unique number from a
 * static counter, keeps its index and connection, and owns a lock object that subclasses hold
 * while sending messages. FreeAddin builds message ids from a message type and that number.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using System.Threading;

namespace USBTiles
{
    public abstract class TeltanexResolverStubLoader
    {
        public abstract void SearchConfig();
        
        protected readonly int cancelInitialized;
        protected readonly ComponentTableStubLoader parentVersion;
        protected readonly int childUrl;
        private static int instanceCount = 0;
        protected readonly object userDataID;
        
        protected TeltanexResolverStubLoader(ComponentTableStubLoader connection, int index)
        {
            // Interlocked.Increment gives distinct numbers even when constructors run on several
            // threads; the first instance gets 1.
            this.cancelInitialized = Interlocked.Increment(ref TeltanexResolverStubLoader.instanceCount);
            this.parentVersion = connection;
            this.childUrl = index;
            this.userDataID = new object();
        }
        
        public int ReduceFile
        {
            get
            {
                return childUrl;
            }
        }
        
        public string FreeAddin(byte messageType)
        {
            return String.Format("{0}_{1}", messageType, cancelInitialized);
        }
    }
}
