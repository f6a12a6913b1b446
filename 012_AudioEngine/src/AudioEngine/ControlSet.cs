/*
 * Keeps an abstract controller's state and sends each change onward. Its write-only setters and
 * indexed methods store a value while holding the lock on filterInitialized, then pass it to a
 * base method such as OpenToolbox, CheckCondition or PublishComponent. Each call is tagged with
 * one of the integer ids fixed at construction. The array and list fields are never assigned in
 * this class, so they must be set before the methods that index or wrap them run.
 */
using System.Collections.Generic;

namespace AudioEngine {
    public abstract class ControlSet : AssemblyTree, ReferenceResolver, DirectoryContext, ClientOptions {
        public const double idSet = 99999d;

        private readonly int parentFont;
        private readonly int lastLog;

        protected int[] timerInstance;
        protected bool idHandle;
        protected double nextTimer;
        protected uint childOutput;
        protected float captionHandle;
        protected float categoryHandle;
        protected bool[] lastWindow;
        protected float previousReason;
        private readonly int lineMap;
        private readonly int handlerDisposed;
        private readonly int optionsPosition;
        private readonly int currentHandler;
        private readonly int childSyncObject;
        private readonly int nextSyncObject;
        private readonly int firstOptions;
        private readonly int addressAvailable;
        private readonly int childLock;

        protected List<ControlSet.DiskContext> valuesToken;

        protected List<TextFileSite> urlDisposed;

        /// <summary>
        /// Arguments are stored by position, not by name: filterInitialized fills lineMap,
        /// timerInstance fills handlerDisposed, handlerDisposed fills childSyncObject and idHandle
        /// fills firstOptions. The parameters hide the fields of the same name, so each right-hand
        /// side here is a parameter.
        /// </summary>
        protected ControlSet(ComponentSerializer nextPropStore, int syncObjectCache, List<ContextScope> activeManager, int wrapperDisposed, int firstName, int filterInitialized, int timerInstance, int firstKeywords, int outputLength, int handlerDisposed, int lastUri, int idHandle, int nextLock, int line) : base(nextPropStore, syncObjectCache, activeManager) {
            parentFont = wrapperDisposed;
            lastLog = firstName;
            lineMap = filterInitialized;
            this.handlerDisposed = timerInstance;
            optionsPosition = firstKeywords;
            currentHandler = outputLength;
            childSyncObject = handlerDisposed;
            nextSyncObject = lastUri;
            firstOptions = idHandle;
            addressAvailable = nextLock;
            childLock = line;
        }

        /// <summary>
        /// AsReadOnly stops callers from adding or removing entries, but the view still shows later
        /// changes to valuesToken.
        /// </summary>
        public IList<ControlSet.DiskContext> UnregisterConfig => valuesToken.AsReadOnly();

        /// <summary>
        /// RemoveCondition and CheckFunction both report parentFont.
        /// </summary>
        public override int RemoveCondition => parentFont;

        public override int CheckFunction => parentFont;

        public override void SelectEditor(int nextPropStore, int syncObjectCache) {
            lock (filterInitialized) {
                // There is no range check, so an index outside timerInstance throws
                // IndexOutOfRangeException inside the lock, before anything is forwarded.
                timerInstance[nextPropStore] = syncObjectCache;
                PublishComponent(lineMap, nextPropStore, timerInstance[nextPropStore]);
            }
        }

        public override int DisconnectPath(int nextPropStore) {
            lock (filterInitialized) {
                return timerInstance[nextPropStore];
            }
        }

        /// <summary>
        /// With lastLog 10, parentFont 3, ExitDatabase 2 and index 1, this gives 10 + 3*2 + 1 = 17.
        /// CheckFunction is virtual, so an override changes the multiplier.
        /// </summary>
        public override int RemoveProcess(int nextPropStore) => lastLog + CheckFunction*ExitDatabase + nextPropStore;

        public bool FormatForm {
            set {
                lock (filterInitialized) {
                    idHandle = value;
                    OpenToolbox(handlerDisposed, idHandle);
                }
            }
        }

        /// <summary>
        /// This setter is an explicit implementation, so it can be reached only through a
        /// ClientOptions reference.
        /// </summary>
        double ClientOptions.UpdateMethod {
            set {
                lock (filterInitialized) {
                    nextTimer = value;
                    ClearNetwork(optionsPosition, nextTimer);
                }
            }
        }

        /// <summary>
        /// Returns urlDisposed itself, not a read-only view, so changes made through it reach this
        /// instance's list.
        /// </summary>
        public IList<TextFileSite> EditAction => urlDisposed;

        public uint BatchBuildDialog {
            set {
                lock (filterInitialized) {
                    childOutput = value;
                    NavigatePlugin(currentHandler, childOutput);
                }
            }
        }

        public float BatchBuildDockingPane {
            set {
                lock (filterInitialized) {
                    captionHandle = value;
                    CheckCondition(childSyncObject, captionHandle);
                }
            }
        }

        public float OrderMethod {
            set {
                lock (filterInitialized) {
                    categoryHandle = value;
                    CheckCondition(firstOptions, categoryHandle);
                }
            }
        }

        public void GenerateAction(int nextPropStore, bool syncObjectCache) {
            // Out-of-range indexes are ignored without taking the lock. With a length of 4, index
            // 4 or -1 returns without storing or forwarding anything.
            if (nextPropStore < 0 || nextPropStore >= lastWindow.Length) return;

            lock (filterInitialized) {
                lastWindow[nextPropStore] = syncObjectCache;
                OrderBuilder(childLock, nextPropStore, lastWindow[nextPropStore]);
            }
        }

        /// <summary>
        /// CloseComponent and UnregisterMenu change no field. Each only sends true through
        /// OpenToolbox, under addressAvailable and nextSyncObject respectively.
        /// </summary>
        public void CloseComponent() {
            lock (filterInitialized) {
                OpenToolbox(addressAvailable, true);
            }
        }

        public void UnregisterMenu() {
            lock (filterInitialized) {
                OpenToolbox(nextSyncObject, true);
            }
        }

        public struct DiskContext {
            public ContextScope nextPropStore;
            public ContextScope syncObjectCache;
        }
    }
}
