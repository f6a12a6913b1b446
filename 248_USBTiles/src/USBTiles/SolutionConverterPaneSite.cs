namespace USBTiles
{
    using System;
    using System.Drawing;

    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UtilsLib;

    using USBUtils;

    /// <summary>
    /// Path tile for USB layouts.
    /// </summary>
    public class SolutionConverterPaneSite : IconScopePaneSite
    {
        /// <summary>
        /// Offset of the path captions.
        /// </summary>
        private const int captionOffset = 0;

        /// <summary>
        /// Top row of the path name.
        /// </summary>
        private const int nameTop = 7;

        /// <summary>
        /// Width of the tile on the LCD.
        /// </summary>
        private const int tileWidth = 48;

        /// <summary>
        /// Height of the path name.
        /// </summary>
        private const int nameHeight = 16;

        /// <summary>
        /// Left edge of the path name.
        /// </summary>
        private const int nameLeft = 0;

        /// <summary>
        /// Width of the first caption column.
        /// </summary>
        private const int firstColumnWidth = 24;

        /// <summary>
        /// Default top row of the value area.
        /// </summary>
        private const int defaultValueTop = 26;

        /// <summary>
        /// Half the width of the tile.
        /// </summary>
        private const int halfWidth = 24;

        /// <summary>
        /// Height of the path captions.
        /// </summary>
        private const int pathHeight = 8;

        /// <summary>
        /// Left edge of the tile.
        /// </summary>
        private const int leftEdge = 0;

        /// <summary>
        /// Top row of the path captions.
        /// </summary>
        private const int pathTop = defaultValueTop;

        /// <summary>
        /// The width of the LCD.
        /// </summary>
        private const int lcdWidth = 48;

        /// <summary>
        /// Height of the value area.
        /// </summary>
        private const int valueHeight = 6;

        /// <summary>
        /// The alignment mode used by default.
        /// </summary>
        private const PageDesignerPaneSite.MemoryConverterPaneSite defaultAlignMode = PageDesignerPaneSite.MemoryConverterPaneSite.idInstance;

        /// <summary>
        /// The path name.
        /// </summary>
        private string pathName;

        /// <summary>
        /// The path format.
        /// </summary>
        private string pathFormat;

        /// <summary>
        /// The path type.
        /// </summary>
        private string pathType;

        /// <summary>
        /// The path number.
        /// </summary>
        private string pathNumber;

        /// <summary>
        /// The show mode of the tile.
        /// </summary>
        private PathLabelLcd showMode;

        /// <summary>
        /// Value indicating whether the DSP is deallocated.
        /// </summary>
        private bool dspDeallocated;

        /// <summary>
        /// The output validity in use.
        /// </summary>
        private OutputValidity outputValidity;

        /// <summary>
        /// The last output validity received.
        /// </summary>
        private OutputValidity lastOutputValidity;

        /// <summary>
        /// The legend of the assigned control.
        /// </summary>
        private string legend = string.Empty;

        /// <summary>
        /// Value indicating whether flip-to-fader is active.
        /// </summary>
        private bool flipToFader;
        
        /// <summary>
        /// The law used to convert values.
        /// </summary>
        private PRIRORA.DisplayUtils.Laws.ILaw law;

        /// <summary>
        /// The control value at zero, if within travel.
        /// </summary>
        private int? zeroControlValue;

        /// <summary>
        /// True if this is a trim container, i.e container of world_fader_min world_fader etc
        /// </summary>
        private readonly bool isTrimContainer;

        /// <summary>
        /// Whether the QUERY-SHOW-FADERS state is shown
        /// </summary>
        private bool queryShowFaders;

        /// <summary>
        /// The top row of the value area.
        /// </summary>
        private int valueTop = defaultValueTop;

        /// <summary>
        /// The captions of the solo buses.
        /// </summary>
        private readonly string[] soloBusCaptions = new string[2];

        /// <summary>
        /// Initialises a new instance of the <see cref="SolutionConverterPaneSite"/> class.
        /// </summary>
        /// <param name="childHandler">
        /// The emulator containing this tile.
        /// </param>
        /// <param name="sessionPosition">
        /// The name of this tile.
        /// </param>
        /// <param name="idInstance">
        /// The assigner regularity.
        /// </param>
        /// <param name="userDataAvailable">
        /// The size of tiles.
        /// </param>
        /// <param name="containerInstance">
        /// The index of the tile.
        /// </param>
        /// <param name="nameHandle">
        /// Name and ID letter of containing group.
        /// </param>
        /// <param name="firstVersion">
        /// The array containing the tile information.
        /// </param>
        /// <param name="nameLength">
        /// True is a container of world_faders etc
        /// </param>
        public SolutionConverterPaneSite(ResourceTreePaneSite childHandler, string sessionPosition, AssignerRegularity idInstance, int userDataAvailable, int containerInstance, int nameHandle, ImageTreePaneSite firstVersion, bool nameLength)
            : base(sessionPosition, idInstance, userDataAvailable, containerInstance, firstVersion)
        {
            // Nothing here watches the recently-moved state, so that tracking is switched off
            // before any control is registered.
            ObserveRecentlyMovedState = false;
            isTrimContainer = nameLength;

            // Each path field gets its own assigner control, named from this tile's name plus a
            // suffix, so a prepare or display event for one field only touches that field.
            EventAssignerControl assignerControl = new EventAssignerControl(sessionPosition + ".PathName", idInstance, userDataAvailable, containerInstance);
            assignerControl.DisplayChanged += this.OnPathNameDisplay;
            assignerControl.PrepareChanged += this.OnPathNamePrepare;
            childHandler.OpenRegistry(assignerControl);

            assignerControl = new EventAssignerControl(sessionPosition + ".PathType", idInstance, userDataAvailable, containerInstance);
            assignerControl.PrepareChanged += this.OnPathTypePrepare;
            assignerControl.DisplayChanged += this.OnPathTypeDisplay;
            childHandler.OpenRegistry(assignerControl);

            assignerControl = new EventAssignerControl(sessionPosition + ".PathNumber", idInstance, userDataAvailable, containerInstance);
            assignerControl.PrepareChanged += this.OnPathNumberPrepare;
            assignerControl.DisplayChanged += this.OnPathNumberDisplay;
            childHandler.OpenRegistry(assignerControl);
            
            assignerControl = new EventAssignerControl(sessionPosition + ".PathFormat", idInstance, userDataAvailable, containerInstance);
            assignerControl.DisplayChanged += this.OnPathFormatDisplay;
            assignerControl.PrepareChanged += this.OnPathFormatPrepare;
            childHandler.OpenRegistry(assignerControl);

            // slot mode, either slot (numeric only) or path (strings)
            assignerControl = new EventAssignerControl(sessionPosition + ".ShowMode", idInstance, userDataAvailable, containerInstance);
            assignerControl.DisplayChanged += this.OnShowModeDisplay;
            childHandler.OpenRegistry(assignerControl);

            // solo bus values
            assignerControl = new EventAssignerControl(sessionPosition + ".SoloBus1", idInstance, userDataAvailable, containerInstance);
            assignerControl.DisplayChanged += this.OnSoloBus1Display;
            assignerControl.PrepareChanged += this.OnSoloBus1Prepare;
            childHandler.OpenRegistry(assignerControl);

            assignerControl = new EventAssignerControl(sessionPosition + ".SoloBus2", idInstance, userDataAvailable, containerInstance);
            assignerControl.DisplayChanged += this.OnSoloBus2Display;
            assignerControl.PrepareChanged += this.OnSoloBus2Prepare;
            childHandler.OpenRegistry(assignerControl);

            assignerControl = new EventAssignerControl(sessionPosition + ".DSPDeallocated", idInstance, userDataAvailable, containerInstance);
            assignerControl.PrepareChanged += this.OnDspDeallocatedPrepare;
            assignerControl.DisplayChanged += this.OnDspDeallocatedDisplay;
            childHandler.OpenRegistry(assignerControl);

            assignerControl = new EventAssignerControl(sessionPosition + ".FlipToFader", idInstance, userDataAvailable, containerInstance);
            assignerControl.DisplayChanged += this.OnFlipToFaderDisplay;
            childHandler.OpenRegistry(assignerControl); 
            
            // react to QUERY-SHOW-FADERS channel
            childHandler.OpenRegistry(this);
            EventAssignerControl ctrl = new EventAssignerControl(sessionPosition + ".QueryFaders", idInstance, userDataAvailable, containerInstance);
            ctrl.DisplayChanged += this.OnQueryFadersDisplay;
            // The query-faders control is bound to a group-level function using the containing
            // group's name handle, so every tile in the group follows the same QUERY-SHOW-FADERS
            // state.
            Assigner.TheAssigner.AssignByName(ctrl, "FlipAndFollowGroupAssigner.QueryShowFadersFunc", AssignerRegularity.assignAbsolute, nameHandle, 0, AssignerFunctionLocation.inEmu);
        }

        /// <summary>
        /// React to QUERY-SHOW-FADERS changes.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The <see cref="ValueEventArgs"/>.
        /// </param>
        private void OnQueryFadersDisplay(object sender, ValueEventArgs e)
        {
            LedValueEventArgs queryFaders = e as LedValueEventArgs;
            if (queryFaders == null)
            {
                return;
            }

            // The state counts as active when the LED is anything other than on, so an off or
            // unknown LED status also switches the tile to show faders.
            this.queryShowFaders = queryFaders.LedStatus != LedStatus.LedIsOn;
            this.RequestUpdate();
        }

        #region Properties

        /// <summary>
        /// Gets a value indicating whether the fader state is shown instead of the path captions.
        /// </summary>
        private bool ObeyQueryFaders
        {
            get
            {
                // Either source alone is enough to switch the status area from path captions to
                // the fader legend.
                return this.queryShowFaders || this.flipToFader;
            }
        }

        #endregion
        #region Public Methods

        /// <summary>
        /// Sets the top row of the value area.
        /// </summary>
        /// <param name="childHandler">
        /// The top row.
        /// </param>
        public void SplitDatabase(int childHandler)
        {
            // Only later drawing uses the new row; whatever was drawn at the old row stays until
            // it is overwritten.
            this.valueTop = childHandler;
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Records the output validity and updates the tile.
        /// </summary>
        /// <param name="args">
        /// The <see cref="PrepareEventArgs"/>.
        /// </param>
        public override void Prepare(PrepareEventArgs args)
        {
            if (args == null)
            {
                return;
            }

            // The validity is recorded even while flipped, so OnFlipToFaderDisplay can restore it
            // when flip-to-fader turns off without waiting for another prepare.
            this.lastOutputValidity = args.OutputValid; // always record
            // While flipped, the validity in use and the drawn captions are left as they are.
            if (this.flipToFader)
            {
                return;
            }

            this.outputValidity = this.lastOutputValidity;
            this.RequestUpdate();
        }
        #endregion

        /// <summary>
        /// React to PATH TYPE prepare.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The <see cref="PrepareEventArgs"/>.
        /// </param>
        private void OnPathTypePrepare(object sender, PrepareEventArgs e)
        {
            // The field is cleared on every prepare; a valid prepare waits for the display event
            // to redraw, and an invalid one redraws at once so the old text is removed.
            this.pathType = string.Empty;  // prepare
            if (e != null && e.OutputValid == OutputValidity.OutputValid)
            {
                return;
            }

            this.RequestUpdate();
        }

        /// <summary>
        /// React to PATH NUMBER prepare.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The <see cref="PrepareEventArgs"/>.
        /// </param>
        private void OnPathNumberPrepare(object sender, PrepareEventArgs e)
        {
            this.pathNumber = string.Empty; // prepare
            if (e != null && e.OutputValid == OutputValidity.OutputValid)
            {
                return;
            }

            this.RequestUpdate();
        }

        /// <summary>
        /// React to PATH FORMAT prepare.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The <see cref="PrepareEventArgs"/>.
        /// </param>
        private void OnPathFormatPrepare(object sender, PrepareEventArgs e)
        {
            this.pathFormat = string.Empty;  // prepare
            if (e != null && e.OutputValid == OutputValidity.OutputValid)
            {
                return;
            }

            this.RequestUpdate();
        }

        /// <summary>
        /// React to PATH NAME prepare.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The <see cref="PrepareEventArgs"/>.
        /// </param>
        private void OnPathNamePrepare(object sender, PrepareEventArgs e)
        {
            // The same pattern as the other prepares, but the name has its own draw routine,
            // because RequestUpdate only draws the status area.
            this.pathName = string.Empty; // prepare
            if (e != null && e.OutputValid == OutputValidity.OutputValid)
            {
                return;
            }

            this.UpdatePathName();
        }

        /// <summary>
        /// React to first solo bus prepare.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The <see cref="PrepareEventArgs"/>.
        /// </param>
        private void OnSoloBus1Prepare(object sender, PrepareEventArgs e)
        {
            this.soloBusCaptions[0] = string.Empty; // prepare 
            if (e != null && e.OutputValid == OutputValidity.OutputValid)
            {
                return;
            }

            this.RequestUpdate();
        }

        /// <summary>
        /// React to second solo bus prepare.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The <see cref="PrepareEventArgs"/>.
        /// </param>
        private void OnSoloBus2Prepare(object sender, PrepareEventArgs e)
        {
            this.soloBusCaptions[1] = string.Empty; // prepare
            if (e != null && e.OutputValid == OutputValidity.OutputValid)
            {
                return;
            }

            this.RequestUpdate();
        }

        /// <summary>
        /// React to DSP DEALLOCATED prepare.
        /// </summary> 
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The <see cref="PrepareEventArgs"/>.
        /// </param>
        private void OnDspDeallocatedPrepare(object sender, PrepareEventArgs e)
        {
            // Only an invalid prepare clears the flag; a valid one keeps it until the LED display
            // event sets it again.
            if (e != null && e.OutputValid != OutputValidity.OutputValid)
            {
                this.dspDeallocated = false;
                this.UpdatePathName();
            }
        }

        /// <summary>
        /// The uncheck activity.
        /// </summary>
        /// <param name="childHandler">
        /// The prepare event args.
        /// </param>
        protected override void UncheckActivity(PrepareEventArgs childHandler)
        {
            // In a test mode the tile leaves the bitmap alone, so the test pattern is not
            // overwritten.
            if (Singleton<BitmapStreamPaneSite>.Instance.IncreaseSymbol != TileTestModeType.NormalMode)
            {
                return;
            }

            this.outputValidity = childHandler.OutputValid;
            // A null or empty legend list becomes an empty string, because RequestUpdate reads
            // legend.Length and legend.Equals and would fail on null.
            if (childHandler.Legends == null || childHandler.Legends.Count < 1)
            {
                this.legend = string.Empty;
            }
            else
            {
                this.legend = this.ExitComponent(new System.Collections.Generic.List<string>(childHandler.Legends), leftEdge, defaultValueTop, tileWidth, valueHeight, defaultAlignMode, true);
            }

            // Valid-to-zero blanks the value strip at once, because ConnectStub only draws when
            // the output is fully valid.
            if (this.outputValidity == OutputValidity.OutputValidToZero)
            {
                this.categoryInstance.Bitmap.NavigateActivator(
                    NetworkListPaneSite.syncObjectCount, 0, this.valueTop, tileWidth, valueHeight);
                this.categoryInstance.ClearTextFile();
            }

            // The zero point is reset first, so a travel that no longer spans zero does not keep
            // the previous marker.
            this.zeroControlValue = null;

            // The law maps function values onto a control range that feeds the stub widths; the
            // value 23 used for the stereo scale in ConnectStub is half of 46.
            this.law =
                PRIRORA.DisplayUtils.Laws.LawBuilder.MakeMeALaw(
                    this.uriAvailable, 46.0, 0.0, 0.25, false, null);
            RealPrepareEventArgs realArgs = this.uriAvailable as RealPrepareEventArgs;
            // A zero marker is computed only when the travel includes 0.0, for example a travel of
            // -10 to +10 but not one of 1 to 10.
            if (realArgs != null && realArgs.TravelMin <= 0.0 && realArgs.TravelMax >= 0.0)
            {
                this.zeroControlValue = (int)this.law.FunctionToControl(0.0);
            }

            this.RequestUpdate();
        }

        /// <summary>
        /// The connect stub.
        /// </summary>
        /// <param name="childHandler">
        /// The display value string generator containing the value of this tile
        /// </param>
        /// <param name="sessionPosition">
        /// The value event args.
        /// </param>
        protected override void ConnectStub(PRIRORA.DisplayUtils.ValueDisplayStringGenerator childHandler, RealValueEventArgs sessionPosition)
        {
            NetworkListPaneSite bitmap = this.categoryInstance.Bitmap;
            // Drawing needs normal mode, a fully valid output, the prepare args and a bitmap; if
            // any of these is missing, the current value strip is left as it is.
            if (Singleton<BitmapStreamPaneSite>.Instance.IncreaseSymbol != TileTestModeType.NormalMode ||
                this.outputValidity != OutputValidity.OutputValid || this.uriAvailable == null || bitmap == null)
            {
                return;
            }

            // A trim container draws graphic bars from the law; other tiles draw the formatted
            // value as text.
            if (this.isTrimContainer)
            {
                double funcValue = this.law.FunctionToControl(sessionPosition.RealValue);
                // The strip is cleared first, because the bar routines draw only their new bar and
                // would otherwise leave the longer old one behind.
                bitmap.CleanReference(leftEdge, this.valueTop, tileWidth, valueHeight);
                switch (this.uriAvailable.DisplayAs)
                {
                    case DisplayAs.FaderLinear:
                        bitmap.ShowStub((int)funcValue, this.zeroControlValue, leftEdge, this.valueTop, tileWidth, valueHeight);
                        break;

                    // reduced
                    case DisplayAs.FaderLog:
                    case DisplayAs.SoloImperativeModeMax3:
                    case DisplayAs.HalfSignedText:
                    case DisplayAs.SlotStatusIndicator:
                    case DisplayAs.SlotSources:
                    case DisplayAs.SlotName:
                    case DisplayAs.SlotIndex:
                    case DisplayAs.SlotPfl:
                    case DisplayAs.SlotStatus:
                        bitmap.ShowStub((int)funcValue, leftEdge, this.valueTop + 1, tileWidth, 4);
                        break;
                    case DisplayAs.BooleanText:
                        bitmap.DeployMenuItem((int)funcValue, this.zeroControlValue, leftEdge, this.valueTop, tileWidth, valueHeight);
                        break;
                    case DisplayAs.StereoScale:
                        // The distance from the centre 23 is doubled to cover the full width; for
                        // example, a control value of 30 gives a step of 14 and 23 gives 0.
                        double stereoStep = Math.Abs(funcValue - 23) * 2.0;
                        // A negative function value sets the flag passed to the bar routine, so
                        // the bar extends from the centre on the side that flag selects.
                        bool right = sessionPosition.RealValue < 0;
                        bitmap.ExtractFunction((int)stereoStep, right, leftEdge, this.valueTop + 1, tileWidth, 4);
                        break;
                }
            }
            else
            {
                string stringValue
                    = childHandler.FullDisplayString(sessionPosition, this.uriAvailable, null);
                bitmap.SortContext(
                    stringValue, leftEdge, this.valueTop, tileWidth, valueHeight,
                    defaultAlignMode,
                    false, StringAlignment.Center, false, this.ObeyQueryFaders, false);
            }

            // Display kinds not listed in the switch leave the strip blank after the clear, but
            // the bitmap is still sent.
            this.categoryInstance.ClearTextFile();
        }

        /// <summary>
        /// React to PATH NAME changes.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The <see cref="ValueEventArgs"/>.
        /// </param>
        private void OnPathNameDisplay(object sender, ValueEventArgs e)
        {
            NameValueEventArgs namedEvent = e as NameValueEventArgs;
            if (Singleton<BitmapStreamPaneSite>.Instance.IncreaseSymbol != TileTestModeType.NormalMode || namedEvent == null)
            {
                return;
            }

            // The format suffix is added after a space only when it is not empty, so a name with
            // no format has no trailing space.
            string caption = namedEvent.FormatCompString.Length > 0
                ? namedEvent.LongName + " " + namedEvent.FormatCompString : namedEvent.LongName;

            // A null LongName with an empty format leaves the previous name in place.
            if (caption != null)
            {
                this.pathName = caption;
                this.UpdatePathName();
            }
        }

        /// <summary>
        /// React to DSP DEALLOCATED changes.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The <see cref="ValueEventArgs"/>.
        /// </param>
        private void OnDspDeallocatedDisplay(object sender, ValueEventArgs e)
        {
            LedValueEventArgs dspLed = e as LedValueEventArgs;
            if (dspLed == null)
            {
                return;
            }

            // An LED that is off means the DSP is deallocated; the name is then drawn with that
            // flag set.
            this.dspDeallocated = dspLed.LedStatus == LedStatus.LedIsOff;
            this.UpdatePathName();
        }

        /// <summary>
        /// Draws the path name.
        /// </summary>
        private void UpdatePathName()
        {
            if (this.dspDeallocated)
            {
                // The deallocated marker is drawn first, and the name text is drawn over the same
                // origin afterwards.
                this.categoryInstance.Bitmap.ExtractPartition(NetworkListPaneSite.handlerSet, nameLeft, nameTop);
            }

            this.categoryInstance.Bitmap.SortContext(
                this.pathName, nameLeft, nameTop, tileWidth, nameHeight,
                PageDesignerPaneSite.MemoryConverterPaneSite.idInstance | PageDesignerPaneSite.MemoryConverterPaneSite.nameHandle,
                true, StringAlignment.Center, true, false, this.dspDeallocated);
            this.categoryInstance.ClearTextFile();
        }

        /// <summary>
        /// React to PATH TYPE change
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The <see cref="ValueEventArgs"/>.
        /// </param>
        private void OnPathTypeDisplay(object sender, ValueEventArgs e)
        {
            StringListValueEventArgs slstar = e as StringListValueEventArgs;
            if (slstar == null)
            {
                return;
            }

            // The longest string in the list is used as the path type.
            this.pathType = slstar.LongestString();

            this.RequestUpdate();
        }

        /// <summary>
        /// React to SHOW MODE change
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The <see cref="ValueEventArgs"/>.
        /// </param>
        private void OnShowModeDisplay(object sender, ValueEventArgs e)
        {
            EnumValueEventArgs<PathLabelLcd> enumstar = e as EnumValueEventArgs<PathLabelLcd>;

            if (enumstar == null)
            {
                return;
            }

            this.showMode = enumstar.EnumValue;

            this.RequestUpdate();
        }

        /// <summary>
        /// React to PATH NUMBER change
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The <see cref="ValueEventArgs"/>.
        /// </param>
        private void OnPathNumberDisplay(object sender, ValueEventArgs e)
        {
            TextValueEventArgs textstar = e as TextValueEventArgs;
            if (textstar == null)
            {
                return;
            }

            this.pathNumber = textstar.TxtValue;

            this.RequestUpdate();
        }

        /// <summary>
        /// React to PATH FORMAT change
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The <see cref="ValueEventArgs"/>.
        /// </param>
        private void OnPathFormatDisplay(object sender, ValueEventArgs e)
        {
            TextValueEventArgs textstar = e as TextValueEventArgs;
            if (textstar == null)
            {
                return;
            }

            this.pathFormat = textstar.TxtValue;

            this.RequestUpdate();
        }

        /// <summary>
        /// React to first solo bus change
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The <see cref="ValueEventArgs"/>.
        /// </param>
        private void OnSoloBus1Display(object sender, ValueEventArgs e)
        {
            this.UpdateSoloBus(1, e);
        }

        /// <summary>
        /// React to second solo bus change
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The <see cref="ValueEventArgs"/>.
        /// </param>
        private void OnSoloBus2Display(object sender, ValueEventArgs e)
        {
            this.UpdateSoloBus(2, e);
        }

        /// <summary>
        /// Updates the caption of a solo bus.
        /// </summary>
        /// <param name="soloBus">
        /// The solo bus, starting at 1.
        /// </param>
        /// <param name="e">
        /// The value event args.
        /// </param>
        private void UpdateSoloBus(int soloBus, ValueEventArgs e)
        {
            if (Singleton<BitmapStreamPaneSite>.Instance.IncreaseSymbol != TileTestModeType.NormalMode)
            {
                return;
            }

            EnumValueEventArgs<PathMainSoloFeedPoint> enumstar = e as EnumValueEventArgs<PathMainSoloFeedPoint>;
            if (enumstar == null)
            {
                return;
            }

            // NoSolo empties the caption for that bus, so that side of the status row is drawn
            // blank.
            if (enumstar.EnumValue == PathMainSoloFeedPoint.NoSolo)
            {
                this.soloBusCaptions[soloBus - 1] = string.Empty;
            }
            else
            {
                // The bus number becomes an index from 0 here, so bus 1 gives the prefix "SA:" and
                // bus 2 gives "SB:".
                soloBus--;
                this.soloBusCaptions[soloBus] =
                    "S" + ((char)('A' + soloBus)).ToString(System.Globalization.CultureInfo.InvariantCulture) 
                    + ":" + PRIRORA.DisplayUtils.SoloFeedNames.TwoCharDisplayName(enumstar.EnumValue);
            }

            // report
            this.RequestUpdate();
        }

        /// <summary>
        /// Show path captions in the status bar of the tile
        /// </summary>
        private void ShowPathCaptions()
        {
            // The solo captions are used when the mode is Path; in any other mode the tile shows
            // the path type and number on the left and the format on the right.
            bool useSoloCaptions = this.showMode == PathLabelLcd.Path;
            string leftCaption = useSoloCaptions ? this.soloBusCaptions[0] : string.Format("{0}{1}", this.pathType, this.pathNumber);
            string rightCaption = useSoloCaptions ? this.soloBusCaptions[1] : this.pathFormat;
            // Without solo captions, the left field is widened by 8 pixels to 32 and the right
            // field narrows to 16, still starting where the left one ends.
            int shift = useSoloCaptions ? 0 : 8;
            this.categoryInstance.Bitmap.SortContext(
                leftCaption, 
                leftEdge, 
                pathTop, 
                halfWidth + shift,
                pathHeight,
                PageDesignerPaneSite.MemoryConverterPaneSite.sessionPosition, 
                false, 
                StringAlignment.Near, 
                true,
                this.ObeyQueryFaders, 
                false);
            this.categoryInstance.Bitmap.SortContext(
                rightCaption, 
                halfWidth + shift, 
                pathTop,
                halfWidth - shift, 
                pathHeight,
                PageDesignerPaneSite.MemoryConverterPaneSite.sessionPosition, 
                false, 
                StringAlignment.Far,
                true, 
                this.ObeyQueryFaders, 
                false);
            this.categoryInstance.ClearTextFile();
        }

        /// <summary>
        /// React to FLIP-TO-FADER changes.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The <see cref="ValueEventArgs"/>.
        /// </param>
        private void OnFlipToFaderDisplay(object sender, ValueEventArgs e)
        {
            LedValueEventArgs flipLed = e as LedValueEventArgs;
            if (flipLed == null)
            {
                return;
            }

            // An LED that is off means the tile is flipped to the fader; an unchanged state causes
            // no redraw.
            bool flipped = flipLed.LedStatus == LedStatus.LedIsOff;
            if (flipped != this.flipToFader)
            {
                this.flipToFader = flipped; // record value
                if (!this.flipToFader)
                {
                    // When the flip ends, the last recorded validity is restored, because prepares
                    // during the flip were recorded but not applied.
                    this.outputValidity = this.lastOutputValidity; // in case we don't prepare again
                }

                this.RequestUpdate();
            }
        }

        /// <summary>
        /// Makes a request for this tile to update itself.
        /// </summary>
        private void RequestUpdate()
        {
            // A trim container draws only values from ConnectStub, never captions or a legend.
            if (this.isTrimContainer)
            {
                return;
            }

            if (!this.ObeyQueryFaders)
            {
                this.ShowPathCaptions();
                return;
            }

            // Only a non-empty legend is highlighted.
            bool highlight = this.ObeyQueryFaders && this.legend.Length > 0;
            // The legend "Fader" is drawn as an empty text.
            string legendText = this.legend.Equals("Fader") ? string.Empty : this.legend;
            this.categoryInstance.Bitmap.SortContext(
                legendText,
                leftEdge,
                this.valueTop,
                tileWidth,
                valueHeight,
                PageDesignerPaneSite.MemoryConverterPaneSite.idInstance,
                true,
                StringAlignment.Center,
                true,
                highlight,
                false);
            this.categoryInstance.ClearTextFile();
        }
    }
}
