/*
 * MethodProviderAspectToken draws one tile 48 units wide, either as lines of path text or, when
 * built with activeState true, as a fader graphic driven by value events. The constructor
 * subscribes handlers for nine path properties plus the QueryFaders function. Most display
 * handlers store their value in a field, and most prepare handlers blank that field and redraw
 * unless the state is Nominal, so stale text is cleared while fresh text is awaited. Name changes
 * repaint the top band through ListGroup. Other changes go through UncheckScrollbar, which picks
 * the two-line layout or the legend row by ExitImage. Every drawing path ends with
 * captionLength.UncheckEmulator.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.DisplayUtils;
using PRIRORA.DisplayUtils.Laws;

namespace USBTiles
    {
    /// <summary>
    /// Tile showing path name, type, number, format and solo feeds, or the fader level when flipped.
    /// </summary>
    public class MethodProviderAspectToken : NetworkStreamAspectToken
        {
        //
        // Private members

        // Drawing parameters
        private const int handlerQuery = 0;
        /// <summary>
        /// Full tile width: the name band and the legend row span 0 to 48, and the two bottom text
        /// lines split it at 24 plus an offset, so their widths always add back to 48.
        /// </summary>
        private const int lastLog = 48;
        /// <summary>
        /// Height of the legend and fader row drawn at searchCache.
        /// </summary>
        private const int namesContext = 6;
        /// <summary>
        /// The name band starts at 7 and is 16 high, so it ends at 23, just above lineTop 26.
        /// </summary>
        private const int nameTop = 7;
        private const int nameHeight = 16;
        /// <summary>
        /// Both bottom text lines are drawn at lineTop with lineHeight as their height. lineHeight
        /// is also the offset that widens the left field in the non-solo layout.
        /// </summary>
        private const int lineTop = 26;
        private const int lineHeight = 8;

        // Strings for normal display
        private string characterClient;
        /// <summary>
        /// sessionInstance holds the path name drawn by ListGroup. characterClient above holds the
        /// PathNumber text. syncObjectName and directoryBitmap hold the longest PathType string and
        /// the PathFormat text. Each is blanked by its own prepare handler.
        /// </summary>
        private string sessionInstance;
        private string syncObjectName;
        private string directoryBitmap;
        /// <summary>
        /// ShowMode value. When it equals PathLabelLcd.line, the bottom lines show the solo feeds
        /// instead of type, number and format.
        /// </summary>
        private PathLabelLcd positionInfo;

        // Last QueryShowFaders status
        private bool cancelCount = false;

        // Generator data
        private OutputValidity emulatorNotify;
        /// <summary>
        /// handlerUri always takes the newest Prepare state. emulatorNotify above is also written
        /// by ProcessVector, is not updated by Prepare while flipped, and gates ViewDialog, which
        /// draws only while it is Nominal.
        /// </summary>
        private OutputValidity handlerUri;  // Last prepare event status
        /// <summary>
        /// Legend text built from the prepare event's legends. It is empty when there are none and
        /// is shown in the legend row while ExitImage is true.
        /// </summary>
        private string eventEnabled = string.Empty;
        /// <summary>
        /// True while the DSPDeallocated LED is flashing fast; it is passed to the name drawing in
        /// ListGroup.
        /// </summary>
        private bool bitmapService = false;
        /// <summary>
        /// Law rebuilt in ProcessVector that maps a real value to a control position; ViewDialog
        /// relies on an earlier ProcessVector having set it.
        /// </summary>
        private ILaw handlerCount = null;

        // Control position of the zero value
        private int? requestMenu = null;

        // Flipped state (FlipToFader: false; Fader: true)
        private readonly bool lineElement = false;
        /// <summary>
        /// True while the FlipToFader LED flashes fast. It makes ExitImage true and keeps Prepare
        /// from updating emulatorNotify.
        /// </summary>
        private bool cloneProp = false;

        // Solo feed strings and fader display row
        private string[] reasonCollection = new string[2];
        /// <summary>
        /// Row of the legend and fader drawing. It starts equal to lineTop and can be moved with
        /// LoadEmulator.
        /// </summary>
        private int searchCache = 26;

        //
        // Public interface

        /// <summary>
        /// Public FlipToFaderTile constructor
        /// </summary>
        public MethodProviderAspectToken(TemplateInfoAspectToken featureEmulator, string portCanvas,
            AssignerRegularity sessionMesh, int uriCache, int paneCache, int uriHandle,
            PaneCollectionAspectToken imageBitmap, bool activeState)
            : base(portCanvas, sessionMesh, uriCache, paneCache, imageBitmap)
            {
            ObserveRecentlyMovedState = false;

            // Fixed for the tile's life: true makes UncheckScrollbar return at once, leaving all
            // value-row drawing to ViewDialog's fader branch.
            lineElement = activeState;

            // Subscribe to XMAs
            EventAssignerControl nameConstant = new EventAssignerControl(portCanvas + ".PathName",
                sessionMesh, uriCache, paneCache);
            // Each control is named portCanvas plus a property suffix and is passed to
            // featureEmulator.LoadStream after its handlers are attached. MapEmulator is
            // overloaded, so the delegate type picks the display or the prepare version.
            nameConstant.DisplayChanged += MapEmulator;
            nameConstant.PrepareChanged += MapEmulator;
            featureEmulator.LoadStream(nameConstant);

            nameConstant = new EventAssignerControl(portCanvas + ".PathType", sessionMesh, uriCache, paneCache);
            nameConstant.PrepareChanged += ExLshift128;
            nameConstant.DisplayChanged += GenerateMenu;
            featureEmulator.LoadStream(nameConstant);

            nameConstant = new EventAssignerControl(portCanvas + ".PathNumber", sessionMesh, uriCache, paneCache);
            nameConstant.PrepareChanged += acceptAssistant;
            nameConstant.DisplayChanged += SuppressDirs;
            featureEmulator.LoadStream(nameConstant);

            nameConstant = new EventAssignerControl(portCanvas + ".PathFormat", sessionMesh, uriCache, paneCache);
            nameConstant.DisplayChanged += IncreaseDock;
            nameConstant.PrepareChanged += AddFields;
            featureEmulator.LoadStream(nameConstant);

            // ShowMode and FlipToFader get only display handlers, so no prepare event blanks their
            // values.
            nameConstant = new EventAssignerControl(portCanvas + ".ShowMode", sessionMesh, uriCache, paneCache);
            nameConstant.DisplayChanged += TestServer;
            featureEmulator.LoadStream(nameConstant);

            nameConstant = new EventAssignerControl(portCanvas + ".SoloBus1", sessionMesh, uriCache, paneCache);
            nameConstant.DisplayChanged += TestJson;
            nameConstant.PrepareChanged += FitWindow;
            featureEmulator.LoadStream(nameConstant);

            nameConstant = new EventAssignerControl(portCanvas + ".SoloBus2", sessionMesh, uriCache, paneCache);
            nameConstant.DisplayChanged += SoloBus2Changed2;
            nameConstant.PrepareChanged += HandleLib;
            featureEmulator.LoadStream(nameConstant);

            // Unlike the other prepare handlers, InitializeAssigner acts only on a non-null,
            // non-Nominal event, and it repaints the name band rather than the bottom lines.
            nameConstant = new EventAssignerControl(portCanvas + ".DSPDeallocated", sessionMesh, uriCache, paneCache);
            nameConstant.PrepareChanged += InitializeAssigner;
            nameConstant.DisplayChanged += UpdateSolution;
            featureEmulator.LoadStream(nameConstant);

            nameConstant = new EventAssignerControl(portCanvas + ".FlipToFader", sessionMesh, uriCache, paneCache);
            nameConstant.DisplayChanged += ClearGenerator;
            featureEmulator.LoadStream(nameConstant);

            // Subscribe to PathMuted via base class method
            featureEmulator.LoadStream(this);

            // Subscribe to QueryShowFadersFunc directly (not via base class)
            EventAssignerControl tempAssignInfo = new EventAssignerControl(portCanvas + ".QueryFaders",
                sessionMesh, uriCache, paneCache);
            // Bound by name to FlipAndFollowGroupAssigner.QueryShowFadersFunc in the default group
            // using uriHandle; its LED state reaches cancelCount through MessageGroup.
            tempAssignInfo.DisplayChanged += MessageGroup;
            Assigner.TheAssigner.AssignByName(tempAssignInfo, "FlipAndFollowGroupAssigner.QueryShowFadersFunc",
                AssignerRegularity.DefaultGroup, uriHandle, 0, AssignerFunctionLocation.FlipAndFollowGroup);
            }

        private void MessageGroup(object handlerRect, ValueEventArgs engineJson)
            {
            LedValueEventArgs listHandler = engineJson as LedValueEventArgs; // Null if not using LED3 coloring

            if (listHandler == null)
                return;

            // Any state other than off, onFast included, counts as showing faders.
            cancelCount = listHandler.LedStatus != LedStatus.off;

            // Re-evaluate tile visibility
            UncheckScrollbar();
            }

        /// <summary>
        /// True while QueryFaders is active or the tile is flipped. It chooses between the two text
        /// lines and the legend row, and is passed in the same argument position as
        /// UncheckScrollbar's inverted value.
        /// </summary>
        private bool ExitImage
            {
            get
                {
                return cancelCount || cloneProp;
                }
            }

        // Set the row used for the fader display
        public void LoadEmulator(int lastLog)
            {
            // The parameter shadows the constant lastLog, so the argument, not 48, becomes the
            // row; it takes effect on the next drawing call.
            this.searchCache = lastLog;
            }

        ///<see cref="NetworkStreamAspectToken.Prepare"/>
        public override void Prepare(PrepareEventArgs brushService)
            {
            if (brushService == null)
                return;

            // The state is recorded before the flip check so that ClearGenerator can restore it
            // when the tile leaves fader view.
            handlerUri = brushService.OutputValid;

            if (this.cloneProp)
                return; // Don't process fresh path data while showing shortcuts

            // Only outside fader view does the prepare state reach emulatorNotify, which gates
            // ViewDialog.
            emulatorNotify = this.handlerUri;
            UncheckScrollbar();
            }

        // Route GroupOrPathEvents to display method.
        void acceptAssistant(object excludedIds, PrepareEventArgs encoding)
            {
            // The number is blanked first. A Nominal prepare waits for SuppressDirs to supply the
            // text, while any other state, or a null event, redraws now so the old number
            // disappears.
            characterClient = string.Empty;

            if (encoding != null && encoding.OutputValid == OutputValidity.Nominal)
                {
                return;
                }

            UncheckScrollbar();
            }

        void AddFields(object acceptState, PrepareEventArgs submissionCollection)
            {
            // Same pattern as acceptAssistant, for the format text.
            directoryBitmap = string.Empty;

            if (submissionCollection != null && submissionCollection.OutputValid == OutputValidity.Nominal)
                {
                return;
                }

            UncheckScrollbar();
            }

        void ExLshift128(object replaceUtils, PrepareEventArgs originalLengths)
            {
            // Same pattern, for the type string.
            syncObjectName = string.Empty;

            if (originalLengths != null && originalLengths.OutputValid == OutputValidity.Nominal)
                {
                return;
                }

            UncheckScrollbar();
            }

        void MapEmulator(object protoEvents, PrepareEventArgs keyCode)
            {
            // Always display the path name, even if the path is NotEnteredYet
            sessionInstance = string.Empty;

            // Unlike the bottom-line handlers, this one redraws through ListGroup, so any
            // non-Nominal state repaints the name band blank.
            if (keyCode != null && keyCode.OutputValid == OutputValidity.Nominal)
                {
                return; // Wait for NameEvents.Text
                }

            ListGroup();
            }

        // Handle SoloBus1 prepare events
        void FitWindow(object hashData, PrepareEventArgs networkUtils)
            {
            // Same pattern, for the solo bus 1 string in slot 0.
            reasonCollection[0] = string.Empty;

            if (networkUtils != null && networkUtils.OutputValid == OutputValidity.Nominal)
                {
                return;
                }

            UncheckScrollbar();
            }

        // Handle SoloBus2 prepare events
        void HandleLib(object activeHandle, PrepareEventArgs haveJson)
            {
            // Same pattern, for the solo bus 2 string in slot 1.
            reasonCollection[1] = string.Empty;

            if (haveJson != null && haveJson.OutputValid == OutputValidity.Nominal)
                {
                return;
                }

            UncheckScrollbar();
            }

        // Handle DSPDeallocated prepare events
        void InitializeAssigner(object messageObject, PrepareEventArgs errorNumber)
            {
            if (errorNumber != null && errorNumber.OutputValid != OutputValidity.Nominal)
                {
                // A non-Nominal DSPDeallocated state clears the flag and repaints the name band
                // without it.
                bitmapService = false;
                ListGroup();
                }
            }

        ///<see cref="NetworkStreamAspectToken.ProcessVector"/>
        protected override void ProcessVector(PrepareEventArgs e)
            {
            // Ignore prepare events if no valid touchscreen connection exists
            TileTestModeType relayHandle = Singleton<DeploymentInfoAspectToken>.Instance.BatchBuildEmulator;

            // Outside hardware mode the whole step is skipped, leaving eventEnabled, the law and
            // emulatorNotify as they were.
            if (relayHandle != TileTestModeType.hardware) // User = Core or TileTest
                {
                return;
                }

            this.emulatorNotify = e.OutputValid;

            // DeleteToolbar turns the legends into the text shown in the legend row while
            // ExitImage is true.
            if (e.Legends != null && e.Legends.Count >= 1)
                {
                // New List construction is a hack because Legends is not a List<String>.
                this.eventEnabled = DeleteToolbar(new List<String>(e.Legends), handlerQuery,
                    lineTop, lastLog, namesContext, DialogInfoAspectToken.CommandAspectToken.sessionCache, true);
                }
            else // No names -> No meter
                {
                this.eventEnabled = string.Empty;
                }

            // When the state is NotEnteredYet, the legend and fader row is cleared and the bitmap
            // is sent at once.
            if (emulatorNotify == OutputValidity.NotEnteredYet) // Problem opening the prepare file
                {
                // Remove EMA and Fader Value
                captionLength.Bitmap.ClearStore(DiskSettingsAspectToken.parentFont, handlerQuery, searchCache, lastLog, namesContext);
                captionLength.UncheckEmulator();
                }

            // requestMenu is reset every time, so a travel range that no longer includes zero
            // leaves it null.
            requestMenu = null;
            // The law is rebuilt from activeReason on every prepare with 46.0 as its first number;
            // the 23 used for BalCenter is half of that.
            handlerCount = LawBuilder.MakeMeALaw(activeReason, 46.0, 0.0, 0.25, false, null);

            // The zero position is computed only when activeReason is real-valued and its travel
            // spans zero. For example, -1 to +1 qualifies but 0.5 to 1 does not. The result is the
            // control position of 0.0 truncated to int.
            if(activeReason is RealPrepareEventArgs && (activeReason as RealPrepareEventArgs).TravelMin <= 0.0 && (activeReason as RealPrepareEventArgs).TravelMax >= 0.0)
                requestMenu = (int)handlerCount.FunctionToControl(0.0);

            UncheckScrollbar();
            }

        ///<see cref="NetworkStreamAspectToken.ViewDialog"/>
        protected override void ViewDialog(ValueDisplayStringGenerator charReq, RealValueEventArgs charRequest)
            {
            DiskSettingsAspectToken clientMap = captionLength.Bitmap;

            // Protect against race conditions
            if (Singleton<DeploymentInfoAspectToken>.Instance.BatchBuildEmulator != TileTestModeType.hardware || this.emulatorNotify != OutputValidity.Nominal)
                {
                // Nothing is drawn outside hardware mode, or while emulatorNotify, set by Prepare,
                // ProcessVector or ClearGenerator, is anything but Nominal.
                return;
                }

            if (activeReason == null || clientMap == null)
                {
                return;
                }

            double originalTimer;
            string LONG_STRING;

            if (lineElement)
                {
                // The real value is mapped through the law, and the row is passed to
                // NavigateSolution before the drawing chosen by DisplayAs.
                originalTimer = handlerCount.FunctionToControl(charRequest.RealValue);
                clientMap.NavigateSolution(handlerQuery, searchCache, lastLog, namesContext);

                // DisplayAs values without a case draw nothing here, but the bitmap is still sent
                // at the end.
                switch (activeReason.DisplayAs)
                    {
                    case DisplayAs.PanLabel: case DisplayAs.PanLabelCenter: case DisplayAs.PanLabelRed:
                    case DisplayAs.PanTrimLabel: case DisplayAs.PanTrimLabelCenter: case DisplayAs.PanTrimLabelRed:
                    case DisplayAs.Pan: case DisplayAs.PanCenter: case DisplayAs.Lr:
                        clientMap.ListPane((int)originalTimer, handlerQuery, searchCache, lastLog, namesContext);
                        break;
                    // Gain and RbalCenter also receive requestMenu, the zero position, which is
                    // null when the travel range excludes zero.
                    case DisplayAs.Gain:
                        clientMap.ListPane((int)originalTimer, requestMenu, handlerQuery, searchCache, lastLog, namesContext);
                        break;
                    case DisplayAs.RbalCenter:
                        clientMap.Exit((int)originalTimer, requestMenu, handlerQuery, searchCache, lastLog, namesContext);
                        break;
                    case DisplayAs.BalCenter:
                        // BalCenter draws the doubled distance from the middle 23, with the side
                        // given by the value's sign. A position of 33 or 13 both give 20, with the
                        // flag true only for a negative value; 0 or 46 give 46.
                        double leftButton = Math.Abs(originalTimer - 23.0) * 2.0;
                        bool fontCount = charRequest.RealValue < 0.0;
                        clientMap.PrintWindow((int)leftButton, fontCount, handlerQuery, searchCache, lastLog, namesContext);
                        break;
                    }
                }
            else // NumPoints display
                {
                // Non-fader tiles draw the full display string centred in the value row, with
                // ExitImage passed in the inverted position.
                LONG_STRING = charReq.FullDisplayString(charRequest, activeReason, null);
                clientMap.CloneMenu(LONG_STRING, handlerQuery, searchCache, lastLog, namesContext, DialogInfoAspectToken.CommandAspectToken.sessionCache, false,
                    StringAlignment.Center, false, ExitImage, false);
                }

            captionLength.UncheckEmulator();
            }

        void MapEmulator(object queryRange, ValueEventArgs equalsQueryHandler)
            {
            // Only NameValueEventArgs carry a name; other event types return below.
            NameValueEventArgs pathHandler = equalsQueryHandler as NameValueEventArgs;

            // Use the default Display method if the touchscreen is inactive or the event doesn't contain path names.
            if (Singleton<DeploymentInfoAspectToken>.Instance.BatchBuildEmulator != TileTestModeType.hardware || pathHandler == null)
                {
                return;
                }

            // If VariableFormat has FormatCompString, display LongName + ' ' + FormatCompString.
            string timerValue = pathHandler.FormatCompString.Length > 0 ? pathHandler.LongName + ' ' + pathHandler.FormatCompString : pathHandler.LongName;

            // timerValue is null only when LongName is null and there is no format comp string,
            // and then the name band is left as it was.
            if (timerValue != null)
                {
                this.sessionInstance = timerValue;

                // Display path name
                ListGroup();
                }
            }

        private void UpdateSolution(object processHandler, ValueEventArgs bufValue)
            {
            LedValueEventArgs queryMap = bufValue as LedValueEventArgs;

            if (queryMap != null)
                {
                // Only fast flashing sets the flag; any other LED state clears it, and both
                // repaint the name.
                this.bitmapService = queryMap.LedStatus == LedStatus.onFast;
                ListGroup();
                }
            }

        void ListGroup()
            {
            if (bitmapService)
                {
                // With the flag set, DiskSettingsAspectToken.propStoreLength is drawn at the band
                // origin before the name. The flag is also the last argument of the name draw.
                captionLength.Bitmap.UpdateServer(DiskSettingsAspectToken.propStoreLength, handlerQuery, nameTop);
                }

            // The name fills the 48 by 16 band at nameTop, with the sessionCache and uriCache
            // values ORed together.
            captionLength.Bitmap.CloneMenu(sessionInstance, handlerQuery, nameTop, lastLog, nameHeight,
                DialogInfoAspectToken.CommandAspectToken.sessionCache | DialogInfoAspectToken.CommandAspectToken.uriCache,
                true, StringAlignment.Center, true, false, bitmapService);
            captionLength.UncheckEmulator();
            }

        void GenerateMenu(object clientQuery, ValueEventArgs tileService)
            {
            StringListValueEventArgs featureMap = tileService as StringListValueEventArgs; // Null if IsFaderType

            if (featureMap == null)
                {
                return;
                }

            // The longest type string is kept; it is drawn just before the number on the left
            // bottom line.
            this.syncObjectName = featureMap.LongestString();

            // Re-evaluate tile visibility
            UncheckScrollbar();
            }

        void SuppressDirs(object clientQuery, ValueEventArgs tileService)
            {
            TextValueEventArgs numberText = tileService as TextValueEventArgs;

            if (numberText == null)
                {
                return;
                }

            // Stored as-is; a null TxtValue is formatted as empty by DeploymentSolution's
            // string.Format.
            this.characterClient = numberText.TxtValue;

            UncheckScrollbar();
            }

        void IncreaseDock(object clientQuery, ValueEventArgs tileService)
            {
            TextValueEventArgs formatText = tileService as TextValueEventArgs;

            if (formatText == null)
                {
                return;
                }

            this.directoryBitmap = formatText.TxtValue;

            UncheckScrollbar();
            }

        void TestServer(object objectClient, ValueEventArgs configEvent)
            {
            EnumValueEventArgs<PathLabelLcd> engineInfo = configEvent as EnumValueEventArgs<PathLabelLcd>;

            if (engineInfo == null)
                {
                return;
                }

            // Only the line value changes the bottom layout, because DeploymentSolution compares
            // against PathLabelLcd.line alone.
            this.positionInfo = engineInfo.EnumValue;

            // Re-evaluate tile visibility
            UncheckScrollbar();
            }

        void GenerateConnection(int busNumber, ValueEventArgs charReq)
            {
            // Route non-Nominal events to main display method unless touchscreen inactive
            if (Singleton<DeploymentInfoAspectToken>.Instance.BatchBuildEmulator != TileTestModeType.hardware)
                {
                return;
                }

            EnumValueEventArgs<PathMainSoloFeedPoint> clientRect = charReq as EnumValueEventArgs<PathMainSoloFeedPoint>;

            if (clientRect== null)
                {
                return;
                }

            // Bus 1 and bus 2 map to slots 0 and 1, and only these two numbers are passed by the
            // callers.
            int busIndex = busNumber - 1;

            if (clientRect.EnumValue == PathMainSoloFeedPoint.off)
                {
                reasonCollection[busIndex] = string.Empty;
                }
            else
                {
                string protoEngine = SoloFeedNames.TwoCharDisplayName(clientRect.EnumValue);
                // The letter comes from the slot: bus 1 gives "SA:" and bus 2 gives "SB:", each
                // followed by the two-character feed name.
                reasonCollection[busIndex] = "S" + ((char)('A' + busIndex)).ToString(System.Globalization.CultureInfo.InvariantCulture) + ":" + protoEngine;
                }

            // Route change to main display method
            UncheckScrollbar();
            }

        // Evt.: Handle SoloBus1Changed events
        void TestJson(object objectNamesClass, ValueEventArgs keyDisplay)
            {
            GenerateConnection(1, keyDisplay);
            }

        // Evt.: Handle SoloBus2Changed events
        void SoloBus2Changed2(object objectNamesClass, ValueEventArgs keyDisplay)
            {
            GenerateConnection(2, keyDisplay);
            }

        void DeploymentSolution()
            {
            // In the solo layout the two solo strings are each 24 wide. Otherwise type and number
            // share the left field, 24 plus 8 = 32 wide, and the format starts at 32 with width
            // 16, so both layouts fill 48.
            bool useLine = positionInfo == PathLabelLcd.line; // Display line 1 or 2

            string paintToken = useLine ? reasonCollection[0] : string.Format("{0}{1}", syncObjectName, characterClient);
            string journalEngine = useLine ? reasonCollection[1] : directoryBitmap;
            int specWindow = useLine ? 0 : lineHeight;

            captionLength.Bitmap.CloneMenu(paintToken, handlerQuery, lineTop, 24 + specWindow, lineHeight, DialogInfoAspectToken.CommandAspectToken.activeFont, false, StringAlignment.Near, true, ExitImage, false);
            captionLength.Bitmap.CloneMenu(journalEngine, (24 + specWindow), lineTop, (24 - specWindow), lineHeight, DialogInfoAspectToken.CommandAspectToken.activeFont, false, StringAlignment.Far, true, ExitImage, false);
            captionLength.UncheckEmulator();
            }

        void ClearGenerator(object caretValue, ValueEventArgs selectPath)
            {
            LedValueEventArgs clipResult = selectPath as LedValueEventArgs;

            if (clipResult == null)
                {
                return;
                }

            // Fast flashing means fader view. Only a change of state acts, so repeated events
            // cause no redraw.
            bool ORG_IP_ADDRESS = clipResult.LedStatus == LedStatus.onFast; // Fader tile if ON

            if (ORG_IP_ADDRESS != cloneProp)
                {
                cloneProp = ORG_IP_ADDRESS;

                if (!cloneProp) // Returning to Flip view
                    {
                    // Leaving fader view copies back the Prepare state recorded in the meantime,
                    // so ViewDialog resumes with the current state.
                    emulatorNotify = handlerUri;  // Restore valid notify state
                    }

                // Re-evaluate tile visibility
                UncheckScrollbar();
                }
            }

        //
        // Private class members

        void UncheckScrollbar()
            {
            // Fader tiles are drawn by ViewDialog
            if (lineElement)
                {
                // Fader tiles never draw text here; their value row comes only from ViewDialog.
                return;
                }

            if (!ExitImage)
                {
                DeploymentSolution();
                return;
                }

            // ExitImage is already true here, so inversion follows only whether the legend is
            // non-empty. A legend equal to "Fader" is drawn as empty text, still inverted.
            bool inverted = ExitImage && eventEnabled.Length > 0;
            captionLength.Bitmap.CloneMenu(this.eventEnabled.Equals("Fader") ? string.Empty : eventEnabled,
                handlerQuery, searchCache, lastLog, namesContext, DialogInfoAspectToken.CommandAspectToken.sessionCache, true, StringAlignment.Center, true, inverted, false);
            captionLength.UncheckEmulator();
            }
        }
    }
