/*
 * Implements a simple delay controller with one flag and eight double settings. Each setting has a
 * locked setter that stores the value and forwards it as a float under one of eleven
 * ReferenceSerializer ids. Each pair holds the save key first and the forwarding id second.
 * CheckProject restores the defaults and AttachAddin writes a fixed-order snapshot. SortOptions
 * saves every setting and stops at the first failed save.
 */
namespace AudioEngine {
    public abstract class ViewOptions : DeviceAttribute, DirectoryContext {
        #region Variables
        private readonly int syncObjectAvailable;
        private readonly ReferenceSerializer colorToken;
        private readonly ReferenceSerializer version;
        private readonly ReferenceSerializer versionDisposed;
        private readonly ReferenceSerializer logToken;
        private readonly ReferenceSerializer rootFilter;
        private readonly ReferenceSerializer uriToken;
        private readonly ReferenceSerializer urlToken;
        private readonly ReferenceSerializer rootNames;
        private readonly ReferenceSerializer lineInstance;
        private readonly ReferenceSerializer reasonLength;
        private readonly ReferenceSerializer keywordsEnabled;

        /// <summary>
        /// Settings are kept as double, but every forwarding call, snapshot write and save narrows
        /// them to float. Full precision exists only in these fields.
        /// </summary>
        private bool idHandle;
        private double lastKeywords;
        private double parentSession;
        private double syncObjectHandle;
        private double categoryLength;
        private double parentOptions;
        private double wrapperInstance;
        private double userDataPosition;
        private double activeLine;

        #endregion

        /// <summary>
        /// nextPropStore is the key SortOptions saves under, and syncObjectCache is the id the
        /// setters forward under.
        /// </summary>
        protected struct ReferenceSerializer {
            public int nextPropStore;
            public int syncObjectCache;

            public ReferenceSerializer(int nextPropStore, int syncObjectCache) {
                this.nextPropStore = nextPropStore;
                this.syncObjectCache = syncObjectCache;
            }
        }

        /// <summary>
        /// Arguments map by position. activeManager and the third pair's syncObjectCache go to the
        /// base, and wrapperDisposed becomes the snapshot id syncObjectAvailable. The eleven pairs
        /// fill the fields in declaration order. The idHandle and syncObjectAvailable parameters
        /// hide the fields, so rootNames and keywordsEnabled receive pairs.
        /// </summary>
        protected ViewOptions(ComponentSerializer nextPropStore, int syncObjectCache, int activeManager, int wrapperDisposed,
            ReferenceSerializer firstName,
            ReferenceSerializer filterInitialized,
            ReferenceSerializer timerInstance,
            ReferenceSerializer firstKeywords,
            ReferenceSerializer outputLength,
            ReferenceSerializer handlerDisposed,
            ReferenceSerializer lastUri,
            ReferenceSerializer idHandle,
            ReferenceSerializer nextLock,
            ReferenceSerializer line,
            ReferenceSerializer syncObjectAvailable
            ) : base(nextPropStore, syncObjectCache, timerInstance.syncObjectCache, activeManager) {
            
            this.syncObjectAvailable = wrapperDisposed;
            colorToken = firstName;
            version = filterInitialized;
            versionDisposed = timerInstance;
            logToken = firstKeywords;
            rootFilter = outputLength;
            uriToken = handlerDisposed;
            urlToken = lastUri;
            rootNames = idHandle;
            lineInstance = nextLock;
            reasonLength = line;
            keywordsEnabled = syncObjectAvailable;

            // Ends by applying the defaults, so a new instance starts from the same state as a
            // reset.
            CheckProject();
        }

        /// <summary>
        /// Only fields change here. No CheckCondition or OpenToolbox call is made, so values
        /// forwarded earlier are not resent. parentSession starts at 44100 and categoryLength at 1;
        /// every other setting is 0 and the flag is false.
        /// </summary>
        public sealed override void CheckProject() {
            // Default values
            timerInstance = ResourceQueue.syncObjectCache;
            idHandle = false;
            lastKeywords = 0;
            parentSession = 44100d;
            syncObjectHandle = 0;
            categoryLength = 1;
            parentOptions = 0;
            wrapperInstance = 0;
            userDataPosition = 0;
            activeLine = 0;
        }

        public override void AttachAddin(ComponentSerializer nextPropStore) {
            lock (filterInitialized) {
                // Writes the ids, the two inherited values, firstName and the flag, then the eight
                // settings as floats in declaration order. A reader must follow this order.
                ImageHelper printInfo = ImageHelper.PrintStub(syncObjectAvailable, 128);
                printInfo.ExitActivator(ExitDatabase);
                printInfo.ExitActivator(timerInstance);

                printInfo.UncheckMethod(firstName);
                printInfo.UncheckMethod(idHandle);

                printInfo.NavigateDialog((float) lastKeywords);
                printInfo.NavigateDialog((float) parentSession);
                printInfo.NavigateDialog((float) syncObjectHandle);
                printInfo.NavigateDialog((float) categoryLength);
                printInfo.NavigateDialog((float) parentOptions);
                printInfo.NavigateDialog((float) wrapperInstance);
                printInfo.NavigateDialog((float) userDataPosition);
                printInfo.NavigateDialog((float) activeLine);

                nextPropStore.RemoveResource(printInfo, false);
            }
        }

        /// <summary>
        /// FormatForm forwards through OpenToolbox, and every double setter below forwards through
        /// CheckCondition.
        /// </summary>
        public bool FormatForm {
            set {
                lock (filterInitialized) {
                    idHandle = value;
                    OpenToolbox(version.syncObjectCache, idHandle);
                }
            }
        }

        /// <summary>
        /// ToolboxList.CloneClient forwards a double through ClearNetwork. This one instead sends
        /// the value narrowed to float through CheckCondition.
        /// </summary>
        public double CloneClient {
            set {
                lock (filterInitialized) {
                    lastKeywords = value;
                    CheckCondition(logToken.syncObjectCache, (float) lastKeywords);
                }
            }
        }

        public double OpenBuilder {
            set {
                lock (filterInitialized) {
                    parentSession = value;
                    CheckCondition(rootFilter.syncObjectCache, (float) parentSession);
                }
            }
        }

        public double ChangeEditor {
            set {
                lock (filterInitialized) {
                    syncObjectHandle = value;
                    CheckCondition(uriToken.syncObjectCache, (float) syncObjectHandle);
                }
            }
        }

        public double ResolveRegistry {
            set {
                lock (filterInitialized) {
                    categoryLength = value;
                    CheckCondition(urlToken.syncObjectCache, (float) categoryLength);
                }
            }
        }

        public double DetachFunction {
            set {
                lock (filterInitialized) {
                    parentOptions = value;
                    CheckCondition(rootNames.syncObjectCache, (float) parentOptions);
                }
            }
        }

        public double ReduceToolbox {
            set {
                lock (filterInitialized) {
                    wrapperInstance = value;
                    CheckCondition(lineInstance.syncObjectCache, (float) wrapperInstance);
                }
            }
        }

        public double GenerateBookmark {
            set {
                lock (filterInitialized) {
                    userDataPosition = value;
                    CheckCondition(reasonLength.syncObjectCache, (float) userDataPosition);
                }
            }
        }

        /// <summary>
        /// Stores the full double and narrows only the copy it forwards. ToolboxList.PublishDomain,
        /// by contrast, stores the float itself.
        /// </summary>
        public double PublishDomain {
            set {
                lock (filterInitialized) {
                    activeLine = value;
                    CheckCondition(keywordsEnabled.syncObjectCache, (float) activeLine);
                }
            }
        }

        public override bool SortOptions(FormSite nextPropStore) {
            // Saves run in a fixed order joined by &&, so the first failed save skips the rest and
            // the method returns false. Labels are fixed strings, and keys are each pair's
            // nextPropStore.
            bool isSuccess = RebuildTemplate(nextPropStore, versionDisposed.nextPropStore, "simple delay" +
                " inputRoute", timerInstance);
            isSuccess = isSuccess && JoinLine(nextPropStore, colorToken.nextPropStore, "simple delay used",
                firstName);
            isSuccess = isSuccess && JoinLine(nextPropStore, version.nextPropStore, "simple delay inState",
                idHandle);
            isSuccess = isSuccess && CopyCommand(nextPropStore, logToken.nextPropStore, "simple delay mix",
                (float) lastKeywords);
            isSuccess = isSuccess && CopyCommand(nextPropStore, rootFilter.nextPropStore, "simple delay delayTime",
                (float) parentSession);
            isSuccess = isSuccess && CopyCommand(nextPropStore, uriToken.nextPropStore, "simple delay feedback",
                (float) syncObjectHandle);
            isSuccess = isSuccess && CopyCommand(nextPropStore, urlToken.nextPropStore, "simple delay coeffLP",
                (float) categoryLength);
            isSuccess = isSuccess && CopyCommand(nextPropStore, rootNames.nextPropStore, "simple delay coeffHP",
                (float) parentOptions);
            // lineInstance and reasonLength are saved here, as ReduceToolbox and GenerateBookmark
            // change the values behind them.
            isSuccess = isSuccess && CopyCommand(nextPropStore, lineInstance.nextPropStore,
                "simple delay lfoDelta", (float) wrapperInstance);
            isSuccess = isSuccess && CopyCommand(nextPropStore, reasonLength.nextPropStore,
                "simple delay lfoDepth", (float) userDataPosition);
            // dezipCoeff is saved last, from activeLine, which PublishDomain sets.
            isSuccess = isSuccess && CopyCommand(nextPropStore, keywordsEnabled.nextPropStore,
                "simple delay dezipCoeff", (float) activeLine);
            return isSuccess;
        }
    }
}
