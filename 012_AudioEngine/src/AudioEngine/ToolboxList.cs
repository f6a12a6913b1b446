/*
 * Implements a multi-tap delay controller made of global settings and one AspectManager per tap.
 * Locked setters and indexed methods store each value, then forward it (with the tap index where
 * there is one) under one of twelve TextFileLoader ids. Each TextFileLoader pairs the key
 * SortOptions saves a setting under with the id used for live forwarding. AttachAddin writes a
 * fixed-order snapshot of all state, and CheckProject resets the globals and every tap. The number
 * of taps is fixed once the constructor fills the list.
 */
using System;
using System.Collections.Generic;
using Util;

namespace AudioEngine {
    public abstract class ToolboxList : DeviceAttribute, DirectoryContext {
        public const int childNames = 5;

        private readonly int syncObjectAvailable;
        private readonly TextFileLoader colorToken;
        private readonly TextFileLoader version;
        private readonly TextFileLoader versionDisposed;
        private readonly TextFileLoader logToken;
        private readonly TextFileLoader keywordsEnabled;
        private readonly TextFileLoader activeTimer;
        private readonly TextFileLoader uriToken;
        private readonly TextFileLoader currentCaption;
        private readonly TextFileLoader firstMessage;
        private readonly TextFileLoader rootFilter;
        private readonly TextFileLoader lineInstance;
        private readonly TextFileLoader reasonLength;

        /// <summary>
        /// The list is private and filled only by the constructor, so its Count, which
        /// DisconnectReference reports, stays equal to the tap count passed in.
        /// </summary>
        private readonly List<AspectManager> outputInitialized = new List<AspectManager>();
        private bool idHandle;
        private double lastKeywords;
        private float activeLine;
        /// <summary>
        /// Holds the RemoveBitmap delegate after first use, so later CheckProject calls reuse one
        /// delegate instead of creating a new one. It is static, so all instances share it.
        /// </summary>
        private static Action<AspectManager> previousColor;

        /// <summary>
        /// Arguments map by position. activeManager is the tap count and wrapperDisposed goes to
        /// the base. firstName becomes the snapshot id syncObjectAvailable, and the twelve loaders
        /// fill the fields in declaration order. The syncObjectCache of the third loader also goes
        /// to the base. The idHandle and syncObjectAvailable parameters hide the fields, so
        /// uriToken and rootFilter receive loaders.
        /// </summary>
        protected ToolboxList(ComponentSerializer nextPropStore, int syncObjectCache, int activeManager, int wrapperDisposed,
        int
        firstName,
        TextFileLoader filterInitialized,
        TextFileLoader timerInstance,
        TextFileLoader firstKeywords,
        TextFileLoader outputLength,
        TextFileLoader handlerDisposed,
        TextFileLoader lastUri,
        TextFileLoader idHandle,
        TextFileLoader nextLock,
        TextFileLoader line,
        TextFileLoader syncObjectAvailable,
        TextFileLoader queryInstance,
        TextFileLoader userDataToken
        ) : base(nextPropStore, syncObjectCache, firstKeywords.syncObjectCache, wrapperDisposed)
        {
            // A zero or negative count leaves the list empty, and every per-tap method then throws
            // for any index.
            for (int nextPropNext = 0; nextPropNext < activeManager; nextPropNext++)
            {
                this.outputInitialized.Add(new AspectManager());
            }
            this.syncObjectAvailable = firstName;
            colorToken = filterInitialized;
            version = timerInstance;
            versionDisposed = firstKeywords;
            logToken = outputLength;
            keywordsEnabled = handlerDisposed;
            activeTimer = lastUri;
            uriToken = idHandle;
            currentCaption = nextLock;
            firstMessage = line;
            rootFilter = syncObjectAvailable;
            lineInstance = queryInstance;
            reasonLength = userDataToken;

            // Runs after the list is filled, so each new tap is reset along with the globals.
            CheckProject();
        }

        public int DisconnectReference {
            get { return outputInitialized.Count; }
        }

        /// <summary>
        /// Only fields and taps are reset. None of the forwarding calls that the setters make are
        /// issued, so values sent earlier are not resent.
        /// </summary>
        public sealed override void CheckProject() {
            idHandle = false;
            lastKeywords = 0;
            activeLine = 0;
            timerInstance = ResourceQueue.syncObjectCache;

            outputInitialized.ForEach(previousColor ?? (previousColor = RemoveBitmap));
        }

        public override void AttachAddin(ComponentSerializer nextPropStore) {
            lock (filterInitialized) {
                // The lock keeps the snapshot in step with the setters. Values go out in a fixed
                // order: the globals first, then each tap's fields with its coefficient array in
                // the middle. Anything reading this data must follow the same order and tap count.
                ImageHelper printInfo = ImageHelper.PrintStub(syncObjectAvailable, 512);
                printInfo.ExitActivator(ExitDatabase);
                printInfo.ExitActivator(timerInstance);

                printInfo.UncheckMethod(firstName);
                printInfo.UncheckMethod(idHandle);

                printInfo.UpdateDisk(lastKeywords);
                printInfo.NavigateDialog(activeLine);
                foreach (AspectManager aspectManager in outputInitialized) {
                    printInfo.UpdateDisk(aspectManager.nextPropStore);
                    printInfo.UpdateDisk(aspectManager.syncObjectCache);
                    printInfo.UpdateDisk(aspectManager.activeManager);
                    printInfo.ExitActivator(aspectManager.wrapperDisposed);
                    printInfo.NavigateDialog(aspectManager.firstName);
                    // The coefficients are written one by one with no length written first, so a
                    // reader must already know how many there are.
                    foreach (float value in aspectManager.filterInitialized) {
                        float valueActive = (float) value;
                        printInfo.NavigateDialog(valueActive);
                    }
                    printInfo.NavigateDialog(aspectManager.timerInstance);
                    printInfo.UpdateDisk(aspectManager.firstKeywords);
                }

                nextPropStore.RemoveResource(printInfo, false);
            }
        }

        /// <summary>
        /// Each global setter stores the value and forwards it under its loader's syncObjectCache
        /// id while holding the lock.
        /// </summary>
        public bool FormatForm {
            set {
                lock (filterInitialized) {
                    idHandle = value;
                    OpenToolbox(version.syncObjectCache, idHandle);
                }
            }
        }

        public double CloneClient
 {
            set {
                lock (filterInitialized) {
                    lastKeywords = value;
                    ClearNetwork(logToken.syncObjectCache, lastKeywords);
                }
            }
        }

        /// <summary>
        /// The double is narrowed to float before it is stored, so the value forwarded and later
        /// saved is the float. For example, 0.1 is kept as the nearest float, not as 0.1 exactly.
        /// </summary>
        public double PublishDomain
 {
            set {
                lock (filterInitialized) {
                    activeLine = (float) value;
                    CheckCondition(keywordsEnabled.syncObjectCache, activeLine);
                }
            }
        }

        /// <summary>
        /// The per-tap methods do not check the index. One outside 0 to DisconnectReference-1 makes
        /// the List indexer throw ArgumentOutOfRangeException inside the lock, before anything is
        /// stored or forwarded.
        /// </summary>
        public void ChangePackage(int nextPropStore, double syncObjectCache) {
            lock (filterInitialized) {
                outputInitialized[nextPropStore].nextPropStore = syncObjectCache;
                ReduceNetwork(activeTimer.syncObjectCache, nextPropStore, outputInitialized[nextPropStore].nextPropStore);
            }
        }

        public void ProcessMethod(int nextPropStore, double syncObjectCache) {
            lock (filterInitialized) {
                outputInitialized[nextPropStore].syncObjectCache = syncObjectCache;
                ReduceNetwork(rootFilter.syncObjectCache, nextPropStore, outputInitialized[nextPropStore].syncObjectCache);
            }
        }

        public void InsertConnection(int nextPropStore, double syncObjectCache) {
            lock (filterInitialized) {
                outputInitialized[nextPropStore].activeManager = syncObjectCache;
                ReduceNetwork(uriToken.syncObjectCache, nextPropStore, outputInitialized[nextPropStore].activeManager);
            }
        }

        public void CleanDirectory(int nextPropStore, float syncObjectCache) {
            lock (filterInitialized) {
                // Rounds by adding 0.5 and truncating toward zero: 2.6 becomes 3 and 2.4 becomes
                // 2. A negative input behaves differently: -1.6 becomes -1.1 and then -1.
                outputInitialized[nextPropStore].wrapperDisposed = (int) (syncObjectCache + 0.5f);
                PublishComponent(currentCaption.syncObjectCache, nextPropStore, outputInitialized[nextPropStore].wrapperDisposed);
            }
        }

        public void DisableSelection(int nextPropStore, double syncObjectCache, double[] activeManager) {
            lock (filterInitialized) {
                outputInitialized[nextPropStore].firstName = (float) syncObjectCache;
                // New coefficients overwrite the start of the tap's array. A shorter input leaves
                // later slots unchanged. A longer one throws IndexOutOfRangeException after
                // firstName and the earlier slots have already been written.
                for (int n = 0; n < activeManager.Length; n++) {
                    outputInitialized[nextPropStore].filterInitialized[n] = (float) activeManager[n];
                }
                // Forwards the whole combined array from HideCondition, so coefficients that were
                // not just copied are sent too.
                float[] valueNext = HideCondition(nextPropStore);
                NavigateEditor(firstMessage.syncObjectCache, nextPropStore, valueNext);
            }
        }

        public void TogglePartition(int nextPropStore, double syncObjectCache) {
            lock (filterInitialized) {
                outputInitialized[nextPropStore].timerInstance = (float) syncObjectCache;
                EditStub(lineInstance.syncObjectCache, nextPropStore, outputInitialized[nextPropStore].timerInstance);
            }
        }

        public void NavigateOutline(int nextPropStore, double syncObjectCache) {
            lock (filterInitialized) {
                outputInitialized[nextPropStore].firstKeywords = syncObjectCache;
                ReduceNetwork(reasonLength.syncObjectCache, nextPropStore, outputInitialized[nextPropStore].firstKeywords);
            }
        }

        public override bool SortOptions(FormSite nextPropStore) {
            // Because && short-circuits, each save runs only if every earlier one succeeded. The
            // first failure skips all later keys and the method returns false. Keys come from each
            // loader's nextPropStore.
            bool isSuccess = RebuildTemplate(nextPropStore, versionDisposed.nextPropStore, "multi-tap delay" +
                " inputRoute", timerInstance);
            isSuccess = isSuccess && JoinLine(nextPropStore, colorToken.nextPropStore, "multi-tap delay used",
                firstName);
            isSuccess = isSuccess && JoinLine(nextPropStore, version.nextPropStore, "multi-tap delay inState",
                idHandle);
            isSuccess = isSuccess && JoinXmlFile(nextPropStore, logToken.nextPropStore, "multi-tap delay mix",
                lastKeywords);
            isSuccess = isSuccess && CopyCommand(nextPropStore, keywordsEnabled.nextPropStore,
                "multi-tap delay dezip coeff", activeLine);
            // For each tap the index n is passed twice. The coefficient array uses the same
            // layout, first value then coefficients, that DisableSelection forwards.
            for (int n = 0; n < this.DisconnectReference; n++) {
                AspectManager aspectManager = outputInitialized[n];
                isSuccess = isSuccess && CloseTeltanex(nextPropStore, activeTimer.nextPropStore, "multi-tap delay" +
                    " gain", n, n, aspectManager.nextPropStore);
                isSuccess = isSuccess && CloseTeltanex(nextPropStore, rootFilter.nextPropStore,
                    "multi-tap delay" + " delay time", n, n, aspectManager.syncObjectCache);
                isSuccess = isSuccess && CloseTeltanex(nextPropStore, uriToken.nextPropStore, "multi-tap" +
                    " delay feedback", n, n, aspectManager.activeManager);
                isSuccess = isSuccess && BuildFile(nextPropStore, currentCaption.nextPropStore, "multi-tap delay filter type", n, n, aspectManager.wrapperDisposed);
                float[] valueActive = HideCondition(n);
                isSuccess = isSuccess && OrderToolbox(nextPropStore, firstMessage.nextPropStore, "multi-tap delay filter coeffs", n, n, valueActive);
                isSuccess = isSuccess && QuoteMethod(nextPropStore, lineInstance.nextPropStore, "multi-tap delay lfo delta", n, n, aspectManager.timerInstance);
                isSuccess = isSuccess && CloseTeltanex(nextPropStore, reasonLength.nextPropStore, "multi-tap delay lfo depth", n, n, aspectManager.firstKeywords);
            }
            return isSuccess;
        }

        /// <summary>
        /// Builds a new array of 1 + coefficient count with firstName at index 0. For a first value
        /// of 0.5 and coefficients {1, 2} it returns {0.5, 1, 2}. The result is a fresh array, so
        /// changing it leaves the tap unchanged.
        /// </summary>
        private float[] HideCondition(int nextPropStore) {
            float[] value = new float[1 + outputInitialized[nextPropStore].filterInitialized.Length];
            value[0] = outputInitialized[nextPropStore].firstName;
            for (int n = 0; n < outputInitialized[nextPropStore].filterInitialized.Length; n++) {
                value[n + 1] = outputInitialized[nextPropStore].filterInitialized[n];
            }
            return value;
        }

        /// <summary>
        /// It is static so that a single delegate, kept in previousColor, can serve CheckProject
        /// for every instance.
        /// </summary>
        private static void RemoveBitmap(AspectManager nextPropStore) {
            nextPropStore.QuoteReference();
        }

        /// <summary>
        /// The first value is the key SortOptions saves under, and the second is the id passed to
        /// the live forwarding calls.
        /// </summary>
        protected struct TextFileLoader {
            public int nextPropStore;
            public int syncObjectCache;
            public TextFileLoader(int nextPropStore, int syncObjectCache) {
                this.nextPropStore = nextPropStore;
                this.syncObjectCache = syncObjectCache;
            }
        }
    }
}
