using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Runtime.CompilerServices;
using Options;
using PRIRORA.DisplayUtils;
using PRIRORA.DisplayUtils.Laws;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.UtilsLib;

namespace USBTiles
{
    /// <summary>
    /// Abstract base class for tiles that display a channel's value and legends.
    /// </summary>
    /// <remarks>
    /// Listens to the legend properties of the channel (path name, type, number, format, show mode,
    /// solo busses, DSP deallocation and flip to fader) and keeps their texts.
    /// Subclasses redraw their content when HideDomain() or UnregisterToolbar() is called.
    /// The value bar is drawn on the update thread by the invoker returned from CopySymbol().
    /// </remarks>
    public abstract class DatabaseServerLayout : MethodStreamServerLayout
    {
        #region member variables

        /// <summary>
        /// Caption option shared by the legend drawing calls; it is the same value the legend
        /// methods pass in directly.
        /// </summary>
        protected const ProjectTableServerLayout.ControlOptionsServerLayout rootCaption =
            ProjectTableServerLayout.ControlOptionsServerLayout.activeManager;

        // Geometry of the tile regions, derived from the bitmap dimensions.

        protected readonly int cancelID;

        protected readonly int fontAvailable;

        protected readonly int firstReason;

        protected readonly int nextSession;

        protected readonly int idID;

        protected readonly int firstData;

        protected readonly int firstUserData;

        protected readonly int dataInstance;

        protected readonly int uriMap;


        // Legend region

        protected readonly int windowInstance;

        protected readonly int lastKeywords;

        protected readonly int keywordsToken;

        protected readonly int reasonHandle;

        protected readonly int messageAvailable;


        // Value bar region

        protected readonly int pathEnabled;

        protected readonly int windowCache;

        protected readonly int childContainer;

        protected readonly int parentKeywords;

        protected readonly int versionEnabled;

        /// <summary>
        /// Path name legend text.
        /// </summary>
        protected string currentNode;

        /// <summary>
        /// Path format legend text.
        /// </summary>
        protected string versionCache;

        /// <summary>
        /// Longest path type legend text.
        /// </summary>
        protected string nextKeywords;

        /// <summary>
        /// Path number legend text.
        /// </summary>
        protected string wrapperInstance;

        /// <summary>
        /// Which legends the tile shows.
        /// </summary>
        protected PathLabelLcd userDataPosition;

        /// <summary>
        /// Whether the DSP of the path is deallocated.
        /// </summary>
        protected bool pathToken;

        /// <summary>
        /// Validity of the values shown by the tile.
        /// </summary>
        protected OutputValidity addressCollection;

        /// <summary>
        /// Validity given by the latest call to Prepare().
        /// </summary>
        protected OutputValidity currentValues;

        /// <summary>
        /// Text produced for the legends.
        /// </summary>
        protected string previousId;

        /// <summary>
        /// Whether flip to fader is on.
        /// </summary>
        protected bool versionPosition;

        /// <summary>
        /// Whether the fader query is active.
        /// </summary>
        protected bool variablePosition;

        private MenuItemScopeServerLayout _invoker;

        /// <summary>
        /// Legends of the two solo busses.
        /// </summary>
        protected readonly string[] childLog = new string[2];

        #endregion member variables
        #region method stubs
        protected abstract void HideDomain();
        protected abstract void UnregisterToolbar();
        #endregion method stubs

        #region construction/destruction
        
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="tileRegistry">
        /// Registers the property controls of the tile.
        /// </param>
        /// <param name="propertyPrefix">
        /// Prefix of the property names the tile listens to.
        /// </param>
        /// <param name="regularity">
        /// Passed on to the property controls.
        /// </param>
        /// <param name="userData">
        /// The address of the terminal on which the tile is shown.
        /// </param>
        /// <param name="faderId">
        /// The ID of the fader represented by the tile.
        /// </param>
        /// <param name="nameId">
        /// The ID used to look up the fader's names.
        /// </param>
        /// <param name="tileContext">
        /// Holds the bitmap of the tile.
        /// </param>
        protected DatabaseServerLayout(MenuItemAttributeServerLayout tileRegistry, string propertyPrefix, AssignerRegularity regularity, int userData, int faderId, int nameId, DomainManagerServerLayout tileContext) :
            base(propertyPrefix, regularity, userData, faderId, tileContext)
        {
            ObserveRecentlyMovedState = false;

            // Region edges are taken from the tile bitmap's dimensions, so the tile adapts to
            // bitmap size rather than fixed pixels.
            fontAvailable = tileContext.Bitmap.UpdateDisk - 1;
            firstReason = tileContext.Bitmap.outputLength;
            nextSession = tileContext.Bitmap.CheckMenuItem;
            idID = 0;
            firstData = tileContext.Bitmap.InsertSymbol;
            firstUserData = tileContext.Bitmap.ShowXmlFile + 2;
            dataInstance = tileContext.Bitmap.InsertSymbol;
            uriMap = tileContext.Bitmap.UpdateDisk - 2;
            lastKeywords = tileContext.Bitmap.ShowXmlFile + 2;
            keywordsToken = tileContext.Bitmap.outputLength;
            reasonHandle = tileContext.Bitmap.InsertSymbol;
            messageAvailable = tileContext.Bitmap.UpdateDisk - 2;
            windowCache = 0;
            childContainer = tileContext.Bitmap.outputLength;
            parentKeywords = tileContext.Bitmap.InsertSymbol;

            // Bar height depends on the product family. If neither family flag is set,
            // versionEnabled stays 0 and the value bar gets no height.
            if (Options.Options.IsLiveFamily)
            {
                versionEnabled = 6;
            }
            else if (Options.Options.IsBroadcastFamily)
            {
                versionEnabled = 10;
            }

            // One property control per legend. Each one is registered with the tile registry so
            // that it receives console updates.
            EventAssignerControl valueShowMode = new EventAssignerControl(propertyPrefix + ".PathName", regularity, userData, faderId);
            valueShowMode.DisplayChanged += OnPathNameChanged;
            valueShowMode.PrepareChanged += OnPathNamePrepared;
            tileRegistry.FormatDevice(valueShowMode);


            valueShowMode = new EventAssignerControl(propertyPrefix + ".PathType", regularity, userData, faderId);
            valueShowMode.PrepareChanged += OnPathTypePrepared;
            valueShowMode.DisplayChanged += OnPathTypeChanged;
            tileRegistry.FormatDevice(valueShowMode);

            valueShowMode = new EventAssignerControl(propertyPrefix + ".PathNumber", regularity, userData, faderId);
            valueShowMode.PrepareChanged += OnPathNumberPrepared;
            valueShowMode.DisplayChanged += OnPathNumberChanged;
            tileRegistry.FormatDevice(valueShowMode);

            valueShowMode = new EventAssignerControl(propertyPrefix + ".PathFormat", regularity, userData, faderId);
            valueShowMode.DisplayChanged += OnPathFormatChanged;
            valueShowMode.PrepareChanged += OnPathFormatPrepared;
            tileRegistry.FormatDevice(valueShowMode);

            valueShowMode = new EventAssignerControl(propertyPrefix + ".ShowMode", regularity, userData, faderId);
            valueShowMode.DisplayChanged += OnShowModeChanged;
            tileRegistry.FormatDevice(valueShowMode);

            // Solo bus legends exist only on consoles that have solo busses. On other consoles
            // childLog keeps its initial null entries.
            if (Options.Options.HasSoloBussesAndChans)
            {
                valueShowMode = new EventAssignerControl(propertyPrefix + ".SoloBus1", regularity, userData, faderId);
                valueShowMode.DisplayChanged += OnSoloBus1Changed;
                valueShowMode.PrepareChanged += OnSoloBus1Prepared;
                tileRegistry.FormatDevice(valueShowMode);

                valueShowMode = new EventAssignerControl(propertyPrefix + ".SoloBus2", regularity, userData, faderId);
                valueShowMode.DisplayChanged += OnSoloBus2Changed;
                valueShowMode.PrepareChanged += OnSoloBus2Prepared;
                tileRegistry.FormatDevice(valueShowMode);
            }

            valueShowMode = new EventAssignerControl(propertyPrefix + ".DSPDeallocated", regularity, userData, faderId);
            valueShowMode.PrepareChanged += OnDspDeallocatedPrepared;
            valueShowMode.DisplayChanged += OnDspDeallocatedChanged;
            tileRegistry.FormatDevice(valueShowMode);

            valueShowMode = new EventAssignerControl(propertyPrefix + ".FlipToFader", regularity, userData, faderId);
            valueShowMode.DisplayChanged += OnFlipToFaderChanged;
            tileRegistry.FormatDevice(valueShowMode);

            // The tile itself is registered after its legend controls.
            tileRegistry.FormatDevice(this);


            // This control is passed to FormatDevice like the others, so its handler receives
            // console updates.
            var queryFaders = new EventAssignerControl(propertyPrefix + ".QueryFaders", regularity, userData, faderId);
            queryFaders.DisplayChanged += OnQueryFadersChanged;
            tileRegistry.FormatDevice(queryFaders);
        }

        #endregion construction/destruction

        #region other methods
        /// <summary>
        /// Each call replaces the stored invoker, so the tile keeps only the most recently created
        /// one.
        /// </summary>
        public FunctionInvokerServerLayout CopySymbol()
        {
            _invoker = new MenuItemScopeServerLayout(this);
            return _invoker;
        }

        /// <summary>
        /// React when the fader query is changed.
        /// </summary>
        private void OnQueryFadersChanged(object sender, ValueEventArgs e)
        {
            LedValueEventArgs data = e as LedValueEventArgs;
            if (data == null)
            {
                return;
            }
            // Any LED state other than Off counts as an active query, including states that are
            // neither On nor Off.
            variablePosition = (data.LedStatus != LedStatus.Off);
        }
        
      

        /// <summary>
        /// Whether the fader query or flip to fader is active.
        /// </summary>
        protected bool ProcessOptions
        {
            get { return (variablePosition || versionPosition); }
        }

        /// <summary>
        /// Takes the validity of the channel values and updates the tile unless flip to fader is on.
        /// </summary>
        /// <param name="args">
        /// Contains the validity of the channel values.
        /// </param>
        public override void Prepare(PrepareEventArgs args)
        {
            if (args == null)
            {
                return;
            }
            
            // The latest validity is always recorded, even while flip to fader is on. This lets
            // OnFlipToFaderChanged restore it when flip is turned off.
            currentValues = args.OutputValid;

            // While flip to fader is on, the shown validity stays frozen and the tile is not
            // redrawn.
            if (versionPosition)
            {
                return;
            }

            addressCollection = currentValues;
            UnregisterToolbar();
        }

        /// <summary>
        /// Clears the path type legend and updates the tile unless the property is valid.
        /// </summary>
        private void OnPathTypePrepared(object sender, PrepareEventArgs e)
        {
            // The legend is cleared before the validity check, so even a valid prepare leaves it
            // empty until the next Changed event fills it.
            nextKeywords = string.Empty;

            if (e != null && e.OutputValid == OutputValidity.Valid)
            {
                return;
            }
            UnregisterToolbar();
        }



        /// <summary>
        /// Clears the path number legend and updates the tile unless the property is valid.
        /// </summary>
        private void OnPathNumberPrepared(object sender, PrepareEventArgs e)
        {
            wrapperInstance = string.Empty;
            if (e != null && e.OutputValid == OutputValidity.Valid)
            {
                return;
            }
            UnregisterToolbar();
        }


        /// <summary>
        /// Clears the path format legend and updates the tile unless the property is valid.
        /// </summary>
        private void OnPathFormatPrepared(object sender, PrepareEventArgs e)
        {
            versionCache = string.Empty;
            if (e != null && e.OutputValid == OutputValidity.Valid)
            {
                return;
            }
            UnregisterToolbar();
        }

        /// <summary>
        /// Clears the path name legend and updates the tile unless the property is valid.
        /// </summary>
        private void OnPathNamePrepared(object sender, PrepareEventArgs e)
        {
            currentNode = string.Empty;
            if (e != null && e.OutputValid == OutputValidity.Valid)
            {
                return;
            }
            // The path name redraws through HideDomain, while the other legends use
            // UnregisterToolbar.
            HideDomain();
        }


        /// <summary>
        /// Clears the first solo bus legend and updates the tile unless the property is valid.
        /// </summary>
        private void OnSoloBus1Prepared(object sender, PrepareEventArgs e)
        {
            childLog[0] = string.Empty;
            if (e != null && e.OutputValid == OutputValidity.Valid)
            {
                return;
            }
            UnregisterToolbar();
        }

        /// <summary>
        /// Clears the second solo bus legend and updates the tile unless the property is valid.
        /// </summary>
        private void OnSoloBus2Prepared(object sender, PrepareEventArgs e)
        {
            childLog[1] = string.Empty;
            if (e != null && e.OutputValid == OutputValidity.Valid)
            {
                return;
            }
            UnregisterToolbar();
        }

        /// <summary>
        /// Resets the DSP deallocation state when the property is not valid.
        /// </summary>
        private void OnDspDeallocatedPrepared(object sender, PrepareEventArgs e)
        {
            // A null argument is ignored here. Other Prepared handlers instead treat null as
            // invalid and redraw.
            if (e != null && e.OutputValid != OutputValidity.Valid)
            {
                pathToken = false;
                HideDomain();
            }
        }

        /// <summary>
        /// Builds the legend text and clears the legend region when the values are invalid.
        /// </summary>
        protected override void SaveAction(PrepareEventArgs e)
        {
            // No null check on e, unlike Prepare. Callers must pass a non-null argument whose
            // Legends may be null or empty.
            addressCollection = e.OutputValid;

            // Missing or empty legends produce an empty legend text instead of formatting an empty
            // list.
            if (e.Legends == null || e.Legends.Length < 1)
            {
                previousId = string.Empty;
            }
            else
            {
                previousId = OpenControl(new List<string>(e.Legends),
                            windowInstance, lastKeywords, keywordsToken, messageAvailable,
                            ProjectTableServerLayout.ControlOptionsServerLayout.activeManager, true);
            }

            // Only Invalid clears the region. Any other non-valid state leaves the old pixels in
            // place.
            if (addressCollection == OutputValidity.Invalid)
            {
                idSet.Bitmap.ChangeGroup(ProcessConverterServerLayout.firstName,
                        windowInstance, lastKeywords, keywordsToken, messageAvailable);
                idSet.InsertEditor();
            }

            UnregisterToolbar();
        }

        /// <summary>
        /// Draws the formatted value into the legend region of the bitmap when the value is valid.
        /// </summary>
        /// <param name="valueDisplay">
        /// Formats the value to be displayed.
        /// </param>
        /// <param name="e">
        /// The value to be displayed.
        /// </param>
        /// <param name="valueValidity">
        /// Validity info for the value to be displayed.
        /// </param>
        protected override void BatchBuild(ValueDisplayStringGenerator valueDisplay, RealValueEventArgs e, RealPrepareEventArgs valueValidity)
        {
            ProcessConverterServerLayout bitmap = idSet.Bitmap;

            // Validity is checked before the bitmap. Nothing is drawn for a non-valid value, and
            // the legend region keeps its previous contents.
            if (valueValidity.OutputValid != OutputValidity.Valid)
            {
                return;
            }

            if (bitmap == null)
            {
                return;
            }

            string s = valueDisplay.FullDisplayString(e, valueValidity);

            bitmap.SaveMenu(
                        s,
                        windowInstance, lastKeywords, keywordsToken, messageAvailable,
                        ProjectTableServerLayout.ControlOptionsServerLayout.activeManager,
                        false,
                        StringAlignment.Center,
                        StringAlignment.Center,
                        false,
                        ProcessOptions,
                        false
                    );
            idSet.InsertEditor();
        }

        #endregion other methods

        /// <summary>
        /// React when the path name is changed.
        /// </summary>
        private void OnPathNameChanged(object sender, ValueEventArgs e)
        {
            NameDisplayValueEventArgs evs = e as NameDisplayValueEventArgs;
            if (evs == null)
            {
                return;
            }
            // The format component is appended after a space only when it is non-empty. For
            // example, "Vocal" with "ST" becomes "Vocal ST". A null FormatCompString would throw
            // here.
            string file = 
                evs.FormatCompString.Length > 0 ? 
                evs.LongName +
                " " + evs.FormatCompString :
                evs.LongName;

            // The name text is null only when LongName is null and no format component is set. In
            // that case the previous name is kept.
            if (file != null)
            {
                currentNode = file;
                HideDomain();
            }
        }

        /// <summary>
        /// React when the DSP deallocation state is changed.
        /// </summary>
        private void OnDspDeallocatedChanged(object sender, ValueEventArgs e)
        {
            LedValueEventArgs data = e as LedValueEventArgs;
            if (data != null)
            {
                // Only LedStatus.On counts as deallocated, so any other LED state clears the flag.
                pathToken = (data.LedStatus == LedStatus.On);
                HideDomain();
            }
        }

        /// <summary>
        /// Update the tile with the latest path type.
        /// </summary>
        private void OnPathTypeChanged(object sender, ValueEventArgs e)
        {
            StringListValueEventArgs evs = e as StringListValueEventArgs;
            if (evs == null)
            {
                return;
            }
            // The longest of the offered type strings is kept for display.
            nextKeywords = evs.LongestString();

            // Update the value tile.
            UnregisterToolbar();
        }

        /// <summary>
        /// Update the tile with the latest show mode.
        /// </summary>
        private void OnShowModeChanged(object sender, ValueEventArgs e)
        {
            EnumValueEventArgs<PathLabelLcd> valueLabelShowModeEventArgs = e as EnumValueEventArgs<PathLabelLcd>;
            if (valueLabelShowModeEventArgs == null)
            {
                return;
            }
            userDataPosition = valueLabelShowModeEventArgs.EnumValue;

            // Update the value tile.
            UnregisterToolbar();
        }

        /// <summary>
        /// Update the tile with the latest path number.
        /// </summary>
        private void OnPathNumberChanged(object sender, ValueEventArgs e)
        {
            TextValueEventArgs evs = e as TextValueEventArgs;
            if (evs == null)
            {
                return;
            }
            wrapperInstance = evs.TxtValue;

            // Update the value tile.
            UnregisterToolbar();
        }

        /// <summary>
        /// Update the tile with the latest path format.
        /// </summary>
        private void OnPathFormatChanged(object sender, ValueEventArgs e)
        {
            TextValueEventArgs evs = e as TextValueEventArgs;
            if (evs == null)
            {
                return;
            }
            versionCache = evs.TxtValue;

            // Update the value tile.
            UnregisterToolbar();
        }

        private void OnSoloBus1Changed(object sender, ValueEventArgs e)
        {
            SetSoloBusLegend(1, e);
        }

        private void OnSoloBus2Changed(object sender, ValueEventArgs e)
        {
            SetSoloBusLegend(2, e);
        }

        /// <summary>
        /// num is 1-based (1 or 2) and maps to childLog[num - 1].
        /// </summary>
        private void SetSoloBusLegend(int num, ValueEventArgs e)
        {
            EnumValueEventArgs<PathMainSoloFeedPoint> evs = e as EnumValueEventArgs<PathMainSoloFeedPoint>;
            if (evs == null)
            {
                return;
            }

            // Update the value tile.
            if (evs.EnumValue == PathMainSoloFeedPoint.Off)
            {
                childLog[num - 1] = string.Empty;
            }
            else
            {
                num -= 1;
                // The legend prefix comes from the bus index, so bus 1 gives "SA:" and bus 2 gives
                // "SB:", followed by a two-character feed name.
                childLog[num] = "S" + ((char)('A' + num)).ToString(CultureInfo.InvariantCulture) + ":" + SoloFeedNames.TwoCharDisplayName(evs.EnumValue);
            }
            UnregisterToolbar();
        }

        private void OnFlipToFaderChanged(object sender, ValueEventArgs e)
        {
            LedValueEventArgs evs = e as LedValueEventArgs;
            if (evs == null)
            {
                return;
            }

            bool enableStr = (evs.LedStatus == LedStatus.On);

            // The tile is redrawn only when the flip state actually changes.
            if (enableStr != versionPosition)
            {
                versionPosition = enableStr;
                if (!versionPosition)
                {
                    // Turning flip off restores the validity that Prepare recorded while the
                    // display was frozen.
                    addressCollection = currentValues;
                }

                // Update the value tile.
                UnregisterToolbar();
            }

        }
        /// <summary>
        /// Draws the value bar of a tile on the update thread.
        /// </summary>
        public class MenuItemScopeServerLayout : FunctionInvokerServerLayout
        {
            /// <summary>
            /// The tile whose value bar is drawn.
            /// </summary>
            private readonly DatabaseServerLayout _tile;

            /// <summary>
            /// Law for converting values to bar lengths, recreated when the prepare data changes.
            /// </summary>
            protected ILaw _law;

            /// <summary>
            /// Bar position of the zero value, if the range includes zero; otherwise null.
            /// </summary>
            protected int? _midpointTick;


            /// <summary>
            /// The prepare data the law was made from.
            /// </summary>
            private PrepareEventArgs _lastPrepareArgs;

            #region construction/destruction

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="wrapper">
            /// The tile whose value bar is drawn.
            /// </param>
            public MenuItemScopeServerLayout(DatabaseServerLayout wrapper)
            {
                _tile = wrapper;
            }

            #endregion construction/destruction

            #region properties

            /// <summary>
            /// Exposed base properties.
            /// </summary>
            private DomainManagerServerLayout idSet
            {
                // These accessors forward to the owning tile's fields, so the geometry always
                // matches the tile.
                get { return _tile.idSet; }
            }

            private int pathEnabled
            {
                get { return _tile.pathEnabled; }
            }

            private int windowCache
            {
                get { return _tile.windowCache; }
            }

            private int childContainer
            {
                get { return _tile.childContainer; }
            }

            private int versionEnabled
            {
                get { return _tile.versionEnabled;}
            }


            private int parentKeywords
            {
                get { return _tile.parentKeywords; }
            }
            #endregion properties

            #region other methods

            /// <summary>
            /// Empties the value bar if the tile is no longer displaying a valid value.
            /// </summary>
            void FunctionInvokerServerLayout.FreeBuilder(PrepareEventArgs e)
            {
                // The bar region is cleared for any non-valid state. A valid prepare leaves the
                // bar untouched until the next value.
                if (e.OutputValid != OutputValidity.Valid)
                {
                    ProcessConverterServerLayout bitmap = idSet.Bitmap;
                    if (bitmap != null)
                    {
                        bitmap.ChangeGroup(ProcessConverterServerLayout.firstName, pathEnabled, windowCache, childContainer, versionEnabled);
                        idSet.InsertEditor();
                    }
                }
            }

            /// <summary>
            /// Keeps a copy of the prepare data and makes the law and the midpoint tick from it.
            /// </summary>
            /// <param name="e">
            /// The new prepare data.
            /// </param>
            private void UpdateLaw(PrepareEventArgs e)
            {
                if (e != null)
                {
                    // A clone is stored only when the prepare data differs. Keeping a private copy
                    // means later changes to the caller's object do not touch the stored data.
                    if (_lastPrepareArgs == null || !_lastPrepareArgs.Equals(e))
                        _lastPrepareArgs = (PrepareEventArgs) e.Clone();

                    // The midpoint is reset on every law rebuild, so a range that no longer spans
                    // zero loses its tick.
                    _midpointTick = null;

                    // Set up the conversion law and the knowledge of the channel index of the periodic (midpoint) tick.
                    // Always make the law.
                    _law = LawBuilder.MakeMeALaw(
                            _lastPrepareArgs,
                            _tile.keywordsToken - 1,
                            0,
                            0.25,
                            false,
                            null
                        );

                    // Set the midpoint location tick if the range includes midpoint.
                    RealPrepareEventArgs validity = _lastPrepareArgs as RealPrepareEventArgs;
                    // A midpoint tick is set only for real-valued ranges that include zero. For
                    // example, a travel range of −10 to +10 gets a tick at the law's position for
                    // 0.
                    if ((validity != null) && validity.TravelMin <= 0 && validity.TravelMax >= 0)
                        _midpointTick = (int) _law.FunctionToControl(0);
                }
            }

            /// <summary>
            /// Draws the value bar for a new value.
            /// </summary>
            /// <param name="displayFormat">
            /// Formats the value.
            /// </param>
            /// <param name="args">
            /// The value to be displayed.
            /// </param>
            /// <param name="prevPrepareArgs">
            /// Validity and range info for the value.
            /// </param>
            /// <param name="recentlyMoved">
            /// Whether the fader was moved recently.
            /// </param>
            void FunctionInvokerServerLayout.JoinTemplate(ValueDisplayStringGenerator displayFormat,
                RealValueEventArgs args, RealPrepareEventArgs prevPrepareArgs, bool recentlyMoved)
            {
                ProcessConverterServerLayout bitmap = idSet.Bitmap;
                // The law is rebuilt only when the range or validity info has changed, which
                // avoids rebuilding it for every value.
                if (prevPrepareArgs != null && !prevPrepareArgs.Equals(_lastPrepareArgs))
                {
                    UpdateLaw(prevPrepareArgs);
                }

                // The bar is not drawn without a bitmap or without valid prepare data. If
                // prepareArgs were never supplied, _law is also still unset.
                if (bitmap == null || _lastPrepareArgs == null || _lastPrepareArgs.OutputValid != OutputValidity.Valid)
                {
                    return;
                }

                // Map the value from value scale to control scale (bar length scale).

                double ctl = _law.FunctionToControl(args.RealValue);

                // The bar region is cleared before one of the bar styles below is drawn. Display
                // styles not listed in the switch leave the region empty.
                bitmap.BatchBuildIcon(pathEnabled, windowCache, childContainer, versionEnabled);

                switch (_lastPrepareArgs.DisplayAs)
                {
                    case DisplayAs.Bar:
                    case DisplayAs.BarSegments:
                    case DisplayAs.BipolarCenterArrow:
                    case DisplayAs.BipolarCenterDot:
                    case DisplayAs.BipolarCenterLine:
                    case DisplayAs.BipolarCenterMDot:
                    case DisplayAs.FaderPosition:
                    case DisplayAs.MBar:
                        bitmap.DisconnectEditor((int) ctl, _midpointTick, pathEnabled, windowCache, childContainer, versionEnabled);
                        break;

                    case DisplayAs.Equalizer:
                        bitmap.GenerateOutline((int) ctl, _midpointTick, pathEnabled, windowCache, childContainer,
                            versionEnabled);
                        break;

                    case DisplayAs.BipolarCenterBox:
                        // The box width is twice the distance from the bar centre. For example,
                        // with parentKeywords 40 and ctl 30, the width is |30 − 39| × 2 = 18.
                        double twoFaderLength = Math.Abs(ctl - (parentKeywords - 1))*2;
                        // A negative value draws the box growing from the right.
                        bool fromRight = args.RealValue < 0;
                        bitmap.ClearMenu((int) twoFaderLength, fromRight, pathEnabled, windowCache + 1, childContainer, versionEnabled - 2);
                        break;
                }

                // Repaint the pointDisplay with the newly-drawn pointDisplay to display the latest value.
                idSet.InsertEditor();
            }

            #endregion other methods
        }
    }
}
