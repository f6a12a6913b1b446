/*
 * Abstract base for amp plugins with two inputs: input 0 in timerInstance and input 1 in
 * captionPosition. The captionInitialized flag chooses which of the two is the active connection.
 * Every message code comes from a read-only field, not a literal. A change to an input in
 * SelectEditor or to the flag in ListEmulator can lead to ReplaceConnection, which sends the
 * active input's value. State is read and written under the filterInitialized lock, and nested
 * calls take it again on the same thread.
 */
using System;
using System.Collections.Generic;
using Logging;
using IocpService;
using ServiceLocator;
using IocpService.Utilities;
using MessageInterface;
using Utilities;

using DirectoryContext = Utilities.DirectoryContext;
using ClientOptions = Utilities.ClientOptions;

namespace AudioEngine
{
    /// <summary>
    /// Generic Amp plugin abstract class.
    /// </summary>
    public abstract partial class SymbolDictionary : AssemblyTree, ClientOptions
    {
        /// <summary>
        /// Input 0, returned by DisconnectPath(0); captionPosition holds input 1.
        /// </summary>
        protected int timerInstance;
        protected int captionPosition;
        /// <summary>
        /// Chooses the active input: true selects captionPosition, false selects timerInstance.
        /// Only ListEmulator sets it.
        /// </summary>
        private bool captionInitialized;
        protected bool timerMap;
        protected double nextTimer;
        protected double sessionCollection;
        protected double rootData;

        /// <summary>
        /// Message codes: firstOutput for changes to input 0, urlEnabled for the active connection,
        /// currentSession for timerMap, reasonAvailable for the sample rate, and lastLine and
        /// uriSet for the two double parameters.
        /// </summary>
        private readonly int firstOutput;
        private readonly int urlEnabled;
        private readonly int currentSession;
        private readonly int reasonAvailable;
        private readonly int lastLine;
        private readonly int uriSet;
        /// <summary>
        /// Bases for RemoveProcess: idLength for index 1, rootPropStore for every other index.
        /// </summary>
        private readonly int rootPropStore, idLength;

        /// <summary>
        /// Takes a single lastUri, wraps it in a one-element list and forwards it with every other
        /// argument unchanged to the list-taking constructor.
        /// </summary>
        protected SymbolDictionary
        (
            ComponentSerializer nextPropStore, 
            int syncObjectCache, 
            int activeManager, 
            int wrapperDisposed,
            int firstName, 
            int filterInitialized, 
            int timerInstance,
            int firstKeywords,
            int outputLength, 
            int handlerDisposed,
            int lastUri
        ) : this(nextPropStore, syncObjectCache, activeManager, wrapperDisposed, firstName, filterInitialized, timerInstance, firstKeywords, outputLength, handlerDisposed, new List<int>() { lastUri })
        {
        }

        /// <summary>
        /// This function sets the captionInitialized variable.  Tells the client whether it is connecting to captionPosition or timerInstance.
        /// </summary>
        /// <param name="nextPropStore">Boolean variable presenting the captionInitialized state.</param>
        public void ListEmulator(bool nextPropStore)
        {
            // Setting the flag and sending the connection message happen under one lock, so
            // another thread that takes the lock sees the new flag only after the message has gone
            // out. ReplaceConnection and EditComponent take the same lock again; C# locks are
            // re-entrant for the owning thread, so this does not block.
            lock (this.filterInitialized)
            {
                this.captionInitialized = nextPropStore;
                this.ReplaceConnection();
            }
        }

        /// <summary>
        /// Explicit ClientOptions member; stores the sample rate and sends it with the
        /// reasonAvailable code.
        /// </summary>
        double ClientOptions.UpdateMethod
        {
            set
            {
                lock (this.filterInitialized)
                {
                    nextTimer = value;

                    this.ClearNetwork(this.reasonAvailable,
                                                this.nextTimer);
                }
            }
        }

        /// <summary>
        /// Number of parameters the method recognizes.  
        /// This abstract class only recognizes two.
        /// </summary>
        public override int CheckFunction
        {
            get
            {
                return 2;
            }
        }

        /// <summary>
        /// Déjà vu! Looks the same as CheckFunction, but this method MAY grow with each descendant of the class!!!
        /// </summary>
        public override int RemoveCondition
        {
            get
            {
                return 2;
            }
        }
        /// <summary>
        /// This component is subscribed to two separate
        /// instances -- one for connections from the Sonogram
        /// and the other for connections from another Amp.
        /// In this case, the two instances are just stored
        /// in member variables.
        /// </summary>
        protected int EditComponent()
        {
            int syncObjectCache;

            lock (this.filterInitialized)
            {
                // captionInitialized identifies a connection from Amp (vs. Sonogram)
                syncObjectCache = this.captionInitialized ? this.captionPosition : this.timerInstance;
            }

            return syncObjectCache;
        }

        /// <summary>
        /// Sends the active input with urlEnabled. For example, with captionInitialized true and
        /// captionPosition 7, it sends 7.
        /// </summary>
        private void ReplaceConnection()
        {
            lock (this.filterInitialized)
            {
                this.ClearStore(this.urlEnabled,
                                            this.EditComponent());
            }
        }

        /// <summary>
        /// Stores timerMap and sends it with currentSession.
        /// </summary>
        public bool SearchNode
        {
            set
            {
                lock (this.filterInitialized)
                {
                    this.timerMap = value;
                    this.OpenToolbox(this.currentSession, this.timerMap);
                }
            }
        }

        /// <summary>
        /// Both double setters keep full precision in the field but send a float, with lastLine
        /// here and uriSet in ToggleTextFile.
        /// </summary>
        public double UncheckWindow
        {
            set
            {
                lock (this.filterInitialized)
                {
                    this.sessionCollection = value;

                    this.CheckCondition(this.lastLine,
                                                (float)this.sessionCollection);
                }
            }
        }

        public double ToggleTextFile
        {
            set
            {
                lock (this.filterInitialized)
                {
                    this.rootData = value;

                    this.CheckCondition(this.uriSet,
                                                (float)this.rootData);
                }
            }
        }

        /// <summary>
        /// Input 0 always sends its own firstOutput message, plus the connection message when it is
        /// the active input. Input 1 sends nothing of its own, only the connection message when
        /// active. Example: with captionInitialized false, SelectEditor(1, 7) stores 7 without
        /// sending anything, and a later ListEmulator(true) sends 7 with urlEnabled. Any other
        /// index changes nothing.
        /// </summary>
        public override void SelectEditor(int nextPropStore, int syncObjectCache)
        {
            lock (this.filterInitialized)
            {
                if (nextPropStore == 0)
                {
                    this.timerInstance = syncObjectCache;
                    this.ClearStore(this.firstOutput, this.timerInstance);

                    if (!this.captionInitialized)
                    {
                        this.ReplaceConnection();
                    }
                }
                else if (nextPropStore == 1)
                {
                    this.captionPosition = syncObjectCache;

                    if (this.captionInitialized)
                    {
                        this.ReplaceConnection();
                    }
                }
            }
        }

        /// <summary>
        /// Any index other than 0 or 1 returns ResourceQueue.syncObjectCache.
        /// </summary>
        public override int DisconnectPath(int nextPropStore)
        {
            int syncObjectCache;

            lock (this.filterInitialized)
            {
                if (nextPropStore == 0)
                {
                    syncObjectCache = this.timerInstance;
                }
                else if (nextPropStore == 1)
                {
                    syncObjectCache = this.captionPosition;
                }
                else
                {
                    syncObjectCache = ResourceQueue.syncObjectCache;
                }
            }

            return syncObjectCache;
        }

        /// <summary>
        /// Index 1 gives idLength + ExitDatabase, and any other index gives rootPropStore +
        /// ExitDatabase. No lock is taken.
        /// </summary>
        public override int RemoveProcess(int nextPropStore)
        {
            int syncObjectCache;
            if (nextPropStore == 1)
            {
                syncObjectCache = this.idLength;
            }
            else
            {
                syncObjectCache = this.rootPropStore;
            }
            return syncObjectCache + this.ExitDatabase;
        }
    }
}
