/*
 * Holds a six-leg block of settings in private fields, sends each change out through the base
 * class and can replay or list the whole state. CheckProject resets every field to its default and
 * then runs the base reset. Each setter takes the shared filterInitialized lock, stores the value
 * and publishes it under an identifier of 6800 plus an even offset. AttachAddin packs every field
 * into one ImageHelper message in a fixed order. SortOptions reports each field under the next odd
 * identifier and stops at the first entry that fails.
 */
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen;
using PRIRORA.TalbeVik;

namespace AudioEngine
{
    /// <summary>
    /// Every mutable field is read and written only inside lock (filterInitialized), so setters,
    /// AttachAddin and SortOptions never see a half-applied update.
    /// </summary>
    public sealed class FunctionStream : TextFileFactory
    {
        /// <summary>
        /// Sets the size of the five per-leg arrays, is what CheckFunction and RemoveCondition
        /// return, and is how many elements JoinDisk and SplitPackage copy.
        /// </summary>
        public const int uriLength = 6;

        private readonly int[] timerInstance = new int[uriLength];
        /// <summary>
        /// Always holds exactly three values, and CleanConnection replaces all three together.
        /// </summary>
        private readonly uint[] windowCount = new uint[3];
        private readonly float[] urlCache = new float[uriLength];
        private readonly float[] currentUri = new float[uriLength];
        private readonly bool[] colorMap = new bool[uriLength];

        private bool timerEnabled;
        private float lastAddress;
        private float variableAvailable;

        private uint category;
        private uint parentPath;
        private bool parentMessage;

        /// <summary>
        /// Calls CheckProject after the base constructor has run, so the object starts with the
        /// same defaults a later reset gives.
        /// </summary>
        public FunctionStream(ComponentSerializer nextPropStore, int syncObjectCache)
        : base(nextPropStore, syncObjectCache, 6800 + 4, 6810, 6812, 6814, 6816, 6818)
        {
            CheckProject();
        }

        public override void CheckProject()
        {
            // Each leg's route goes back to ResourceQueue.syncObjectCache and its two floats and
            // flag are cleared.
            for (int i = 0; i < uriLength; i++)
            {
                timerInstance[i] = ResourceQueue.syncObjectCache;
                urlCache[i] = 0.0f;
                currentUri[i] = 0.0f;
                colorMap[i] = false;
            }

            // A value of 2 is what the order setters store for any enum value other than Fourth or
            // Seventh, so the defaults match that fallback case.
            category = 2;
            parentPath = 2;
            windowCount[0] = 0;
            windowCount[1] = 1;
            windowCount[2] = 2;
            timerEnabled = false;
            lastAddress = 0.5f;
            variableAvailable = 1.0f;
            parentMessage = false;

            // The base reset runs last, after this class has set its own fields.
            base.CheckProject();
        }

        public override void AttachAddin(ComponentSerializer nextPropStore)
        {
            lock (filterInitialized)
            {
                // The second argument grows with the array lengths. With the current lengths it is
                // 41 + 3*4 + 6*4 + 6*4 + 18 + 6 = 125, so resizing an array changes it.
                ImageHelper notificationRef = ImageHelper.PrintStub(6800, 41 + windowCount.Length * 4 + urlCache.Length * 4 + currentUri.Length * 4 + 18 + colorMap.Length);

                // Inherited values and local fields are interleaved, and each foreach writes its
                // whole array before the next group. Reordering any write changes the layout of
                // the message.
                notificationRef.InsertSymbol((uint)ExitDatabase);
                notificationRef.UncheckMethod(firstName);
                notificationRef.UncheckMethod(FormatForm);

                for (int i = 0; i < uriLength; i++)
                {
                    notificationRef.InsertSymbol((uint)timerInstance[i]);
                }

                notificationRef.UncheckMethod(ChangeDialog);
                notificationRef.UncheckMethod(ResolveConfig);
                notificationRef.InsertSymbol((uint)OrderOutline);
                notificationRef.InsertSymbol((uint)SelectConfig);
                notificationRef.UncheckMethod(NavigateAssembly);

                foreach (uint currentXml in windowCount)
                {
                    notificationRef.InsertSymbol(currentXml);
                }

                foreach (float currentXml in urlCache)
                {
                    notificationRef.NavigateDialog(currentXml);
                }

                foreach (float currentXml in currentUri)
                {
                    notificationRef.NavigateDialog(currentXml);
                }

                notificationRef.UncheckMethod(timerEnabled);
                notificationRef.NavigateDialog(lastAddress);
                notificationRef.NavigateDialog(variableAvailable);
                notificationRef.InsertSymbol(category);
                notificationRef.InsertSymbol(parentPath);
                notificationRef.UncheckMethod(parentMessage);

                foreach (bool currentXml in colorMap)
                {
                    notificationRef.UncheckMethod(currentXml);
                }

                nextPropStore.RemoveResource(notificationRef, false);
            }
        }

        /// <summary>
        /// Both counts equal the number of legs that SelectEditor and DisconnectPath index.
        /// </summary>
        public override int CheckFunction { get { return uriLength; } }
        public override int RemoveCondition { get { return uriLength; } }

        public override void SelectEditor(int nextPropStore, int syncObjectCache)
        {
            lock (filterInitialized)
            {
                // The index must be from 0 to 5, or the array access throws
                // IndexOutOfRangeException before anything is published.
                timerInstance[nextPropStore] = syncObjectCache;
                PublishComponent(6800 + 6, nextPropStore, timerInstance[nextPropStore]);
            }
        }

        public override int DisconnectPath(int nextPropStore)
        {
            int filterRef;

            // The read takes the same lock as SelectEditor, so it returns either the old route or
            // the new one.
            lock (filterInitialized)
                filterRef = timerInstance[nextPropStore];

            return filterRef;
        }

        public override int RemoveProcess(int nextPropStore)
        {
            // Gives each leg of each instance its own number. For example, with ExitDatabase 2 and
            // leg 3 the result is activeFont + 6*2 + 3 = activeFont + 15. Legs 0 to 5 of instance
            // 2 map to offsets 12 to 17 and never overlap instance 1 or 3.
            return ResourceQueue.activeFont + CheckFunction * ExitDatabase + nextPropStore;
        }

        public void CleanConnection(uint nextPropStore, uint syncObjectCache, uint activeManager)
        {
            lock (filterInitialized)
            {
                // All three values are stored before the single FindDomain call, which sends the
                // array as a whole.
                windowCount[0] = nextPropStore;
                windowCount[1] = syncObjectCache;
                windowCount[2] = activeManager;
                FindDomain(6800 + 8, windowCount);
            }
        }

        public void JoinDisk(float[] nextPropStore)
        {
            lock (filterInitialized)
            {
                // The input must hold at least uriLength elements. Extra elements are ignored, and
                // a shorter array throws midway, leaving the first elements already copied.
                for (int i = 0; i < uriLength; i++)
                {
                    urlCache[i] = nextPropStore[i];
                }

                Join(6800 + 20, urlCache);
            }
        }

        /// <summary>
        /// Works like JoinDisk but fills currentUri and publishes on 6800 + 22.
        /// </summary>
        public void SplitPackage(float[] nextPropStore)
        {
            lock (filterInitialized)
            {
                for (int i = 0; i < uriLength; i++)
                {
                    currentUri[i] = nextPropStore[i];
                }

                Join(6800 + 22, currentUri);
            }
        }

        /// <summary>
        /// Like the other write-only properties below, this keeps the value so AttachAddin and
        /// SortOptions can report it later.
        /// </summary>
        public bool OpenEmulator
        {
            set
            {
                lock (filterInitialized)
                {
                    timerEnabled = value;
                    OpenToolbox(6800 + 24, timerEnabled);
                }
            }
        }

        public float DisposeSelection
        {
            set
            {
                lock (filterInitialized)
                {
                    lastAddress = value;
                    CheckCondition(6800 + 26, lastAddress);
                }
            }
        }

        public float UnregisterDeployment
        {
            set
            {
                lock (filterInitialized)
                {
                    variableAvailable = value;
                    CheckCondition(6800 + 28, variableAvailable);
                }
            }
        }

        public BassManagementFilterOrder UnregisterEditor
        {
            set
            {
                lock (filterInitialized)
                {
                    // Fourth maps to 3, Seventh maps to 4 and any other value maps to 2, so an
                    // unexpected enum value falls back to the default order and is not rejected.
                    category = (uint)(value == BassManagementFilterOrder.Fourth ? 3 : (value == BassManagementFilterOrder.Seventh ? 4 : 2));
                    NavigatePlugin(6800 + 30, category);
                }
            }
        }

        public BassManagementFilterOrder AllocateSelection
        {
            set
            {
                lock (filterInitialized)
                {
                    // Uses the same mapping as UnregisterEditor, but stores into parentPath and
                    // publishes on 6800 + 32.
                    parentPath = (uint)(value == BassManagementFilterOrder.Fourth ? 3 : (value == BassManagementFilterOrder.Seventh ? 4 : 2));
                    NavigatePlugin(6800 + 32, parentPath);
                }
            }
        }

        public bool FreeReference
        {
            set
            {
                lock (filterInitialized)
                {
                    parentMessage = value;
                    OpenToolbox(6800 + 34, parentMessage);
                }
            }
        }

        public void InsertPackage(int nextPropStore, bool syncObjectCache)
        {
            lock (filterInitialized)
            {
                // The index must be from 0 to 5. The stored flag is what gets sent, so the
                // published value always matches the field.
                colorMap[nextPropStore] = syncObjectCache;
                OrderBuilder(6800 + 36, nextPropStore, colorMap[nextPropStore]);
            }
        }

        public override bool SortOptions(FormSite nextPropStore)
        {
            // Once one entry returns false, && skips every later call, so the listing stops at the
            // first failure.
            bool successRef = true;

            // Every identifier here is one higher than the one its setter publishes on. For
            // example, timerInstance is set on 6806 and listed on 6807. Inherited values use the
            // odd identifiers that lie between them.
            successRef = successRef && JoinLine(nextPropStore, 6800 + 3, "Multi Format Monitor used", firstName);
            successRef = successRef && JoinLine(nextPropStore, 6800 + 5, "Multi Format Monitor inState", FormatForm);

            for (int i = 0; i < uriLength; i++)
            {
                // Each leg writes two entries, route and mute flag, and passes the leg index
                // twice.
                successRef = successRef && BuildFile(nextPropStore, 6800 + 7, "Multi Format Monitor leg " + i + " inputRoute", i, i, timerInstance[i]);
                successRef = successRef && BuildXmlFile(nextPropStore, 6800 + 37, "Multi Format Monitor leg " + i + " mute", i, i, colorMap[i]);
            }

            successRef = successRef && DisposeOptions(nextPropStore, 6800 + 31, "Multi Format Monitor lpOrder", category);
            successRef = successRef && DisposeOptions(nextPropStore, 6800 + 33, "Multi Format Monitor hpOrder", parentPath);
            successRef = successRef && JoinLine(nextPropStore, 6800 + 25, "Multi Format Monitor folddownState", timerEnabled);
            successRef = successRef && JoinLine(nextPropStore, 6800 + 11, "Multi Format Monitor invertLeft", ChangeDialog);
            successRef = successRef && JoinLine(nextPropStore, 6800 + 13, "Multi Format Monitor monoState", ResolveConfig);
            successRef = successRef && DisposeOptions(nextPropStore, 6800 + 15, "Multi Format Monitor monoFrom", (uint)OrderOutline);
            successRef = successRef && DisposeOptions(nextPropStore, 6800 + 17, "Multi Format Monitor monoTo", (uint)SelectConfig);
            successRef = successRef && JoinLine(nextPropStore, 6800 + 19, "Multi Format Monitor leftRightReverse", NavigateAssembly);
            successRef = successRef && CopyForm(nextPropStore, 6800 + 9, "Multi Format Monitor leftRightLfeLegIndex", windowCount);
            successRef = successRef && QuotePage(nextPropStore, 6800 + 21, "Multi Format Monitor folddownToL", urlCache);
            successRef = successRef && QuotePage(nextPropStore, 6800 + 23, "Multi Format Monitor folddownToR", currentUri);
            successRef = successRef && CopyCommand(nextPropStore, 6800 + 27, "Multi Format Monitor crossoverW0", lastAddress);
            successRef = successRef && CopyCommand(nextPropStore, 6800 + 29, "Multi Format Monitor levelGain", variableAvailable);
            successRef = successRef && JoinLine(nextPropStore, 6800 + 35, "Multi Format Monitor bassManState", parentMessage);

            return successRef;
        }
    }

    /// <summary>
    /// Has no state of its own. The constructor supplies fixed arguments, including the label
    /// "10-biquad Parametric EQs", to ServerScope.
    /// </summary>
    public sealed class AspectEventArgs : ServerScope
    {
        /// <summary>
        /// CheckProject runs once the base constructor has finished, so the instance starts in its
        /// reset state.
        /// </summary>
        public AspectEventArgs(ComponentSerializer nextPropStore, int syncObjectCache)
        : base(nextPropStore, syncObjectCache, 10, ResourceQueue.lastWrapper, 1600, 1603, 1605, 1604, 1607, 1606, 1609, 1608, "10-biquad Parametric EQs")
        => CheckProject();
    }
}
