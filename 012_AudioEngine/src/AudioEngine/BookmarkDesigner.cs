namespace AudioEngine
{
    using System.Collections.Generic;

    /// <summary>
    ///  Provides a base for classes that operate on "band" sliders e.g. 
    ///  Dynamic EQ, Bass Boost/Cut
    /// </summary>
    public abstract class BookmarkDesigner : QueueResolver, MenuStream, PageTree
    {
        #region Constants

        /// <summary>
        ///  The default sample rate in Hz.
        /// </summary>
        public const double windowCollection = 99999;

        #endregion

        #region Private and Protected Data Members

        private readonly int session;

        private readonly ControlCollection childMessage;
        private readonly ControlCollection activeCaption;
        private readonly ControlCollection categoryEnabled;
        private readonly ControlCollection fontHandle;
        private readonly ControlCollection categoryCache;
        private readonly ControlCollection reasonEnabled;
        private readonly ControlCollection previousNames;
        private readonly ControlCollection containerPosition;
        private readonly ControlCollection idHandle;
        private readonly ControlCollection valuesLength;
        private readonly ControlCollection rootReason;
        private readonly ControlCollection keywordsSet;
        private readonly ControlCollection containerID;

        private readonly int activeCancel;  // message
        private readonly int containerDisposed;  // message

        private readonly List<DockingPaneList> currentCategory = new List<DockingPaneList>(); // band message lists

        // Whether to enable the band
        private bool dataMap;
        private int previousLine;      // from message: index of bandMsg list in erql (or 0 if not enabled)
        private int childCategory;      // sidechain: index of scBandMsg list in erql (or 0 if not enabled)
        private double lastCategory;      // sample rate in Hz

        // scListen
        private int childReason;

        // The bandMsg list to use: the message or from sidechain signal list
        private bool activeFilter;

        #endregion

        #region Constructor

        /// <summary>
        /// This class should not be instantiated directly.
        /// Use a subclass e.g. OptionsLayout.
        /// </summary>
        /// <param name="childHandler">The list of operators.</param>
        /// <param name="sessionPosition">The index of this operator in the list.</param>
        /// <param name="idInstance">An identifier for the sub-class type.</param>
        /// <param name="userDataAvailable">The number of bands.</param>
        /// <param name="containerInstance">The address of the message inlet effect parameter.</param>
        /// <param name="nameHandle">The address of the sidechain inlet effect parameter.</param>
        /// <param name="firstVersion">The address of the operator's parameter block.</param>
        /// <param name="nameLength">Addresses for the "used" parameter.</param>
        /// <param name="namesList">Addresses for the "inState" parameter.</param>
        /// <param name="firstOptions">Addresses for the input route parameters.</param>
        /// <param name="activeCancel">Addresses for the "scListen" parameter.</param>
        /// <param name="idMap">Addresses for the band frequency parameters.</param>
        /// <param name="dataMap">Addresses for the band Q parameters.</param>
        /// <param name="lastCategory">Addresses for the band threshold parameters.</param>
        /// <param name="previousUserData">Addresses for the band slope parameters.</param>
        /// <param name="syncObjectCount">Addresses for the band attack parameters.</param>
        /// <param name="parentWindow">Addresses for the band release parameters.</param>
        /// <param name="activeOptions">Addresses for the band gain parameters.</param>
        /// <param name="handlerSet">Addresses for the band type parameters.</param>
        /// <param name="reasonPosition">Addresses for the sample rate parameter.</param>
        protected BookmarkDesigner(ContextDictionary childHandler, int sessionPosition, int idInstance, int userDataAvailable,
            int containerInstance, int nameHandle, int firstVersion,
            ControlCollection nameLength, ControlCollection namesList, ControlCollection firstOptions,
            ControlCollection activeCancel, ControlCollection idMap, ControlCollection dataMap, ControlCollection lastCategory,
            ControlCollection previousUserData, ControlCollection syncObjectCount, ControlCollection parentWindow,
            ControlCollection activeOptions, ControlCollection handlerSet, ControlCollection reasonPosition)
            : base(childHandler, sessionPosition, ListFile((int)idInstance, sessionPosition, userDataAvailable))
        {
            // One band message list per band; firstLog reports this count, so the block written by
            // CopyLine and the registrations in FormatPartition both size themselves from it.
            for (int childReason = 0; childReason < userDataAvailable; childReason++)
            {
                currentCategory.Add(new DockingPaneList());
            }

            this.activeCancel = containerInstance;
            containerDisposed = nameHandle;
            session = firstVersion;

            childMessage = nameLength;
            activeCaption = namesList;
            categoryEnabled = firstOptions;
            fontHandle = activeCancel;
            categoryCache = idMap;
            reasonEnabled = dataMap;
            previousNames = lastCategory;
            containerPosition = previousUserData;
            idHandle = syncObjectCount;
            valuesLength = parentWindow;
            rootReason = activeOptions;
            keywordsSet = handlerSet;
            containerID = reasonPosition;

            // Called after every address is stored, because ConnectTeltanex resets state that the
            // setters later send to those addresses.
            ConnectTeltanex();
        }

        public int firstLog
        {
            get { return currentCategory.Count; }
        }
        #endregion

        #region Default Values

        /// <summary>
        /// Builds one Vector per band, all of type childHandler, with consecutive indices starting
        /// at sessionPosition * idInstance, so each operator instance owns a disjoint block.
        /// Example: instance 2 of a 2-band unit gets indices 4 and 5.
        /// </summary>
        private static List<Vector> ListFile(int childHandler, int sessionPosition, int idInstance)
        {
            List<Vector> childSession = new List<Vector>();
            int scene = sessionPosition * idInstance;

            for (int childReason = 0; childReason < idInstance; childReason++)
            {
                childSession.Add(new Vector(childHandler, scene + childReason));
            }

            return childSession;
        }

        /// <summary>
        /// Sets the default values to the operator.
        /// </summary>
        public sealed override void ConnectTeltanex()
        {
            // The band is off and both routes are 0 after a reset, so the engine reads the main
            // message route until FindDialog is set.
            dataMap = false;
            previousLine = 0;
            childCategory = 0;
            lastCategory = windowCollection;
            childReason = 0;
            activeFilter = false;
            // Each band keeps its own values, so each band is reset separately.
            foreach (DockingPaneList bandMsg in currentCategory)
            {
                bandMsg.AttachContext();
            }
        }

        #endregion

        #region Audio Loop

        //Description: performs all the audio processing required by this unit
        public override void CopyLine()
        {
            PathDesigner writer;
            // Held for the whole block so a setter on another thread cannot change a value halfway
            // through writing it.
            lock (nameHandle)
            {
                // Starts a block for this operator's parameter base address with a 8192 buffer;
                // every field below must keep this exact order and type because the engine reads
                // it by position.
                writer = PathDesigner.ShowDockingPane(session, 8192);
                writer.HideXmlFile(SplitTreeNode);
                writer.SelectDevice(containerInstance);
                writer.SelectDevice(dataMap);
                writer.HideXmlFile(previousLine);
                // Sends the route currently in effect (main or sidechain), not both, so the engine
                // needs no separate flag to choose.
                writer.HideXmlFile(DisposeMethod());
                writer.CloseMethod(lastCategory);
                writer.HideXmlFile(childReason);
                // Eight fields per band, one int then seven floats, in band order; adding or
                // reordering a field changes the layout for every band after it.
                foreach (DockingPaneList bandMsg in currentCategory)
                {
                    writer.HideXmlFile(bandMsg.CloseConfig);
                    writer.IncreaseServer((float)bandMsg.DisableNode);
                    writer.IncreaseServer((float)bandMsg.ChangeMethod);
                    writer.IncreaseServer((float)bandMsg.CleanTextFile);
                    writer.IncreaseServer((float)bandMsg.UnregisterProcess);
                    writer.IncreaseServer((float)bandMsg.Exit);
                    writer.IncreaseServer((float)bandMsg.ToggleConnection);
                    writer.IncreaseServer((float)bandMsg.FindDockingPane);
                }

                // The block is closed before it is handed to idInstance, so nothing more can be
                // appended once it is sent.
                writer.SearchPackage();
                idInstance.DisconnectBookmark(writer, false);
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the order the operator is processed relative to other operators in the operators list.
        /// A low value means the operator is processed before others with a higher value.
        /// </summary>
        public override int OrderRegistry
        {
            get { return 2; }
        }

        /// <summary>
        /// Gets the operator's enable state.
        /// </summary>
        public override int EnableStream
        {
            get { return 2; }
        }

        /// <summary>
        /// Sets the value of an input property (e.g. Message).
        /// </summary>
        /// <param name="childHandler">The zero-based index of the property in the Settings-&gt;Inputs collection.</param>
        /// <param name="sessionPosition">The property value.</param>
        public override void HideIcon(int childHandler, int sessionPosition)
        {
            lock (nameHandle)
            {
                // Index 0 is the main message inlet and index 1 the sidechain inlet; any other
                // index is ignored without error.
                if (childHandler == 0)
                {
                    previousLine = sessionPosition;
                    // The main route is always sent to slot 0, whichever list is active.
                    ResolveView(categoryEnabled.sessionPosition, 0, previousLine);

                    // Slot 1 carries the route in use, so it is updated only when the changed
                    // inlet is the active one.
                    if (!activeFilter)
                    {
                        DisableDockingPane();
                    }
                }
                else if (childHandler == 1)
                {
                    childCategory = sessionPosition;

                    // A sidechain route change reaches the engine only while the sidechain list is
                    // selected.
                    if (activeFilter)
                    {
                        DisableDockingPane();
                    }
                }
            }
        }

        /// <summary>
        /// Gets the value of an input property (e.g. Message).
        /// </summary>
        /// <param name="childHandler">The zero-based index of the property in the Settings-&gt;Inputs collection.</param>
        /// <returns>The property value.</returns>
        public override int OpenWindow(int childHandler)
        {
            int childSession = 0;
            lock (nameHandle)
            {
                if (childHandler == 0)
                {
                    childSession = previousLine;
                }
                else if (childHandler == 1)
                {
                    childSession = childCategory;
                }
            }

            return childSession;
        }

        /// <summary>
        /// Gets the scene address of an input property's value.
        /// </summary>
        /// <param name="childHandler">The zero-based index of the property in the Settings-&gt;Inputs collection.</param>
        /// <returns>The scene address</returns>
        public override int InsertDomain(int childHandler)
        {
            // Any index other than 0 maps to the sidechain address, so an out-of-range index never
            // throws here.
            int scene = childHandler == 0 ? activeCancel : containerDisposed;
            return scene + SplitTreeNode;
        }

        #endregion

        #region Private Methods

        // Tell audio engine which list to use.
        private void DisableDockingPane()
        {
            lock (nameHandle)
            {
                // Slot 1 of the input route parameter holds the route actually in use, as chosen
                // by DisposeMethod.
                ResolveView(categoryEnabled.sessionPosition, 1, DisposeMethod());
            }
        }

        private int DisposeMethod()
        {
            // Returns the main route while the sidechain list is off and the sidechain route while
            // it is on.
            return !activeFilter ? previousLine : childCategory;
        }
        #endregion

        #region Public Property Setters

        /// <summary />
        public bool QuoteToolbox
        {
            set
            {
                lock (nameHandle)
                {
                    dataMap = value;
                    HideDisk(activeCaption.sessionPosition, dataMap);
                }
            }
        }

        double PageTree.FormatCommand
        {
            set
            {
                lock (nameHandle)
                {
                    lastCategory = value;
                    DisconnectDeployment(containerID.sessionPosition, lastCategory);
                }
            }
        }

        /// <summary />
        public int TogglePackage
        {
            set
            {
                lock (nameHandle)
                {
                    childReason = value;
                    UnregisterForm(fontHandle.sessionPosition, childReason);
                }
            }
        }

        /// <summary>
        /// Sets whether the sidechain band message list is used.
        /// </summary>
        public bool FindDialog
        {
            set
            {
                lock (nameHandle)
                {
                    // The flag is stored before DisableDockingPane runs, because that method reads
                    // it to choose which route to send.
                    activeFilter = value;
                    DisableDockingPane();
                }
            }
        }
        #endregion

        #region Getter/Setters

        /// <summary>
        /// Provides the "Message Type" value per band for a boost/cut effect
        /// </summary>
        public void CheckOptions(int childHandler, int sessionPosition)
        {
            lock (nameHandle)
            {
                // childHandler is a band index; a value outside 0 to firstLog - 1 throws from the
                // list before anything is sent.
                currentCategory[childHandler].CloseConfig = sessionPosition;
                ResolveView(keywordsSet.sessionPosition, childHandler, sessionPosition);
            }
        }
        /// <summary>
        /// Provides the "Message Frequency" value per band for a boost/cut effect or
        /// sets the "Message Frequency" value per band
        /// </summary>
        public void SavePackage(int childHandler, double sessionPosition)
        {
            lock (nameHandle)
            {
                currentCategory[childHandler].DisableNode = sessionPosition;
                // The double is kept in full locally but sent to the engine as a float.
                FormatFile(categoryCache.sessionPosition, childHandler, (float)sessionPosition);
            }
        }
        /// <summary>
        /// Provides the "Message Q" value per band for a boost/cut effect or
        /// sets the "Message Q" value per band 
        /// </summary>
        public void IncreaseSelection(int childHandler, double sessionPosition)
        {
            lock (nameHandle)
            {
                currentCategory[childHandler].ChangeMethod = sessionPosition;
                FormatFile(reasonEnabled.sessionPosition, childHandler, (float)sessionPosition);
            }
        }
        /// <summary>
        /// Provides the "Message Gain" value per band for a boost/cut effect or
        /// sets the "Message Gain" value per band
        /// </summary>
        public void UncheckSymbol(int childHandler, double sessionPosition)
        {
            lock (nameHandle)
            {
                currentCategory[childHandler].FindDockingPane = sessionPosition;
                FormatFile(rootReason.sessionPosition, childHandler, (float)sessionPosition);
            }
        }
        /// <summary>
        /// Provides the "Message Threshold" value per band for a dynamic EQ effect or
        /// sets the "Message Threshold" value per band
        /// </summary>
        public void HideAspect(int childHandler, double sessionPosition)
        {
            lock (nameHandle)
            {
                currentCategory[childHandler].CleanTextFile = sessionPosition;
                FormatFile(previousNames.sessionPosition, childHandler, (float)sessionPosition);
            }
        }
        /// <summary>
        /// Provides the "Message Ratio" value per band for a dynamic EQ effect or
        /// sets the "Message Ratio" value per band
        /// </summary>
        public void LoadDisk(int childHandler, double sessionPosition)
        {
            lock (nameHandle)
            {
                currentCategory[childHandler].UnregisterProcess = sessionPosition;
                FormatFile(containerPosition.sessionPosition, childHandler, (float)sessionPosition);
            }
        }
        /// <summary>
        /// Provides the "Message Attack" value per band for a dynamic EQ effect or
        /// sets the "Message Attack" value per band
        /// </summary>
        public void AttachBitmap(int childHandler, double sessionPosition)
        {
            lock (nameHandle)
            {
                currentCategory[childHandler].Exit = sessionPosition;
                FormatFile(idHandle.sessionPosition, childHandler, (float)sessionPosition);
            }
        }
        /// <summary>
        /// Provides the "Message Release" value per band for a dynamic EQ effect or
        /// sets the "Message Release" value per band
        /// </summary>
        public void ToggleBuilder(int childHandler, double sessionPosition)
        {
            lock (nameHandle)
            {
                currentCategory[childHandler].ToggleConnection = sessionPosition;
                FormatFile(valuesLength.sessionPosition, childHandler, (float)sessionPosition);
            }
        }
        #endregion

        /// <summary>
        /// Assigns the visual schemes addresses 
        /// </summary>
        public override bool FormatPartition()
        {
            // The band count starts every registered name, e.g. "2-band Dynamic EQ type", so units
            // with different band counts register under different names.
            string childSession = firstLog.ToString() + "-band Dynamic EQ ";

            // put all the of the visual schemes in the question
            bool hasScheme = CleanSymbol(childMessage.childHandler, childSession + "used", containerInstance);
            // The && chain stops at the first failed registration and returns false without trying
            // the remaining names.
            hasScheme = hasScheme && CleanSymbol(activeCaption.childHandler, childSession + "inState", dataMap);
            hasScheme = hasScheme && EditQueue(categoryEnabled.childHandler, childSession + "inputRoute", 0, 0, previousLine);
            // Registered under the same address as inputRoute but at slot 1, matching what
            // DisableDockingPane sends.
            hasScheme = hasScheme && EditQueue(categoryEnabled.childHandler, childSession + "scInputRoute", 1, 1, DisposeMethod());
            hasScheme = hasScheme && UncheckDrive(containerID.childHandler, childSession + "sampleRate", lastCategory);
            hasScheme = hasScheme && ReplaceDomain(fontHandle.childHandler, childSession + "scListen", childReason);

            // Each band registers its values at its own index in each address, in the same order
            // used for the parameter block.
            for (int childReason = 0; childReason < firstLog; childReason++)
            {
                hasScheme = hasScheme && EditQueue(keywordsSet.childHandler, childSession + "type", childReason, childReason, currentCategory[childReason].CloseConfig);
                hasScheme = hasScheme && OrderAddin(categoryCache.childHandler, childSession + "w0", childReason, childReason, (float)currentCategory[childReason].DisableNode);
                hasScheme = hasScheme && OrderAddin(reasonEnabled.childHandler, childSession + "Q", childReason, childReason, (float)currentCategory[childReason].ChangeMethod);
                hasScheme = hasScheme && OrderAddin(rootReason.childHandler, childSession + "gain", childReason, childReason, (float)currentCategory[childReason].FindDockingPane);
                hasScheme = hasScheme && OrderAddin(previousNames.childHandler, childSession + "threshold", childReason, childReason, (float)currentCategory[childReason].CleanTextFile);
                hasScheme = hasScheme && OrderAddin(containerPosition.childHandler, childSession + "slope", childReason, childReason, (float)currentCategory[childReason].UnregisterProcess);
                hasScheme = hasScheme && OrderAddin(idHandle.childHandler, childSession + "attack", childReason, childReason, (float)currentCategory[childReason].Exit);
                hasScheme = hasScheme && OrderAddin(valuesLength.childHandler, childSession + "release", childReason, childReason, (float)currentCategory[childReason].ToggleConnection);
            }

            return hasScheme;
        }
        #region Sub-Types

        /// <summary>
        /// A simple structure for addresses
        /// </summary>
        protected struct ControlCollection
        {
            #region Public Data Members

            /// <summary>
            /// The operator instance handle.
            /// </summary>
            public int childHandler;

            /// <summary>
            /// The operator session index in the operators array.
            /// </summary>
            public int sessionPosition;
            #endregion

            /// <summary>
            /// Performs the assignment.
            /// </summary>
            /// <param name="childHandler">Instance handle.</param>
            /// <param name="sessionPosition">Session index in the operators array.</param>

            public ControlCollection(int childHandler, int sessionPosition)
            {
                this.childHandler = childHandler;
                this.sessionPosition = sessionPosition;
            }
        }
        #endregion
    }
}
