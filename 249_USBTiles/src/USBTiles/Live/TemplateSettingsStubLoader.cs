/*
 * Builds a channel tile's control layout for one bay, creates its typed value arguments, and
 * queues its self-test objects. The constructor turns the bay number into a strip offset, so strip
 * numbers are unique across bays. It then creates the per-strip switches, labels, meters, encoders
 * and faders, followed by the side controls and flags. Each control is bound by index to hardware
 * arrays inherited from the base class. NavigateDomain fills strip and bay information into
 * ChanTileValueEventArgs using the same offset formula. NavigateView, called last by the
 * constructor, hands one test object per switch, encoder and fader to the NetworkInfoStubLoader
 * singleton.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System.Collections.Generic;
using System.Diagnostics;

using System.Runtime.CompilerServices;

namespace USBTiles.Live
{
    /// <summary>
    /// Three places compute the first strip number as (bay minus the lowest BAY value) times 12
    /// plus 1: the constructor, NavigateDomain and NavigateView. Keep them in step so the built
    /// controls, the value arguments and the tests agree.
    /// </summary>
    public class TemplateSettingsStubLoader : PartitionEventArgsStubLoader
    {
        /// <summary>
        /// Inside the constructor this name is hidden by the int parameter of the same name, which
        /// holds the bay number. NavigateDomain has no such parameter, so there it refers to this
        /// trace source.
        /// </summary>
        private static readonly SeverityTraceSource parentVersion = new SeverityTraceSource("ChanTile", true);
        public const int filterHandle = 1;

        /// <summary>
        /// Besides the strip count, 12 is the stride of the strip offset and the first
        /// variableAvailable index after the per-strip entries 0 to 11.
        /// </summary>
        private const int valuesInstance = 12;  //number of faders and strips per channel tile
        private const int userDataToken = 7;
        private const int rootVariable = 8;
        private const int fontSet = 15;       //number of non-strip controls at bay level
        private const int namesCount = 7;     //number of controls at side level
        private const int fontCollection = 5;     //number of bank switch controls per side
        private const int previousCaption = 48;
        private const int sessionEnabled = 160;
        private const int previousTimer = 125;

        /// <summary>
        /// The parameter parentVersion is the bay number. It is passed as the BAY index to the side
        /// controls and to NavigateView.
        /// </summary>
        public TemplateSettingsStubLoader(int urlList, ConditionTypeStubLoader cancelInitialized, int parentVersion) : base(urlList, TileType.ChannelTile, cancelInitialized, 0.8, 1.0, 0.88)
        {
            // These calls run before any inherited array is read below. The highest indexes used
            // later are 123 for activeVariable, 158 for urlInitialized, 18 for variableAvailable
            // and 43 for childCategory.
            UpdateServer(previousCaption);
            ViewClient(sessionEnabled);
            UncheckIcon(valuesInstance + 7);    //19
            ConnectPlugin(previousTimer);
            ReplaceDatabase(valuesInstance);
            CloseDirectory(valuesInstance, 0);

            // Example: for the bay one above the minimum, relativeBay is 1 and stripOffset is 13,
            // so this tile's strips are numbered 13 to 24.
            int relativeBay = parentVersion - AssignerRegularityHelper.Min(AssignerRegularity.BAY);
            int stripOffset = relativeBay * valuesInstance + 1;


            // Entry 12 is the first display entry past the per-strip entries 0 to 11. This one
            // object is shared by every strip label and by every encoder position built below.
            DeploymentFactoryStubLoader darkSrcLoader = new DeploymentFactoryStubLoader(this, "ChanTile.Side.Menu.BitmapDisplay", AssignerRegularity.BAY, parentVersion, 0, (AddinTokenStubLoader)variableAvailable[12], true);

            // Build topleftfpswitches
            int stdPortNum = 0;
            // The seven switch loops below share a stride of 8 per strip. Strip i uses
            // activeVariable[8i + k] with k from 0 to 6, and urlInitialized[8i + k] with k taken
            // from 0, 2, 3, 4, 5, 6 and 7.
            int cmdSetIndex = 0;
            for (int instanceGraphics = 0; instanceGraphics < valuesInstance; instanceGraphics++)
            {
                // The object is not stored here and receives this tile as its first argument.
                // Labels, by contrast, are passed to SortWindow.
                new BuilderTokenStubLoader(this, "ChanTile.Strip.TopLeftFPSwitch", AssignerRegularity.COMPONENT, instanceGraphics + stripOffset, 0, activeVariable[stdPortNum], urlInitialized[cmdSetIndex], BuilderTokenStubLoader.FunctionStubLoader.Fader, 0, BuilderTokenStubLoader.NetworkContextStubLoader.Standard, null);
                SortWindow(new EmulatorTableStubLoader("ChanTile.Strip.TopLeftFPSwitch.Label", AssignerRegularity.COMPONENT, instanceGraphics + stripOffset, 0, darkSrcLoader, EmulatorTableStubLoader.StoreTypeStubLoader.LeftTop));
                stdPortNum += 8;
                cmdSetIndex += 8;
            }

            // Build bottomleftfpswitches
            stdPortNum = 1;
            // Here the activeVariable index starts at 1 but the urlInitialized index starts at 2.
            // Strip 0 therefore uses activeVariable[1] and urlInitialized[2].
            cmdSetIndex = 2;
            for (int i = 0; i < valuesInstance; i++)
            {
                new BuilderTokenStubLoader(this, "ChanTile.Strip.BottomLeftFPSwitch", AssignerRegularity.COMPONENT, i + stripOffset, 0, activeVariable[stdPortNum], urlInitialized[cmdSetIndex], BuilderTokenStubLoader.FunctionStubLoader.Fader, 0, BuilderTokenStubLoader.NetworkContextStubLoader.Standard, null);
                SortWindow(new EmulatorTableStubLoader("ChanTile.Strip.BottomLeftFPSwitch.Label", AssignerRegularity.COMPONENT, i + stripOffset, 0, darkSrcLoader, EmulatorTableStubLoader.StoreTypeStubLoader.LeftBottom));
                stdPortNum += 8;
                cmdSetIndex += 8;
            }

            // Build bottomrightfpswitches
            stdPortNum = 2;
            cmdSetIndex = 3;
            for (int i = 0; i < valuesInstance; i++)
            {
                new BuilderTokenStubLoader(this, "ChanTile.Strip.BottomRightFPSwitch", AssignerRegularity.COMPONENT, i + stripOffset, 0, activeVariable[stdPortNum], urlInitialized[cmdSetIndex], BuilderTokenStubLoader.FunctionStubLoader.Fader, 0, BuilderTokenStubLoader.NetworkContextStubLoader.Standard, null);
                SortWindow(new EmulatorTableStubLoader("ChanTile.Strip.BottomRightFPSwitch.Label", AssignerRegularity.COMPONENT, i + stripOffset, 0, darkSrcLoader, EmulatorTableStubLoader.StoreTypeStubLoader.RightBottom));
                stdPortNum += 8;
                cmdSetIndex += 8;
            }

            // Build fplabels
            for (int i = 0; i < valuesInstance; i++)
            {
                // Labels take no hardware index, only the shared bay-level display object.
                SortWindow(new AssistantStreamStubLoader("ChanTile.Strip.FPLabel", AssignerRegularity.COMPONENT, i + stripOffset, 0, darkSrcLoader));
            }
            // Build select switches
            stdPortNum = 3;
            cmdSetIndex = 4;
            for (int i = 0; i < valuesInstance; i++)
            {
                new BuilderTokenStubLoader(this, "ChanTile.Strip.SelectSwitch", AssignerRegularity.COMPONENT, i + stripOffset, 0, activeVariable[stdPortNum], urlInitialized[cmdSetIndex], BuilderTokenStubLoader.FunctionStubLoader.Fader, 0, BuilderTokenStubLoader.NetworkContextStubLoader.Standard, null);
                stdPortNum += 8;
                cmdSetIndex += 8;

            }

            // Build solo switches
            stdPortNum = 4;
            cmdSetIndex = 5;
            for (int i = 0; i < valuesInstance; i++)
            {
                new BuilderTokenStubLoader(this, "ChanTile.Strip.SoloSwitch", AssignerRegularity.COMPONENT, i + stripOffset, 0, activeVariable[stdPortNum], urlInitialized[cmdSetIndex], BuilderTokenStubLoader.FunctionStubLoader.Fader, 0, BuilderTokenStubLoader.NetworkContextStubLoader.Standard, null);
                stdPortNum += 8;
                cmdSetIndex += 8;

            }

            // Build q switches
            stdPortNum = 5;
            cmdSetIndex = 6;
            for (int i = 0; i < valuesInstance; i++)
            {
                // Unlike the other strip switches, the Q switch uses the Computation function.
                new BuilderTokenStubLoader(this, "ChanTile.Strip.QSwitch", AssignerRegularity.COMPONENT, i + stripOffset, 0, activeVariable[stdPortNum], urlInitialized[cmdSetIndex], BuilderTokenStubLoader.FunctionStubLoader.Computation, 0, BuilderTokenStubLoader.NetworkContextStubLoader.Standard, null);
                stdPortNum += 8;
                cmdSetIndex += 8;

            }

            // Build mute switches
            stdPortNum = 6;
            cmdSetIndex = 7;
            for (int i = 0; i < valuesInstance; i++)
            {
                // For the last strip (i = 11) this reads activeVariable[94] and
                // urlInitialized[95]. That is the top of the interleaved block, below the side
                // controls that start at 96.
                new BuilderTokenStubLoader(this, "ChanTile.Strip.MuteSwitch", AssignerRegularity.COMPONENT, i + stripOffset, 0, activeVariable[stdPortNum], urlInitialized[cmdSetIndex], BuilderTokenStubLoader.FunctionStubLoader.Fader, 0, BuilderTokenStubLoader.NetworkContextStubLoader.Standard, null);
                stdPortNum += 8;
                cmdSetIndex += 8;

            }

            // Build meters
            ConditionSerializerStubLoader[] darkLib = new ConditionSerializerStubLoader[valuesInstance];
            ConnectionConverterStubLoader[] windowColorSrc = new ConnectionConverterStubLoader[valuesInstance];
            for (int instanceGraphics = 0; instanceGraphics < valuesInstance; instanceGraphics++)
            {
                darkLib[instanceGraphics] = new BookmarkFactoryStubLoader(this, "ChanTile.Strip.BitmapDisplay", AssignerRegularity.COMPONENT, instanceGraphics + stripOffset, 0, parentVersion, variableAvailable[instanceGraphics]);
                // The value returned for each meter is kept so that the matching encoder position
                // can take it alongside the shared display.
                windowColorSrc[instanceGraphics] = darkLib[instanceGraphics].CloseEmulator();
            }

            // Build encoders
            stdPortNum = 112;
            // Encoder switches use activeVariable 112 to 123 and encoder positions use
            // urlInitialized 147 to 158. Both indexes advance by post-increment, one step per
            // strip.
            cmdSetIndex = 147;
            for (int instanceGraphics = 0; instanceGraphics < valuesInstance; instanceGraphics++)
            {
                // Encoder switches get null in place of a urlInitialized entry.
                new BuilderTokenStubLoader(this, "ChanTile.Strip.Encoder.Switch", AssignerRegularity.COMPONENT, instanceGraphics + stripOffset ,0, activeVariable[stdPortNum++], null, BuilderTokenStubLoader.FunctionStubLoader.Fader, 0, BuilderTokenStubLoader.NetworkContextStubLoader.Standard, null);
                SymbolTokenStubLoader topEncoderController;
                // The position object is assigned inside the call so that the touch control on the
                // next line can take it.
                SortWindow(topEncoderController = new SymbolTokenStubLoader("ChanTile.Strip.Encoder.Position", AssignerRegularity.COMPONENT, instanceGraphics + stripOffset , 0, captionDisposed[instanceGraphics], urlInitialized[cmdSetIndex++], new ConnectionConverterStubLoader[] { darkSrcLoader, windowColorSrc[instanceGraphics] }));
                SortWindow(new MenuItemSetStubLoader("ChanTile.Strip.Encoder.Touch", AssignerRegularity.COMPONENT, instanceGraphics + stripOffset, 0, nextUri[instanceGraphics], topEncoderController));
            }

            // Build faders
            cmdSetIndex = 128;
            for (int portNum = 0; portNum < valuesInstance; portNum++)
            {
                SortWindow(new StoreOptionsStubLoader("ChanTile.Strip.Fader.Touch", AssignerRegularity.COMPONENT, portNum + stripOffset, 0, categoryAvailable[portNum]));
                SortWindow(new PaneInfoStubLoader("ChanTile.Strip.Fader.Position", AssignerRegularity.COMPONENT, portNum + stripOffset, 0, managerSet[portNum], new List<DomainStreamStubLoader> { urlInitialized[cmdSetIndex++] }, new List<ConnectionConverterStubLoader> { darkLib[portNum] }));
            }
            
            // Build signal meters
            int meterInstanceGraphics = 0;
            // Signal meters take childCategory 0 to 11 with the flag false. The index keeps
            // counting across the three meter loops rather than restarting.
            for (int instanceGraphics = 0; instanceGraphics < valuesInstance; instanceGraphics++)
            {
                DomainTokenStubLoader signalMeter = new DockingPaneInfoStubLoader("ChanTile.Strip.Meter.Signal", AssignerRegularity.COMPONENT, instanceGraphics + stripOffset, 0, childId, new LineFactoryStubLoader(childId.cancelInitialized, false, childCategory[meterInstanceGraphics++]));
                SortWindow(signalMeter);                
            }
                
            // After the signal loop the index is 12, so this skips entries 12 to 15. Gate meters
            // then use 16 to 27.
            meterInstanceGraphics += 4;
                
            // Build gate meters
            for (int instanceGraphics = 0; instanceGraphics < valuesInstance; instanceGraphics++)
            {
                // Gate and compressor meters pass true where signal meters pass false.
                DomainTokenStubLoader gateMeter = new DialogStackStubLoader("ChanTile.Strip.Meter.Gate", AssignerRegularity.COMPONENT, instanceGraphics + stripOffset, 0, rootWrapper, new LineFactoryStubLoader(rootWrapper.cancelInitialized, true, childCategory[meterInstanceGraphics++]));
                SortWindow(gateMeter);
            }
            
            // The index goes from 28 to 32, so compressor meters use childCategory 32 to 43. Each
            // meter kind thus sits in a block of 16 entries.
            meterInstanceGraphics += 4;

            // Build compressor comp meters
            for (int instanceGraphics = 0; instanceGraphics < valuesInstance; instanceGraphics++)
            {
                DomainTokenStubLoader compMeter = new AspectDictionaryStubLoader("ChanTile.Strip.Meter.Comp", AssignerRegularity.COMPONENT, instanceGraphics + stripOffset, 0, nextWrapper, new LineFactoryStubLoader(nextWrapper.cancelInitialized, true, childCategory[meterInstanceGraphics++]));
                SortWindow(compMeter);
            }

            //Build side-level controls
            stdPortNum = 96;
            // The ten side switches below take activeVariable and urlInitialized 96 to 105 in the
            // order written. Reordering them changes which hardware entry each name is bound to.
            cmdSetIndex = 96;
            new BuilderTokenStubLoader(this, "ChanTile.Side.AssignableModeUpSwitch", AssignerRegularity.BAY, parentVersion, 0, activeVariable[stdPortNum++], urlInitialized[cmdSetIndex++], BuilderTokenStubLoader.FunctionStubLoader.Computation, 0, BuilderTokenStubLoader.NetworkContextStubLoader.Standard, null);
            new BuilderTokenStubLoader(this, "ChanTile.Side.AssignableModeDownSwitch", AssignerRegularity.BAY, parentVersion, 0, activeVariable[stdPortNum++], urlInitialized[cmdSetIndex++], BuilderTokenStubLoader.FunctionStubLoader.Computation, 0, BuilderTokenStubLoader.NetworkContextStubLoader.Standard, null);
            new BuilderTokenStubLoader(this, "ChanTile.Side.MenuSwitch", AssignerRegularity.BAY, parentVersion, 0, activeVariable[stdPortNum++], urlInitialized[cmdSetIndex++], BuilderTokenStubLoader.FunctionStubLoader.Fader, 0, BuilderTokenStubLoader.NetworkContextStubLoader.Standard, null);
            new BuilderTokenStubLoader(this, "ChanTile.Side.EnterSwitch", AssignerRegularity.BAY, parentVersion, 0, activeVariable[stdPortNum++], urlInitialized[cmdSetIndex++], BuilderTokenStubLoader.FunctionStubLoader.Fader, 0, BuilderTokenStubLoader.NetworkContextStubLoader.Standard, null);
            new BuilderTokenStubLoader(this, "ChanTile.Side.UserSwitch", AssignerRegularity.BAY, parentVersion, 0, activeVariable[stdPortNum++], urlInitialized[cmdSetIndex++], BuilderTokenStubLoader.FunctionStubLoader.Fader, 0, BuilderTokenStubLoader.NetworkContextStubLoader.Standard, null);
            new BuilderTokenStubLoader(this, "ChanTile.Side.FlipSwitch", AssignerRegularity.BAY, parentVersion, 0, activeVariable[stdPortNum++], urlInitialized[cmdSetIndex++], BuilderTokenStubLoader.FunctionStubLoader.Computation, 0, BuilderTokenStubLoader.NetworkContextStubLoader.Standard, null);
            new BuilderTokenStubLoader(this, "ChanTile.Side.LayerUpSwitch", AssignerRegularity.BAY, parentVersion, 0, activeVariable[stdPortNum++], urlInitialized[cmdSetIndex++], BuilderTokenStubLoader.FunctionStubLoader.Fader, 0, BuilderTokenStubLoader.NetworkContextStubLoader.Standard, null);
            new BuilderTokenStubLoader(this, "ChanTile.Side.LayerDownSwitch", AssignerRegularity.BAY, parentVersion, 0, activeVariable[stdPortNum++], urlInitialized[cmdSetIndex++], BuilderTokenStubLoader.FunctionStubLoader.Fader, 0, BuilderTokenStubLoader.NetworkContextStubLoader.Standard, null);
            new BuilderTokenStubLoader(this, "ChanTile.Side.ScreenSwitch", AssignerRegularity.BAY, parentVersion, 0, activeVariable[stdPortNum++], urlInitialized[cmdSetIndex++], BuilderTokenStubLoader.FunctionStubLoader.Computation, 0, BuilderTokenStubLoader.NetworkContextStubLoader.Standard, null);
            new BuilderTokenStubLoader(this, "ChanTile.Side.SwapSwitch", AssignerRegularity.BAY, parentVersion, 0, activeVariable[stdPortNum++], urlInitialized[cmdSetIndex++], BuilderTokenStubLoader.FunctionStubLoader.Computation, 0, BuilderTokenStubLoader.NetworkContextStubLoader.Standard, null);

            // Build side-level switches
            for (int instanceGraphics = 1; instanceGraphics <= 5; instanceGraphics++)
            {

                // The five call switches continue at index 106 to 110. Each takes its 1-based
                // number as the fourth argument, where the other side switches pass 0.
                new BuilderTokenStubLoader(this, "ChanTile.Side.CallSwitch", AssignerRegularity.BAY, parentVersion, instanceGraphics, activeVariable[stdPortNum++], urlInitialized[cmdSetIndex++], BuilderTokenStubLoader.FunctionStubLoader.Computation, 0, BuilderTokenStubLoader.NetworkContextStubLoader.Standard, null);
            }

            // build side-level fp fader labels
            cmdSetIndex = 140;
            // The meter counter is reused here as a variableAvailable index. It starts at 13, just
            // past the entry 12 that darkSrcLoader took.
            meterInstanceGraphics = valuesInstance + 1;
            // Flags read urlInitialized from 140. Menu takes 140 and Layer takes 141, and the five
            // bank flags then take 142 to 146.
            SortWindow(new ActivityOptionsStubLoader("ChanTile.Side.Menu.Flag", AssignerRegularity.BAY, parentVersion, 0, urlInitialized[cmdSetIndex++], 0));
            SortWindow(new ActivityOptionsStubLoader("ChanTile.Side.Layer.Flag", AssignerRegularity.BAY, parentVersion, 0, urlInitialized[cmdSetIndex++], 0));
            SortWindow(new ConditionEventArgsStubLoader("ChanTile.Side.Layer.BitmapDisplay", AssignerRegularity.BAY, parentVersion, 0, (AddinTokenStubLoader)variableAvailable[meterInstanceGraphics++]));

            for (int instanceGraphics = 1; instanceGraphics <= 5; instanceGraphics++)
            {

                SortWindow(new ActivityOptionsStubLoader("ChanTile.Side.Bank.Flag", AssignerRegularity.BAY, parentVersion, instanceGraphics, urlInitialized[cmdSetIndex++], 0));
                // Bank displays read variableAvailable 14 to 18. Bank n thus pairs
                // urlInitialized[141 + n] with variableAvailable[13 + n].
                SortWindow(new SymbolAttributeStubLoader("ChanTile.Side.Bank.BitmapDisplay", AssignerRegularity.BAY, parentVersion, instanceGraphics, (AddinTokenStubLoader)variableAvailable[meterInstanceGraphics++]));
            }

            // Runs only after every control has been created, and uses the same bay number.
            NavigateView(parentVersion);
        }

        /// <summary>
        /// Supplies the channel-tile subtype so that NavigateDomain's cast can succeed.
        /// </summary>
        protected override TileValueEventArgs SelectDirectory()
        {
            return new ChanTileValueEventArgs();
        }

        protected override void NavigateDomain(PRIRORA.NetworkTypes.TileValueEventArgs urlList)
        {
            // Base fields are filled first. The channel-tile fields are added only when the
            // argument is a ChanTileValueEventArgs; any other type returns after the base call.
            base.NavigateDomain(urlList);

            ChanTileValueEventArgs ctLoader = urlList as ChanTileValueEventArgs;
            if (ctLoader != null)
            {
                // The bay is looked up from the tile ID rather than taken from the constructor
                // argument, and may be missing.
                int? accessRestriction = PRIRORA.RalneRen.ConsoleHardwareConfiguration.ConsoleHardwareConfigStore.GetBayRegularFromTileId(BatchBuildRegistry);
                if (accessRestriction.HasValue)
                {
                    ctLoader.BayRegular = accessRestriction.Value;
                    int relativeBay = accessRestriction.Value - AssignerRegularityHelper.Min(AssignerRegularity.BAY);
                    ctLoader.NumStrips = valuesInstance;
                    // This uses the same formula as the constructor, so StripOffset matches the
                    // strip numbers the controls were built with.
                    ctLoader.StripOffset = relativeBay * valuesInstance + 1;
                }
                else
                {
                    // When the lookup fails, BayRegular, NumStrips and StripOffset are left as
                    // they were. The error trace prints the tile ID as four hex digits.
                    parentVersion.TraceEvent(TraceEventType.Error, 0, "FillTileValueEventArgs: Failed to fill in info as cannot find bay regular for tile ID 0x{0:x4}", BatchBuildRegistry);
                }
            }
        }

        /// <summary>
        /// Takes the bay number and queues 123 test objects: 9 per strip for 12 strips, plus 15
        /// side tests.
        /// </summary>
        private void NavigateView(int urlList)
        {
            int relativeNavigate = urlList - AssignerRegularityHelper.Min(AssignerRegularity.BAY);
            int variableStripOffset = relativeNavigate * valuesInstance + 1;

            // Every test object goes to this one shared instance.
            NetworkInfoStubLoader instanceRunner = Singleton<NetworkInfoStubLoader>.Instance;

            // Here stripOffset is the strip's index within the tile, 0 to 11. The real offset is
            // variableStripOffset, so strip 0 of a tile starting at 13 is tested as strip 13.
            for (int stripOffset = 0; stripOffset < valuesInstance; stripOffset++)
            {
                // test fast switches (ChanTile.TestPushSwitchFunction)
                for (int funcListCount = 0; funcListCount < 6; funcListCount++)
                {
                    // Six push-switch tests per strip, with function indexes 0 to 5.
                    instanceRunner.ViewImageAndTestStream(new QueueStackStubLoader("ChanTile.TestPushSwitchFunction", AssignerRegularity.COMPONENT, stripOffset + variableStripOffset, funcListCount));
                }

                // test slow switches (ChanTile.TestSelectSwitchFunction)
                instanceRunner.ViewImageAndTestStream(new MenuStubLoader("ChanTile.TestSelectSwitchFunction", AssignerRegularity.COMPONENT, stripOffset + variableStripOffset, 0, 1));

                // test encoders (ChanTile.TestEncoderFunction)
                instanceRunner.ViewImageAndTestStream(new VectorDesignerStubLoader("ChanTile.TestEncoderFunction", AssignerRegularity.COMPONENT, stripOffset + variableStripOffset, 0));

                // test faders (ChanTile.TestFaderFunction)
                instanceRunner.ViewImageAndTestStream(new DatabaseManagerStubLoader("ChanTile.TestFaderFunction", AssignerRegularity.COMPONENT, stripOffset + variableStripOffset, 0, outputInstance));
            }

            // test side fast switches (ChanTile.TestSidePushSwitchFunction)
            for (int funcIndex = 0; funcIndex < 8; funcIndex++)
            {
                // Side tests are keyed by the bay number at BAY level rather than by strip. Eight
                // push tests use indexes 0 to 7.
                instanceRunner.ViewImageAndTestStream(new QueueStackStubLoader("ChanTile.TestSidePushSwitchFunction", AssignerRegularity.BAY, urlList, funcIndex));
            }

            // test side slow switches (ChanTile.TestSideDisplaySwitchFunction)
            for (int funcIndex = 0; funcIndex < 7; funcIndex++)
            {
                // Seven display-switch tests use indexes 0 to 6 and pass 2 as the last argument,
                // where the strip select test passes 1.
                instanceRunner.ViewImageAndTestStream(new MenuStubLoader("ChanTile.TestSideDisplaySwitchFunction", AssignerRegularity.BAY, urlList, funcIndex, 2));
            }
        }
    }
}
