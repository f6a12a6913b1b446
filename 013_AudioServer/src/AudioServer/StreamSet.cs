/*
 * A path-live processing block that registers with the block manager and the path router, and owns
 * a live LED, a test switch, a BitmapManager and a PathStack. Three path sets from PathLiveLogic
 * are fetched lazily and cached. InsertDrive, BatchBuild and QuoteToolbox each clear one cache,
 * then raise the matching event so handlers re-read fresh data. SearchBitmap redraws the LED from
 * AddNetwork and raises nodeDisposed.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using System;
using System.Collections.Generic;

namespace AudioServer
{
    class StreamSet : ProcessingBlock, DeviceDictionary
    {
        static readonly LedValueEventArgs activeView = LedValueEventArgs.Create(LedStatus.On, LedColourType.Red, LedColourType.Green);
        static readonly LedValueEventArgs timespan = LedValueEventArgs.Off;
        static readonly string[] ledStatus = new string[] { "Live", "Mic Live" };
        readonly ReadonlyLedAssignerFunction drag;
        readonly FunctionLayout settings;

        public StreamSet(AssignerRegularity regularity, int regular, DialogProvider blockManager, TransmissionModeSettingsHandler pathRouter, AutoSection autoSection = AutoSection.PathLive, StreamSet partnerBlock = null, bool asMaster = false) : base(regularity, regular, autoSection, LedColourType.Orange, true, false)
        {
            blockManager.DisposeGroup(this);
            pathRouter.RegisterPathLiveSystem(this);

            drag = new ReadonlyLedAssignerFunction("PathLive", regularity, regular, 0, LedStatus.Off, ledStatus, LedColourType.Green);
            StoreFunction(settings = new FunctionLayout("PathLiveTest", regularity, regular, 0, this), LedColourType.Red);
            // With no partner, a null config is passed, so no "use global" switches exist.
            // PathLiveLogic is still null here, and the BitmapManager callbacks check for that.
            PathLiveConfig = new BitmapManager(this, partnerBlock?.PathLiveConfig);
            PathLiveLogic = new PathStack(this);

            if (asMaster)
            {
                new DialogConverter(this);
            }
        }

        #region Event methods

        void FreeEditor()
        {
            AssignableFunction function = drag;
            // The LED shows on red/green while AddNetwork is true, otherwise off.
            function.SendToDisplays(AddNetwork ? activeView : timespan);
            // The handler is copied into a local, so the null check and the invoke see the same
            // delegate even if a subscriber detaches in between.
            EventHandler handler = nodeDisposed;
            handler?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler nodeDisposed;

        void DetachDialog()
        {
            EventHandler disconnectedResources = firstReason;
            disconnectedResources?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler firstReason;

        void UnregisterOutline()
        {
            EventHandler monitorPathRegisterChanged = lastManager;
            monitorPathRegisterChanged?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler lastManager;

        void ClearPage()
        {
            EventHandler soloPathRegisterChanged = lastFilter;
            soloPathRegisterChanged?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler lastFilter;

        #endregion

        #region public members

        /// <summary>
        /// True if either PathStack reports the path live or the test switch is on.
        /// </summary>
        public bool AddNetwork => PathLiveLogic.PathLive || settings.CurrentBoolValue.BoolValue;

        public FunctionId OpenFunction => drag.Id;

        /// <summary>
        /// The same cached set is returned until InsertDrive nulls it, and the next read then
        /// fetches it again from PathLiveLogic.
        /// </summary>
        public HashSet<Path> GenerateDisk
        {
            get
            {
                if (addressToken == null)
                {
                    addressToken = PathLiveLogic.ToggleDirectory;
                }
                return addressToken;
            }
        }

        public HashSet<Path> SortFunction
        {
            get
            {
                if (currentWrapper == null)
                {
                    currentWrapper = PathLiveLogic.AddTemplate;
                }
                return currentWrapper;
            }
        }

        public HashSet<Path> FreeActivator
        {
            get
            {
                if (fontID == null)
                {
                    fontID = PathLiveLogic.CloneStub;
                }
                return fontID;
            }
        }

        public BitmapManager PathLiveConfig { get; private set; }
        public PathStack PathLiveLogic { get; private set; }

        public void SearchBitmap()
        {
            FreeEditor();
        }

        /// <summary>
        /// The cache is cleared before the event is raised, so handlers reading GenerateDisk get a
        /// new fetch.
        /// </summary>
        public void InsertDrive()
        {
            //Invalidate the cached path set.
            addressToken = null;
            DetachDialog();
        }

        public void BatchBuild()
        {
            currentWrapper = null;
            UnregisterOutline();
        }

        public void QuoteToolbox()
        {
            fontID = null;
            ClearPage();
        }

        #endregion

        #region private members and methods

        HashSet<Path> addressToken;
        HashSet<Path> currentWrapper;
        HashSet<Path> fontID;

        #endregion
    }
}
