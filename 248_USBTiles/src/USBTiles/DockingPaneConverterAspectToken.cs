/*
 * Builds the control layout for a ChanTile tile with twelve strips and a side panel, and supplies
 * the small handlers those controls use. The DockingPaneConverterAspectToken constructor gets
 * channel offsets from ReplaceWindow of its ID. It then creates each strip's switches, labels,
 * encoder, fader and meters by indexing inherited tables at fixed strides, adds the side buttons
 * and displays, and last registers test functions with the DeploymentInfoAspectToken singleton.
 * ProcessResolverAspectToken turns validity and LED values into colours and states on one
 * FormTypeAspectToken, keeping the last value so it can redraw. The other three classes turn an
 * integer into switch events and ignore Prepare and Display.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Extensions;

namespace USBTiles
{
    /// <summary>
    /// Every index into the inherited tables below is fixed by the constants and strides in this
    /// class, so table layouts and loops must change together.
    /// </summary>
    public class DockingPaneConverterAspectToken : TemplateInfoAspectToken
    {
        public const int urlEnabled = 1;

        /// <summary>
        /// Number of strips: every per-strip loop, the NumStrips value from JoinXmlFile and the
        /// channel stride between tiles use it, and nameHandle[12] is the first slot after the
        /// strip entries.
        /// </summary>
        private const int capacityCost = 12;
        /// <summary>
        /// connectionCaption + 1 gives the stride of 8 in the top-left loop, the same stride the
        /// other switch loops get from screenButton or the literal 8.
        /// </summary>
        private const int connectionCaption = 7;
        private const int screenButton = 8;
        private const int caseEnum = 15;
        private const int capacityResult = 7;
        private const int widgetDisposed = 5;
        private const int streamCaption = 48;
        private const int bankCaption = 160;
        private const int statusHandler = 125;


        /// <summary>
        /// The tile ID from the constructor, kept so JoinXmlFile and DetachMemory can recompute the
        /// same offsets.
        /// </summary>
        private readonly int argReceived;

        public DockingPaneConverterAspectToken(int queryID, BuilderSettingsAspectToken activeFont)
            : base(queryID, TileType.ChanTile, activeFont)
        {
            // These base calls take their fixed sizes before any control below is created or any
            // inherited table is indexed.
            SplitProcess(streamCaption);
            RegisterDisk(bankCaption);
            JoinClient(19);
            UpdateBookmark(statusHandler);

            ResolveGroup(capacityCost);
            ReplaceDevice(capacityCost,0);

            argReceived = queryID;

            // Worked example: if ReplaceWindow returns 2, the side panel uses channel 3 and the
            // strips use channels 25 to 36, since 2 * 12 + 1 = 25; a result of 0 gives side
            // channel 1 and strips 1 to 12.
            int surroundsOffset = ReplaceWindow(argReceived);

            int stripChannelOffset = surroundsOffset + 1;

            int globalChannelOffset = surroundsOffset * capacityCost + 1;


            // Side label display on nameHandle[12]; the three front-panel label rows, the FPLabels
            // and the encoder positions all link to it.
            SymbolTreeAspectToken labelEntry = new SymbolTreeAspectToken(this, "ChanTile.Side.Menu.BitmapDisplay", AssignerRegularity.Irregular, stripChannelOffset, 0, nameHandle[capacityCost]);

            // The switch tables hold eight slots per strip, index = row + 8 * strip. Local/gen
            // rows are 0/0 for top-left, 1/2 bottom-left, 2/3 bottom-right, 3/4 select, 4/5 solo,
            // 5/6 Q and 6/7 mute. The last strip reaches local 94 and gen 95, just below the side
            // buttons at 96.
            int topLeftFPSwitchLocalOffset = 0;
            int topLeftFPSwitchGenOffset = 0;
            // Switches are built with this and not stored or passed to LoadStream, while labels,
            // displays and meters go through LoadStream.
            for (int stripNum = 0; stripNum < capacityCost; stripNum++)
            {

                // All Tiles have a set of EC buttons across the top left
                new RegistryListAspectToken(this, "ChanTile.Strip.TopLeftFPSwitch", AssignerRegularity.Regular, stripNum + globalChannelOffset, 0, syncObjectDisposed[topLeftFPSwitchLocalOffset], namesDisposed[topLeftFPSwitchGenOffset]);
                // Each switch row gets a matching label on labelEntry; the PageInfoAspectToken
                // value differs per row: queryID here, activeFont for bottom-left and sessionCache
                // for bottom-right.
                LoadStream(new EmulatorDesignerAspectToken("ChanTile.Strip.TopLeftFPSwitch.Label", AssignerRegularity.Regular, stripNum + globalChannelOffset, 0, labelEntry, EmulatorDesignerAspectToken.PageInfoAspectToken.queryID));
                // Both indices step by 8, so strip 3 uses local 24 and gen 24.
                topLeftFPSwitchLocalOffset += connectionCaption + 1; topLeftFPSwitchGenOffset += screenButton;
            }

            int bottomLeftFPSwitchLocalOffset = 1;
            int bottomLeftFPSwitchGenOffset = 2;
            for (int stripNum = 0; stripNum < capacityCost; stripNum++)
            {

                // All Tiles have a set of EC buttons across the bottom left
                new RegistryListAspectToken(this, "ChanTile.Strip.BottomLeftFPSwitch", AssignerRegularity.Regular, stripNum + globalChannelOffset, 0, syncObjectDisposed[bottomLeftFPSwitchLocalOffset], namesDisposed[bottomLeftFPSwitchGenOffset]);
                LoadStream(new EmulatorDesignerAspectToken("ChanTile.Strip.BottomLeftFPSwitch.Label", AssignerRegularity.Regular, stripNum + globalChannelOffset, 0, labelEntry, EmulatorDesignerAspectToken.PageInfoAspectToken.activeFont));
                bottomLeftFPSwitchLocalOffset += screenButton; bottomLeftFPSwitchGenOffset += screenButton;
            }

            int bottomRightFPSwitchLocalOffset = 2;
            int bottomRightFPSwitchGenOffset = 3;
            for (int stripNum = 0; stripNum < capacityCost; stripNum++)
            {

                // All Tiles have a set of EC buttons across the bottom right
                new RegistryListAspectToken(this, "ChanTile.Strip.BottomRightFPSwitch", AssignerRegularity.Regular, stripNum + globalChannelOffset, 0, syncObjectDisposed[bottomRightFPSwitchLocalOffset], namesDisposed[bottomRightFPSwitchGenOffset]);
                LoadStream(new EmulatorDesignerAspectToken("ChanTile.Strip.BottomRightFPSwitch.Label", AssignerRegularity.Regular, stripNum + globalChannelOffset, 0, labelEntry, EmulatorDesignerAspectToken.PageInfoAspectToken.sessionCache));
                bottomRightFPSwitchLocalOffset += screenButton; bottomRightFPSwitchGenOffset += screenButton;
            }

            // One FPLabel per strip, linked to labelEntry and taking no table index.
            for (int stripNum = 0; stripNum < capacityCost; stripNum++)
                LoadStream(new XmlFileTableAspectToken("ChanTile.Strip.FPLabel", AssignerRegularity.Regular, stripNum + globalChannelOffset, 0, labelEntry));
            

            int selectSwitchLocalOffset = 3;
            int selectSwitchGenOffset = 4;
            for (int stripNum = 0; stripNum < capacityCost; stripNum++)
            {

                // Selected
                new RegistryListAspectToken(this, "ChanTile.Strip.SelectSwitch", AssignerRegularity.Regular, stripNum + globalChannelOffset, 0, syncObjectDisposed[selectSwitchLocalOffset], namesDisposed[selectSwitchGenOffset]);
                selectSwitchLocalOffset += 8;
                selectSwitchGenOffset += 8;
            }

            int soloSwitchLocalOffset = 4;
            int soloSwitchGenOffset = 5;
            for (int stripNum = 0; stripNum < capacityCost; stripNum++)
            {

                // Solo
                new RegistryListAspectToken(this, "ChanTile.Strip.SoloSwitch", AssignerRegularity.Regular, stripNum + globalChannelOffset, 0, syncObjectDisposed[soloSwitchLocalOffset], namesDisposed[soloSwitchGenOffset]);

                soloSwitchLocalOffset += 8;
                soloSwitchGenOffset += 8;
            }

            int qSwitchLocalOffset = 5;
            int qSwitchGenOffset = 6;
            // Q switches pass MenuItemSerializerAspectToken.activeFont as an extra argument, as do
            // the up, down, flip, screen, swap and call side switches.
            for (int stripNum = 0; stripNum < capacityCost; stripNum++)
            {

                // Q
                new RegistryListAspectToken(this, "ChanTile.Strip.QSwitch", AssignerRegularity.Regular, stripNum + globalChannelOffset, 0, syncObjectDisposed[qSwitchLocalOffset], namesDisposed[qSwitchGenOffset], RegistryListAspectToken.MenuItemSerializerAspectToken.activeFont);

                qSwitchLocalOffset += 8;
                qSwitchGenOffset += 8;
            }

            int muteSwitchLocalOffset = 6;
            int muteSwitchGenOffset = 7;
            for (int stripNum = 0; stripNum < capacityCost; stripNum++)
            {

                // Mute
                new RegistryListAspectToken(this, "ChanTile.Strip.MuteSwitch", AssignerRegularity.Regular, stripNum + globalChannelOffset, 0, syncObjectDisposed[muteSwitchLocalOffset], namesDisposed[muteSwitchGenOffset]);

                muteSwitchLocalOffset += 8;
                muteSwitchGenOffset += 8;
            }

            // Encoder switches take local slots 112 to 123 and encoder positions take gen slots
            // 147 to 158, after the per-strip blocks and the side ranges.
            int encoderSwitchLocalOffset = 112;
            int encoderSwitchGenOffset = 147;
            // The encoder screen uses the same nameHandle[stripNum] as that strip's fader screen
            // and differs only in its last flag; the position control links to labelEntry and to
            // this encoder screen.
            for (int stripNum = 0; stripNum < capacityCost; stripNum++)
            {

                // Encoder Screen
                var encoderScreen = new MethodProviderAspectToken(this, "ChanTile.Strip.Encoder.BitmapDisplay", AssignerRegularity.Regular, stripNum + globalChannelOffset, 0, stripChannelOffset, nameHandle[stripNum], true);


                // Post-increment gives strip n local slot 112 + n.
                new RegistryListAspectToken(this, "ChanTile.Strip.Encoder.Switch", AssignerRegularity.Regular, stripNum + globalChannelOffset, 0, syncObjectDisposed[encoderSwitchLocalOffset++]);
                
                // Action with all encoder controls
                LoadStream(new ViewHelperAspectToken("ChanTile.Strip.Encoder.Touch", AssignerRegularity.Regular, stripNum + globalChannelOffset, 0, queryLength[stripNum]));


                // Encoder Offset
                LoadStream(new SymbolTableAspectToken("ChanTile.Strip.Encoder.Position", AssignerRegularity.Regular, stripNum + globalChannelOffset, 0, cancelCount[stripNum], namesDisposed[encoderSwitchGenOffset++], labelEntry, encoderScreen));
            }
            
            // Fader Screen
            int fader = 0;

            // Fader positions take gen slots 128 to 139; fader equals stripNum on each pass, so
            // the fader screen also uses nameHandle[stripNum].
            int faderMeterGenOffset = 128;
            for (int stripNum = 0; stripNum < capacityCost; stripNum++)
            {
                var faderScreen = new MethodProviderAspectToken(this, "ChanTile.Strip.BitmapDisplay", AssignerRegularity.Regular, stripNum + globalChannelOffset, 0, stripChannelOffset, nameHandle[fader++], false);
                // Fader touch goes through SelectionHelperAspectToken, which sends one On for
                // positive input, while encoder touch uses ViewHelperAspectToken, which sends
                // Event before On.
                LoadStream(new SelectionHelperAspectToken("ChanTile.Strip.Fader.Touch", AssignerRegularity.Regular, stripNum + globalChannelOffset, 0, reasonEnabled[stripNum]));
                

                // The fader screen is the only display listed for the position control.
                LoadStream(new StreamAspectToken("ChanTile.Strip.Fader.Position", AssignerRegularity.Regular, stripNum + globalChannelOffset, 0, currentCaption[stripNum], namesDisposed[faderMeterGenOffset++], new List<DatabaseEditorAspectToken> { faderScreen }));
            }

            // Meters read parentFont in three blocks: signal 0 to 11, gate 16 to 27 and comp 32 to
            // 43.
            int meterChannelOffset = 0;
            for (int stripNum = 0; stripNum < capacityCost; stripNum++)
            {
                ConnectionDictionaryAspectToken newMeter = new AddinLoaderAspectToken("ChanTile.Strip.Meter.Signal", AssignerRegularity.Regular, stripNum + globalChannelOffset, 0, parentFont[meterChannelOffset++]);
                LoadStream(newMeter);
            }

            // After the signal loop the offset is 12, so this makes it 16 and leaves four slots
            // unread between blocks.
            meterChannelOffset += 4;
            for (int stripNum = 0; stripNum < capacityCost; stripNum++)
            {
                ConnectionDictionaryAspectToken newMeter = new ResourceSetAspectToken("ChanTile.Strip.Meter.Gate", AssignerRegularity.Regular, stripNum + globalChannelOffset, 0, parentFont[meterChannelOffset++]);
                LoadStream(newMeter);
            }


            // After the gate loop the offset is 28, so this makes it 32.
            meterChannelOffset += 4;
            for (int stripNum = 0; stripNum < capacityCost; stripNum++)
            {
                ConnectionDictionaryAspectToken newMeter = new ClientScopeAspectToken("ChanTile.Strip.Meter.Comp", AssignerRegularity.Regular, stripNum + globalChannelOffset, 0, parentFont[meterChannelOffset++]);
                LoadStream(newMeter);
            }



            // Now the Global buttons. 

            // Up/down
            int deviceOffset = 96;
            // Side buttons take consecutive slots from 96 in both tables. The nine named switches
            // use 96 to 104 and the five call switches 105 to 109, all on side channel
            // stripChannelOffset with Irregular regularity; the call loop puts n in the position
            // argument.
            int formOffset = 96;
            new RegistryListAspectToken(this, "ChanTile.Side.AssignableModeUpSwitch", AssignerRegularity.Irregular, stripChannelOffset, 0, syncObjectDisposed[deviceOffset++], namesDisposed[formOffset++], RegistryListAspectToken.MenuItemSerializerAspectToken.activeFont);
            new RegistryListAspectToken(this, "ChanTile.Side.AssignableModeDownSwitch", AssignerRegularity.Irregular, stripChannelOffset, 0, syncObjectDisposed[deviceOffset++], namesDisposed[formOffset++], RegistryListAspectToken.MenuItemSerializerAspectToken.activeFont);

            // Menu
            new RegistryListAspectToken(this, "ChanTile.Side.MenuSwitch", AssignerRegularity.Irregular, stripChannelOffset, 0, syncObjectDisposed[deviceOffset++], namesDisposed[formOffset++]);
            new RegistryListAspectToken(this, "ChanTile.Side.EnterSwitch", AssignerRegularity.Irregular, stripChannelOffset, 0, syncObjectDisposed[deviceOffset++], namesDisposed[formOffset++]);
            new RegistryListAspectToken(this, "ChanTile.Side.UserSwitch", AssignerRegularity.Irregular, stripChannelOffset, 0, syncObjectDisposed[deviceOffset++], namesDisposed[formOffset++]);

            // Switches
            new RegistryListAspectToken(this, "ChanTile.Side.FlipSwitch", AssignerRegularity.Irregular, stripChannelOffset, 0, syncObjectDisposed[deviceOffset++], namesDisposed[formOffset++], RegistryListAspectToken.MenuItemSerializerAspectToken.activeFont);
            new RegistryListAspectToken(this, "ChanTile.Side.LayerUpSwitch", AssignerRegularity.Irregular, stripChannelOffset, 0, syncObjectDisposed[deviceOffset++], namesDisposed[formOffset++]);
            new RegistryListAspectToken(this, "ChanTile.Side.LayerDownSwitch", AssignerRegularity.Irregular, stripChannelOffset, 0, syncObjectDisposed[deviceOffset++], namesDisposed[formOffset++]);
            new RegistryListAspectToken(this, "ChanTile.Side.ScreenSwitch", AssignerRegularity.Irregular, stripChannelOffset, 0, syncObjectDisposed[deviceOffset++], namesDisposed[formOffset++], RegistryListAspectToken.MenuItemSerializerAspectToken.activeFont);
            new RegistryListAspectToken(this, "ChanTile.Side.SwapSwitch", AssignerRegularity.Irregular, stripChannelOffset, 0, syncObjectDisposed[deviceOffset++], namesDisposed[formOffset++], RegistryListAspectToken.MenuItemSerializerAspectToken.activeFont);

            // Call
            for (int n = 1; n <= 5; ++n)
                new RegistryListAspectToken(this, "ChanTile.Side.CallSwitch", AssignerRegularity.Irregular, stripChannelOffset, n, syncObjectDisposed[deviceOffset++], namesDisposed[formOffset++], RegistryListAspectToken.MenuItemSerializerAspectToken.activeFont);

            // Screen
            int backdropOffset = 140;
            // Screen flags take gen slots 140 to 146 (menu, layer, then five banks) and bitmaps
            // take nameHandle 13 to 18; the bank number goes in the position argument, where
            // strips pass 0.
            int sideOffset = 13;
            // Display 0
            LoadStream(new SymbolSetAspectToken("ChanTile.Side.Menu.Flag", AssignerRegularity.Irregular, stripChannelOffset, 0, namesDisposed[backdropOffset++]));
            LoadStream(new SymbolSetAspectToken("ChanTile.Side.Layer.Flag", AssignerRegularity.Irregular, stripChannelOffset, 0, namesDisposed[backdropOffset++]));
            LoadStream(new PaneSiteAspectToken("ChanTile.Side.Layer.BitmapDisplay", AssignerRegularity.Irregular, stripChannelOffset, 0, nameHandle[sideOffset++]));
            for (int bankNum = 1; bankNum <= 5; ++bankNum)
            {
                LoadStream(new SymbolSetAspectToken("ChanTile.Side.Bank.Flag", AssignerRegularity.Irregular, stripChannelOffset, bankNum, namesDisposed[backdropOffset++]));
                LoadStream(new DatabaseAttributeAspectToken("ChanTile.Side.Bank.BitmapDisplay", AssignerRegularity.Irregular, stripChannelOffset, bankNum, nameHandle[sideOffset++]));
            }

            // Test functions are registered last, once every control exists.
            DetachMemory();
        }

        /// <summary>
        /// Reports twelve strips starting at the first strip channel from the constructor's
        /// formula, so the two formulas must stay equal; idHeader is set before the base call runs.
        /// </summary>
        public override TileValueEventArgs JoinXmlFile()
        {
            idHeader = new ChanTileValueEventArgs
            {
                NumStrips = capacityCost,
                StripOffset = ReplaceWindow(argReceived) * capacityCost + 1
            };
            return base.JoinXmlFile();
        }

        /// <summary>
        /// Registers test functions with the DeploymentInfoAspectToken singleton. Each strip gets
        /// six push-switch tests numbered 0 to 5 plus a select, an encoder and a fader test. The
        /// side channel then gets eight push tests, 0 to 7, and seven display tests, 0 to 6.
        /// </summary>
        private void DetachMemory()
        {
            // Take the offsets
            int surroundsOffset = ReplaceWindow(argReceived);
            int stripChannelOffset = surroundsOffset + 1;
            int globalChannelOffset = surroundsOffset * capacityCost + 1;
            var container = Singleton<DeploymentInfoAspectToken>.Instance;

            for (int stripNum = 0; stripNum < capacityCost; stripNum++)
            {
                for (int singleSwitch = 0; singleSwitch < 5 + 1; singleSwitch++)
                    container.ReduceRegistry(new ClientSettingsAspectToken("ChanTile.TestPushSwitchFunction", AssignerRegularity.Regular, stripNum + globalChannelOffset, singleSwitch));

                // The select test passes 1 as its last argument, where the side display tests
                // below pass 2.
                container.ReduceRegistry(new BuilderSetAspectToken("ChanTile.TestSelectSwitchFunction", AssignerRegularity.Regular, stripNum + globalChannelOffset, 0, 1));
                container.ReduceRegistry(new TreeNodeContextAspectToken("ChanTile.TestEncoderFunction", AssignerRegularity.Regular, stripNum + globalChannelOffset, 0));
                // The fader test gets the FreeActivator of the comp, gate and signal meter classes
                // in that order, the reverse of the order the meters are created.
                container.ReduceRegistry(new ComponentSiteAspectToken("ChanTile.TestFaderFunction", AssignerRegularity.Regular, stripNum + globalChannelOffset, 0, ClientScopeAspectToken.FreeActivator, ResourceSetAspectToken.FreeActivator, AddinLoaderAspectToken.FreeActivator));
            }


            for (int globalSwitch = 0; globalSwitch < 7 + 1; ++globalSwitch)
                container.ReduceRegistry(new ClientSettingsAspectToken("ChanTile.TestSidePushSwitchFunction", AssignerRegularity.Irregular, stripChannelOffset, globalSwitch));

            for (int globalDisplay = 0; globalDisplay < 7; ++globalDisplay)
                container.ReduceRegistry(new BuilderSetAspectToken("ChanTile.TestSideDisplaySwitchFunction", AssignerRegularity.Irregular, stripChannelOffset, globalDisplay, 2));

        }

    }


    /// <summary>
    /// Becomes the AssignerOutputHandler of one FormTypeAspectToken and sets its colours from
    /// validity and LED values, redrawing the last value when SortOptions changes or the static
    /// versionHeader event fires.
    /// </summary>
    public class ProcessResolverAspectToken : TextFileTypeAspectToken
    {
        /// <summary>
        /// activeFont makes lastMessage and variableList start true; sessionCache makes activeUrl
        /// and namesInitialized start true; queryID, zero and the default, sets neither.
        /// </summary>
        [System.Flags]
        public enum FunctionLoaderAspectToken
        {
            queryID = 0,
            activeFont = 1,
            sessionCache = 2
        }

        private FormTypeAspectToken sessionPosition;
        /// <summary>
        /// Last LedValueEventArgs accepted by SearchTreeNode; it is null until one arrives and
        /// ConnectOutline resets it to null, so redraws do nothing in between.
        /// </summary>
        private ValueEventArgs currentData = null;
        private LedColourType idDisposed;
        /// <summary>
        /// lastMessage and activeUrl keep the construction flags so the setters can restore the
        /// working fields from them.
        /// </summary>
        readonly private bool lastMessage;
        readonly private bool activeUrl;
        private bool namesInitialized;
        /// <summary>
        /// When true, invalid or flashing input turns the target off, and an Off alt colour is
        /// shown as Off rather than as userDataHeader.
        /// </summary>
        private bool variableList;
        /// <summary>
        /// Raising this forces the off path and lets colour updates through; lowering it restores
        /// the defaults chosen at construction.
        /// </summary>
        private bool variableEnabled;  // Used to force buttons off even in BooleanState, so FeedbackHandlers show their actual state as on or off internally
        private bool addressLength;
        /// <summary>
        /// Starts Invalid, so values before the first ConnectOutline switch the target off.
        /// </summary>
        private OutputValidity parentWrapper = OutputValidity.Invalid;

        public bool SortOptions
        {
            get { return addressLength; }
            set
            {
                addressLength = value;
                // True if either this option or the construction flag is set; with the option
                // false and the activeFont flag given, it stays true.
                variableList = value || lastMessage;
                // Redraws the stored value so the change shows at once.
                if (currentData != null)
                    SearchTreeNode(currentData);
            }
        }

        public bool DeleteStub
        {
            get { return variableEnabled; }
            set
            {
                variableEnabled = value;
                // Unlike SortOptions, this setter does not redraw currentData; the new state takes
                // effect with the next value or redraw.
                if (value)
                {
                    variableList = true;
                    namesInitialized = false;
                }
                else
                {
                    variableList = lastMessage;
                    namesInitialized = activeUrl;
                }
            }
        }


        public ProcessResolverAspectToken(FormTypeAspectToken queryID, FunctionLoaderAspectToken activeFont = FunctionLoaderAspectToken.queryID)
        {
            // Chained assignment stores each flag twice: once in the readonly copy and once in the
            // field the setters change.
            lastMessage = variableList = activeFont.HasFlag(FunctionLoaderAspectToken.activeFont);
            activeUrl = namesInitialized = activeFont.HasFlag(FunctionLoaderAspectToken.sessionCache);
            sessionPosition = queryID;
            queryID.AssignerOutputHandler = this;
            // Any raise of versionHeader redraws the stored value through SortToolbar, which
            // ignores the sender and arguments.
            BuilderSettingsAspectToken.versionHeader += SortToolbar;
        }

        void SortToolbar(object queryID, System.EventArgs activeFont)
        {
            if (currentData != null)
                SearchTreeNode(currentData);
        }

        /// <summary>
        /// The explicit interface method only forwards to the public ConnectOutline.
        /// </summary>
        void TextFileTypeAspectToken.RebuildDomain(PrepareEventArgs queryID) { ConnectOutline(queryID); }
        public void ConnectOutline(PrepareEventArgs queryID)
        {
            // Null is ignored and leaves validity, colour and currentData unchanged.
            if (queryID == null)
                return;
            var target = sessionPosition;
            parentWrapper = queryID.OutputValid;
            idDisposed = queryID.BaseColour;
            // Invalid output, or variableList set, switches the target off at once; valid output
            // leaves its look to the next value.
            if (parentWrapper != OutputValidity.Valid || variableList)
            {
                target.JoinSymbol = 0;
                target.ToggleControl = PartitionSiteAspectToken.ReduceSelection(LedColourType.Off);
            }
            // Drops the stored value so a later redraw cannot reapply a value from before this
            // call.
            currentData = null;
        }

        void TextFileTypeAspectToken.SaveDisk(ValueEventArgs queryID) { SearchTreeNode(queryID); }
        public void SearchTreeNode(ValueEventArgs queryID)
        {
            // Values that are not LedValueEventArgs are ignored and do not replace currentData.
            var switchValue = queryID as LedValueEventArgs;
            if (switchValue == null)
                return;
            currentData = queryID;
            var target = sessionPosition;
            // Valid, non-flashing values get colours; Flash or invalid output takes the else
            // branch.
            if (parentWrapper == OutputValidity.Valid && switchValue.LedStatus != LedStatus.Flash)
            {
                // With namesInitialized true, such values change nothing on the target.
                if (!namesInitialized)
                {
                    // Main and base both Off give Yellow; any other pair, such as main Off with a
                    // non-Off base, is resolved by GetDisplayColour.
                    LedColourType displayColour = (switchValue.MainColour == LedColourType.Off && idDisposed == LedColourType.Off) ?
                        LedColourType.Yellow :
                        PRIRORA.DisplayUtils.LedColour.GetDisplayColour(switchValue.MainColour, idDisposed);
                    target.ToggleControl = PartitionSiteAspectToken.ReduceSelection(displayColour);
                    // An Off alt colour becomes userDataHeader unless variableList is set, in
                    // which case Off itself is shown.
                    if (switchValue.AltColour == LedColourType.Off && ! variableList)
                        target.AttachPage = BuilderSettingsAspectToken.userDataHeader;
                    else
                        target.AttachPage = PartitionSiteAspectToken.ReduceSelection(switchValue.AltColour);

                    // The LED status is passed on only after both colours are set.
                    target.AttachRegistry(switchValue.LedStatus);
                }
            }
            else
            {
                // Invalid output or variableList gives off; a valid flashing value with
                // variableList false gives userDataHeader with JoinSymbol 1.
                if (parentWrapper != OutputValidity.Valid || variableList)
                {
                    target.JoinSymbol = 0;
                    target.ToggleControl = PartitionSiteAspectToken.ReduceSelection(LedColourType.Off);
                }
                else
                {
                    target.ToggleControl = BuilderSettingsAspectToken.userDataHeader;
                    target.JoinSymbol = 1;
                }
            }
        }
    }


    /// <summary>
    /// Turns a number into a new switch event on each call: positive gives On, zero or negative
    /// gives Off; Prepare and Display do nothing.
    /// </summary>
    public class ActivityTreeAspectToken : DialogSettingsAspectToken
    {

        public ActivityTreeAspectToken(string queryID, AssignerRegularity activeFont, int sessionCache, int uriHandle, AspectDesignerAspectToken pathCache)
            : base(queryID, activeFont, sessionCache, uriHandle, pathCache) { }

        public override void Prepare(PrepareEventArgs e)
        {
        }

        public override void SearchTeltanex(int queryID)
        {
            if (queryID > 0)
                Send(new SwitchValueEventArgs(SwitchEventType.On));
            else
                Send(new SwitchValueEventArgs(SwitchEventType.Off));
        }

        public override void Display(ValueEventArgs e)
        {
        }
    }

    /// <summary>
    /// Serves encoder touch: positive input sends Event then On, zero or negative sends Off;
    /// Prepare and Display do nothing.
    /// </summary>
    public class ViewHelperAspectToken : DialogSettingsAspectToken
    {
        public ViewHelperAspectToken(string queryID, AssignerRegularity activeFont, int sessionCache, int uriHandle, AspectDesignerAspectToken pathCache)
            : base(queryID, activeFont, sessionCache, uriHandle, pathCache) { }

        /// <summary>
        /// The three event objects are static, so every instance sends the same objects.
        /// </summary>
        static readonly SwitchValueEventArgs rootSession = new SwitchValueEventArgs(SwitchEventType.Event);
        static readonly SwitchValueEventArgs filterHeader = new SwitchValueEventArgs(SwitchEventType.On);
        static readonly SwitchValueEventArgs childValues = new SwitchValueEventArgs(SwitchEventType.Off);

        public override void Prepare(PrepareEventArgs e)
        {
        }

        public override void SearchTeltanex(int queryID)
        {
            if (queryID > 0)
            {
                Send(rootSession);
                Send(filterHeader);
            }
            else
            {
                Send(childValues);
            }
        }

        public override void Display(ValueEventArgs e)
        {
        }
    }

    /// <summary>
    /// Serves fader touch: sends one new On for positive input and Off for zero or negative, with
    /// Prepare and Display empty.
    /// </summary>
    public class SelectionHelperAspectToken : DialogSettingsAspectToken
    {
        public SelectionHelperAspectToken(string queryID, AssignerRegularity activeFont, int sessionCache, int uriHandle, AspectDesignerAspectToken pathCache)
            : base(queryID, activeFont, sessionCache, uriHandle, pathCache) { }

        public override void Prepare(PrepareEventArgs e)
        {
        }

        public override void SearchTeltanex(int queryID)
        {
            Send
            (
                new SwitchValueEventArgs
                (
                    queryID > 0
                        ? SwitchEventType.On
                        : SwitchEventType.Off
                )
            );
        }

        public override void Display(ValueEventArgs e)
        {
        }
    }
}
