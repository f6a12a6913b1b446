/*
 * The constructor binds this tile's named surface functions to numbered slots in base-class
 * arrays. Switches go to syncObjectDisposed, LEDs to namesDisposed, and encoder, fader and meter
 * data to other arrays. Each group of switches first sets switchIndex and ledIndex to a fixed
 * base, so a slot comes from that base and not from the order of the groups. Encoders, faders,
 * meters and the bitmap display are passed to LoadStream, and test functions go to a singleton
 * registry last. Console tiles also get power-supply status inputs linked through the Assigner,
 * and UpdatePath writes the query id only to firstHandler element 2. A second class takes
 * modal-dialog display calls and passes Display and Hide on to the BuilderSettingsAspectToken
 * singleton.
 */
using System;
using System.Linq;
using System.Text;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using USBUtils;
using Project;
using Project.Interfaces;
namespace USBTiles
{
    /// <summary>
    /// class of USB Tiles
    /// </summary>
    public class ComponentStackAspectToken : TemplateInfoAspectToken
    {
        #region constants
        /// <summary>
        /// number of soft switches in tile
        /// </summary>
        public const int activeNames = 2;
        public const int fontCache = 4;
        /// <summary>
        /// number of Encoders per tile
        /// </summary>
        const int encodersPerTile = 4;
        /// <summary>
        /// number of faders per tile
        /// </summary>
        const int fadersPerTile = 2;
        /// <summary>
        /// number of buttons per tile
        /// </summary>
        const int buttonsPerTile = 52;
        /// <summary>
        /// number of ancillary soft switch buttons
        /// </summary>
        const int ancillarySoftSwitches = 2;
        /// <summary>
        /// first switch index of the encoder push switches
        /// </summary>
        const int encoderSwitchBase = 57;
        /// <summary>
        /// number of each type of card per encoder
        /// </summary>
        const int cardsPerEncoder = 2;
        /// <summary>
        /// number of bargraph functions
        /// </summary>
        const int bargraphFunctions = 1;
        /// <summary>
        /// first switch index of the solo output select switches
        /// </summary>
        const int outputSelectBase = 34;
        /// <summary>
        /// number of menu switches per tile
        /// </summary>
        const int menuSwitches = 12;
        /// <summary>
        /// number of mute user switches per tile
        /// </summary>
        const int muteUserSwitches = 10;
        /// <summary>
        /// number of metermaps per "other" meter (main/focus meters)
        /// </summary>
        const int otherMeterMaps = 2;
        /// <summary>
        /// number of metermaps per Talkback or Solo monitor meter
        /// </summary>
        const int monitorMeterMaps = 2;
        /// <summary>
        /// max number of meters total
        /// </summary>
        const int maxMeters = 3;
        /// <summary>
        /// subsystem # for any test tiles
        /// </summary>
        const int testSubsystem = 1;
        #endregion constants

        #region constructor
        /// <summary>
        /// Common constructor
        /// </summary>
        /// <param name="queryID">Display to which we attach</param>
        /// <param name="activeFont">type of tile</param>
        /// <param name="sessionCache">session as constructed</param>
        public ComponentStackAspectToken(int queryID, TileType activeFont, BuilderSettingsAspectToken sessionCache)
            : base(queryID, activeFont, sessionCache)
        {
            // Fixed configuration passed to base-class methods before any control is created;
            // SplitProcess receives outputSelectBase (34), the same number used below as the first
            // slot of the solo output select switches.
            SplitProcess(outputSelectBase);
            RegisterDisk(64);
            JoinClient(1);
            UpdateBookmark(61);
            ResolveGroup(4);
            ReplaceDevice(2, 0);

            // Console tiles get one more UpdateBookmark call and a DetachAssistant call on top of
            // the common setup; other tile types skip both.
            if (activeFont == TileType.Console)
            {
                UpdateBookmark(2);
                DetachAssistant(1, 2);
            }

            // switchIndex and ledIndex are cursors into syncObjectDisposed and namesDisposed;
            // every group below reassigns them before use, so what a previous group left behind is
            // never relied on.
            int switchIndex;
            int ledIndex;

            // console power supply status inputs
            if (activeFont == TileType.Console)
            {
                // The two supply inputs take switch slots 61 and 62; no LED is paired with them,
                // so null is passed where other switches pass a namesDisposed entry.
                switchIndex = 61;
                for (int supply = 0; supply < 2; supply++)
                {
                    new RegistryListAspectToken(this, "L300MasterTile.Switch.DCOKStatus", AssignerRegularity.boundDisk, 0, supply, syncObjectDisposed[switchIndex], null, RegistryListAspectToken.MenuItemSerializerAspectToken.queryID, ProcessResolverAspectToken.FunctionLoaderAspectToken.queryID, RegistryListAspectToken.XmlFileTypeAspectToken.activeFont, null);
                    // Links the same control name and supply index to the "ConsolePowerStatus"
                    // function with the same index, so supply 0 maps to function instance 0 and
                    // supply 1 to instance 1.
                    Assigner.TheAssigner.AssignByName("L300MasterTile.Switch.DCOKStatus", AssignerRegularity.boundDisk, 0, supply, AssignerControlLocation.switchMaster, "ConsolePowerStatus", AssignerRegularity.singleCredit, 0, supply, AssignerFunctionLocation.menuInfo);
                    switchIndex++;
                }
            }

            // menu switches
            switchIndex = 0;
            // Menu switches take switch and LED slots 0 to 11 while their function index runs 1 to
            // 12, so the index is one-based and the slot zero-based: menu 1 uses slot 0, menu 12
            // uses slot 11.
            ledIndex = 0;
            for (int menu = 1; menu <= menuSwitches; menu++)
            {
                new RegistryListAspectToken(this, "MasterTile.MenuSwitch", AssignerRegularity.boundDisk, 0, menu, syncObjectDisposed[switchIndex++], namesDisposed[ledIndex++], RegistryListAspectToken.MenuItemSerializerAspectToken.queryID, ProcessResolverAspectToken.FunctionLoaderAspectToken.queryID, RegistryListAspectToken.XmlFileTypeAspectToken.activeFont, null);
            }

            // focus fader switches
            switchIndex = ledIndex = menuSwitches;
            // Focus fader switches take slots 12 to 15, directly after the twelve menu switches;
            // CallSwitch passes two MenuItemSerializerAspectToken flags combined with a bitwise
            // OR, and QSwitch passes activeFont instead of queryID.
            new RegistryListAspectToken(this, "MasterTile.Focus.CallSwitch", AssignerRegularity.boundDisk, 0, 0, syncObjectDisposed[switchIndex++], namesDisposed[ledIndex++], RegistryListAspectToken.MenuItemSerializerAspectToken.activeFont | RegistryListAspectToken.MenuItemSerializerAspectToken.sessionCache, ProcessResolverAspectToken.FunctionLoaderAspectToken.queryID, RegistryListAspectToken.XmlFileTypeAspectToken.activeFont, null);
            new RegistryListAspectToken(this, "MasterTile.Focus.SoloSwitch", AssignerRegularity.boundDisk, 0, 0, syncObjectDisposed[switchIndex++], namesDisposed[ledIndex++], RegistryListAspectToken.MenuItemSerializerAspectToken.queryID, ProcessResolverAspectToken.FunctionLoaderAspectToken.queryID, RegistryListAspectToken.XmlFileTypeAspectToken.activeFont, null);
            new RegistryListAspectToken(this, "MasterTile.Focus.QSwitch", AssignerRegularity.boundDisk, 0, 0, syncObjectDisposed[switchIndex++], namesDisposed[ledIndex++], RegistryListAspectToken.MenuItemSerializerAspectToken.activeFont, ProcessResolverAspectToken.FunctionLoaderAspectToken.queryID, RegistryListAspectToken.XmlFileTypeAspectToken.activeFont, null);
            // The last switch of the group uses the cursors without incrementing them, because the
            // next group resets both anyway.
            new RegistryListAspectToken(this, "MasterTile.Focus.MuteSwitch", AssignerRegularity.boundDisk, 0, 0, syncObjectDisposed[switchIndex], namesDisposed[ledIndex], RegistryListAspectToken.MenuItemSerializerAspectToken.queryID, ProcessResolverAspectToken.FunctionLoaderAspectToken.queryID, RegistryListAspectToken.XmlFileTypeAspectToken.activeFont, null);

            // talkback output switches
            switchIndex = ledIndex = 32;
            // Talkback output switches take slots 32 and 33, just below outputSelectBase; the
            // talkback number goes into the name and the function index stays 0.
            for (int talkback = 1; talkback <= 2; talkback++)
            {
                new RegistryListAspectToken(this, "MasterTile.Talkback" + talkback + ".OutSwitch", AssignerRegularity.boundDisk, 0, 0, syncObjectDisposed[switchIndex++], namesDisposed[ledIndex++], RegistryListAspectToken.MenuItemSerializerAspectToken.queryID, ProcessResolverAspectToken.FunctionLoaderAspectToken.queryID, RegistryListAspectToken.XmlFileTypeAspectToken.activeFont, null);
            }

            // solo clear switches
            switchIndex = ledIndex = 16;
            // Solo clear switches take slots 16 and 17, between the focus switches (12 to 15) and
            // the automation switches (from 18).
            for (int solo = 1; solo <= 2; solo++)
            {
                new RegistryListAspectToken(this, "MasterTile.Solo" + solo + ".ClearSwitch", AssignerRegularity.boundDisk, 0, 0, syncObjectDisposed[switchIndex++], namesDisposed[ledIndex++], RegistryListAspectToken.MenuItemSerializerAspectToken.queryID, ProcessResolverAspectToken.FunctionLoaderAspectToken.queryID, RegistryListAspectToken.XmlFileTypeAspectToken.activeFont, null);
            }

            // solo output select switches
            switchIndex = ledIndex = outputSelectBase;
            // Three solo output select switches share one name and are told apart by function
            // index 1 to 3, in slots 34 to 36.
            for (int output = 1; output <= 3; output++)
            {
                new RegistryListAspectToken(this, "MasterTile.Solo.OutputSelectSwitch", AssignerRegularity.boundDisk, 0, output, syncObjectDisposed[switchIndex++], namesDisposed[ledIndex++], RegistryListAspectToken.MenuItemSerializerAspectToken.queryID, ProcessResolverAspectToken.FunctionLoaderAspectToken.queryID, RegistryListAspectToken.XmlFileTypeAspectToken.activeFont, null);
            }

            // solo select switches
            switchIndex = ledIndex = 40;
            // Solo select switches take slots 40 and 41, leaving 37 to 39 unassigned here.
            for (int solo = 1; solo <= 2; solo++)
            {
                new RegistryListAspectToken(this, "MasterTile.Solo" + solo + ".SelectSwitch", AssignerRegularity.boundDisk, 0, 0, syncObjectDisposed[switchIndex++], namesDisposed[ledIndex++], RegistryListAspectToken.MenuItemSerializerAspectToken.queryID, ProcessResolverAspectToken.FunctionLoaderAspectToken.queryID, RegistryListAspectToken.XmlFileTypeAspectToken.activeFont, null);
            }

            // automation switches
            PartitionLayoutAspectToken<string, RegistryListAspectToken.MenuItemSerializerAspectToken> automationSwitches = new PartitionLayoutAspectToken<string, RegistryListAspectToken.MenuItemSerializerAspectToken>();
            // Each DeployCommand call stores a name with its flag value; the foreach below assigns
            // consecutive slots in the order the collection enumerates these pairs. GroupSwitch is
            // the only one given activeFont rather than queryID.
            automationSwitches.DeployCommand("MasterTile.Automation.NewSwitch", RegistryListAspectToken.MenuItemSerializerAspectToken.queryID);
            automationSwitches.DeployCommand("MasterTile.Automation.PrevSwitch", RegistryListAspectToken.MenuItemSerializerAspectToken.queryID);
            automationSwitches.DeployCommand("MasterTile.Automation.AutoSwitch", RegistryListAspectToken.MenuItemSerializerAspectToken.queryID);
            automationSwitches.DeployCommand("MasterTile.Automation.HomeSwitch", RegistryListAspectToken.MenuItemSerializerAspectToken.queryID);
            automationSwitches.DeployCommand("MasterTile.Automation.StoreSwitch", RegistryListAspectToken.MenuItemSerializerAspectToken.queryID);
            automationSwitches.DeployCommand("MasterTile.Automation.UndoSwitch", RegistryListAspectToken.MenuItemSerializerAspectToken.queryID);
            automationSwitches.DeployCommand("MasterTile.Automation.GroupSwitch", RegistryListAspectToken.MenuItemSerializerAspectToken.activeFont);
            automationSwitches.DeployCommand("MasterTile.Automation.AbsSwitch", RegistryListAspectToken.MenuItemSerializerAspectToken.queryID);
            automationSwitches.DeployCommand("MasterTile.Automation.RelSwitch", RegistryListAspectToken.MenuItemSerializerAspectToken.queryID);
            automationSwitches.DeployCommand("MasterTile.Automation.UpSwitch", RegistryListAspectToken.MenuItemSerializerAspectToken.queryID);
            automationSwitches.DeployCommand("MasterTile.Automation.DownSwitch", RegistryListAspectToken.MenuItemSerializerAspectToken.queryID);
            automationSwitches.DeployCommand("MasterTile.Automation.GoSwitch", RegistryListAspectToken.MenuItemSerializerAspectToken.queryID);
            // Twelve automation switches starting at 18 fill slots 18 to 29, which ends right
            // before LED slot 30, used by the last mute user switch.
            switchIndex = ledIndex = 18;
            foreach (Tuple<string, RegistryListAspectToken.MenuItemSerializerAspectToken> automationSwitch in automationSwitches)
            {
                // The pair's first item is the function name and the second is the flag argument,
                // so each automation switch keeps the flag given to it above.
                new RegistryListAspectToken(this, automationSwitch.Item1, AssignerRegularity.boundDisk, 0, 0, syncObjectDisposed[switchIndex++], namesDisposed[ledIndex++], automationSwitch.Item2, ProcessResolverAspectToken.FunctionLoaderAspectToken.queryID, RegistryListAspectToken.XmlFileTypeAspectToken.activeFont, null);
            }

            // main fader switches
            switchIndex = ledIndex = 42;
            // Main fader switches take slots 42 to 45 in the same order as the focus group;
            // CallSwitch and QSwitch pass activeFont and the others queryID.
            new RegistryListAspectToken(this, "MasterTile.Main.CallSwitch", AssignerRegularity.boundDisk, 0, 0, syncObjectDisposed[switchIndex++], namesDisposed[ledIndex++], RegistryListAspectToken.MenuItemSerializerAspectToken.activeFont, ProcessResolverAspectToken.FunctionLoaderAspectToken.queryID, RegistryListAspectToken.XmlFileTypeAspectToken.activeFont, null);
            new RegistryListAspectToken(this, "MasterTile.Main.SoloSwitch", AssignerRegularity.boundDisk, 0, 0, syncObjectDisposed[switchIndex++], namesDisposed[ledIndex++], RegistryListAspectToken.MenuItemSerializerAspectToken.queryID, ProcessResolverAspectToken.FunctionLoaderAspectToken.queryID, RegistryListAspectToken.XmlFileTypeAspectToken.activeFont, null);
            new RegistryListAspectToken(this, "MasterTile.Main.QSwitch", AssignerRegularity.boundDisk, 0, 0, syncObjectDisposed[switchIndex++], namesDisposed[ledIndex++], RegistryListAspectToken.MenuItemSerializerAspectToken.activeFont, ProcessResolverAspectToken.FunctionLoaderAspectToken.queryID, RegistryListAspectToken.XmlFileTypeAspectToken.activeFont, null);
            new RegistryListAspectToken(this, "MasterTile.Main.MuteSwitch", AssignerRegularity.boundDisk, 0, 0, syncObjectDisposed[switchIndex], namesDisposed[ledIndex], RegistryListAspectToken.MenuItemSerializerAspectToken.queryID, ProcessResolverAspectToken.FunctionLoaderAspectToken.queryID, RegistryListAspectToken.XmlFileTypeAspectToken.activeFont, null);

            // mute user switches
            switchIndex = ledIndex = 47;
            // The mute user mode switch is placed first at slot 47, and the loop below steps over
            // that slot.
            new RegistryListAspectToken(this, "MasterTile.MuteUserModeSwitch", AssignerRegularity.boundDisk, 0, 0, syncObjectDisposed[switchIndex], namesDisposed[ledIndex], RegistryListAspectToken.MenuItemSerializerAspectToken.queryID, ProcessResolverAspectToken.FunctionLoaderAspectToken.queryID, RegistryListAspectToken.XmlFileTypeAspectToken.activeFont, null);
            // Trace: user 1 takes switch and LED 46, and then both cursors jump past 47 to 48;
            // users 2 to 9 take 48 to 55; user 10 takes switch 56, just below encoderSwitchBase
            // (57), but LED 30.
            switchIndex = ledIndex = 46;
            for (int user = 1; user <= muteUserSwitches; user++)
            {
                // Only the last user switch has its LED moved to slot 30, while its switch slot
                // keeps counting on to 56.
                if (user == muteUserSwitches)
                {
                    ledIndex = 30;
                }
                new RegistryListAspectToken(this, "MasterTile.MuteUserSwitch", AssignerRegularity.boundDisk, 0, user, syncObjectDisposed[switchIndex++], namesDisposed[ledIndex++], RegistryListAspectToken.MenuItemSerializerAspectToken.activeFont, ProcessResolverAspectToken.FunctionLoaderAspectToken.queryID, RegistryListAspectToken.XmlFileTypeAspectToken.activeFont, null);
                // The extra increment after user 1 skips slot 47, which the mode switch already
                // holds in both arrays.
                if (user == 1)
                {
                    // skip the mute user mode switch
                    switchIndex++;
                    ledIndex++;
                }
            }

            // talkback and solo encoders
            string[] encoderNames = { "MasterTile.Talkback1.Encoder.", "MasterTile.Talkback2.Encoder.", "MasterTile.Solo1.Encoder.", "MasterTile.Solo2.Encoder." };
            // encoder is the position in encoderNames (0 to 3) and selects the queryLength and
            // cancelCount entries for that encoder.
            int encoder = 0;
            // Encoder push switches take switch slots 57 to 60, and their flag LEDs take LED slots
            // 57 to 60 through the same ledIndex.
            switchIndex = ledIndex = encoderSwitchBase;
            foreach (string encoderName in encoderNames)
            {
                // Encoder push switches get no LED (null); the encoder's LED goes to its Flag
                // control two lines down.
                new RegistryListAspectToken(this, encoderName + "Switch", AssignerRegularity.boundDisk, 0, 0, syncObjectDisposed[switchIndex++], null, RegistryListAspectToken.MenuItemSerializerAspectToken.queryID, ProcessResolverAspectToken.FunctionLoaderAspectToken.queryID, RegistryListAspectToken.XmlFileTypeAspectToken.activeFont, null);
                LoadStream(new ViewHelperAspectToken(encoderName + "Touch", AssignerRegularity.boundDisk, 0, 0, queryLength[encoder]));
                LoadStream(new SymbolTableAspectToken(encoderName + "Position", AssignerRegularity.boundDisk, 0, 0, cancelCount[encoder], null, null, null));
                // Only the Flag control moves ledIndex, so after the four encoders it is 61.
                LoadStream(new SymbolSetAspectToken(encoderName + "Flag", AssignerRegularity.boundDisk, 0, 0, namesDisposed[ledIndex++], null, ProcessResolverAspectToken.FunctionLoaderAspectToken.queryID));
                encoder++;
            }
            // The mute mode LED takes LED slot 61 and the user mode LED slot 62; switch slots 61
            // and 62 belong to the console supply inputs, which use a separate array.
            LoadStream(new SymbolSetAspectToken("MasterTile.MuteModeLed", AssignerRegularity.boundDisk, 0, 0, namesDisposed[ledIndex++], null, ProcessResolverAspectToken.FunctionLoaderAspectToken.queryID));
            LoadStream(new SymbolSetAspectToken("MasterTile.UserModeLed", AssignerRegularity.boundDisk, 0, 0, namesDisposed[ledIndex], null, ProcessResolverAspectToken.FunctionLoaderAspectToken.queryID));

            // faders and meters
            string[] faderNames = { "MasterTile.Focus.", "MasterTile.Main." };
            // meterIndex steps through parentFont, and fader (0 for Focus, 1 for Main) selects the
            // reasonEnabled and currentCaption entries.
            int meterIndex = 0;
            int fader = 0;
            foreach (string faderName in faderNames)
            {
                LoadStream(new SelectionHelperAspectToken(faderName + "Fader.Touch", AssignerRegularity.boundDisk, 0, 0, reasonEnabled[fader]));
                LoadStream(new StreamAspectToken(faderName + "Fader.Position", AssignerRegularity.boundDisk, 0, 0, currentCaption[fader], null, null));
                // Signal meters take parentFont entries 0 and 1, one per fader name.
                AddinLoaderAspectToken signalMeter = new AddinLoaderAspectToken(faderName + "Meter.Signal", AssignerRegularity.boundDisk, 0, 0, parentFont[meterIndex++]);
                LoadStream(signalMeter);
                fader++;
            }
            // Gate meters take parentFont entries 16 and 17, using faderNames by position, so
            // Focus gets 16 and Main 17.
            meterIndex = 16;
            for (int gate = 0; gate < 2; gate++)
            {
                ResourceSetAspectToken gateMeter = new ResourceSetAspectToken(faderNames[gate] + "Meter.Gate", AssignerRegularity.boundDisk, 0, 0, parentFont[meterIndex++]);
                LoadStream(gateMeter);
            }
            // Compressor meters take parentFont entries 32 and 33, so each of the three meter
            // kinds starts at a multiple of 16.
            meterIndex = 32;
            for (int comp = 0; comp < 2; comp++)
            {
                ClientScopeAspectToken compMeter = new ClientScopeAspectToken(faderNames[comp] + "Meter.Comp", AssignerRegularity.boundDisk, 0, 0, parentFont[meterIndex++]);
                LoadStream(compMeter);
            }

            // The automation bitmap display uses nameHandle entry 0, and the automation flag uses
            // LED slot 63, after the mode LEDs at 61 and 62.
            LoadStream(new BuilderTypeAspectToken("MasterTile.Automation.BitmapDisplay", AssignerRegularity.boundDisk, 0, 0, nameHandle[0]));
            LoadStream(new SymbolSetAspectToken("MasterTile.Automation.Flag", AssignerRegularity.boundDisk, 0, 0, namesDisposed[63], null, ProcessResolverAspectToken.FunctionLoaderAspectToken.queryID));
            // Runs on every construction; the method is static and uses fixed names, so each tile
            // instance passes the same set of test functions to the registry.
            RegisterTestFunctions();
        }

        /// <summary>
        /// register the test functions of the tile
        /// </summary>
        private static void RegisterTestFunctions()
        {
            // All test functions go to the process-wide DeploymentInfoAspectToken singleton, not
            // to this tile instance.
            DeploymentInfoAspectToken registry = PRIRORA.UtilsLib.Singleton<DeploymentInfoAspectToken>.Instance;
            // Fifty push-switch test functions, indexes 0 to 49, all under one function name.
            for (int i = 0; i < 50; i++)
            {
                registry.ReduceRegistry(new ClientSettingsAspectToken("MasterTile.TestPushSwitchFunction", AssignerRegularity.boundDisk, 0, i));
            }
            // A single mute user test function at index 0, with 2 as its last argument.
            registry.ReduceRegistry(new BuilderSetAspectToken("MasterTile.MuteUserTestPushSwitchFunction", AssignerRegularity.boundDisk, 0, 0, 2));
            // The loop body runs once, for index 0.
            for (int i = 0; i < 1; i++)
            {
                registry.ReduceRegistry(new BuilderSetAspectToken("MasterTile.TestPushSwitchFunctionWithDisplay", AssignerRegularity.boundDisk, 0, i, 2));
            }
            // Four encoder test functions, one for each entry in encoderNames.
            for (int i = 0; i < 4; i++)
            {
                registry.ReduceRegistry(new TreeNodeContextAspectToken("MasterTile.TestEncoderFunction", AssignerRegularity.boundDisk, 0, i));
            }
            for (int i = 0; i < 2; i++)
            {
                // Two fader test functions, one per fader, each given the FreeActivator of the
                // three meter types created above (compressor, gate and signal).
                registry.ReduceRegistry(new ComponentSiteAspectToken("MasterTile.TestFaderFunction", AssignerRegularity.boundDisk, 0, i, ClientScopeAspectToken.FreeActivator, ResourceSetAspectToken.FreeActivator, AddinLoaderAspectToken.FreeActivator));
            }
        }
        #endregion constructor

        #region common tile management
        #region USB refresh
        /// <summary>
        /// update path
        /// </summary>
        /// <param name="queryID">the query id we are using</param>
        public override void UpdatePath(ushort queryID)
        {
            // Only Console tiles react; for any other tile type the call does nothing.
            if (this.ConnectView == TileType.Console)
            {
                // The loop covers index 2 only.
                for (int i = 2; i < 3; i++)
                {
                    // The bounds check leaves firstHandler untouched when it has fewer than three
                    // entries.
                    if (i < firstHandler.Count)
                    {
                        firstHandler[i].ViewCondition = queryID;
                    }
                }
            }
        }
        #endregion USB refresh

        #endregion common tile management
    }

    /// <summary>
    /// Implements the modal-dialog display interface with no state of its own; its results come
    /// from calls on the BuilderSettingsAspectToken singleton.
    /// </summary>
    internal class ComponentScopeAspectToken : PRIRORA.TalbeVik.ModalDialog.IModalDialogDisplay
    {
        #region Implementation of IModalDialog

        public ComponentScopeAspectToken()
        {
        }

        /// <summary>
        /// The explicit add and remove are empty, so subscribers are dropped and this event is
        /// never raised.
        /// </summary>
        event PRIRORA.TalbeVik.ModalDialog.DialogWindowStatus PRIRORA.TalbeVik.ModalDialog.IModalDialogDisplay.DialogWindowStatusChange
        {
            add
            {
            }
            remove
            {
            }
        }

        /// <summary>
        /// Response subscribers are dropped in the same way, so no dialog response is ever reported
        /// through this object.
        /// </summary>
        event EventHandler<PRIRORA.NetworkTypes.DirectData.DialogResponseDataEventArgs> PRIRORA.TalbeVik.ModalDialog.IModalDialogDisplay.ResponseCallback
        {
            add
            {
            }
            remove
            {
            }
        }

        public void Display(PRIRORA.NetworkTypes.DirectData.DisplayData displayData)
        {
            // Only the IncorrectTileRev dialog type causes Unregister; every other type is
            // ignored.
            if (displayData.Type == PRIRORA.NetworkTypes.DirectData.DialogType.IncorrectTileRev)
            {
                PRIRORA.UtilsLib.Singleton<BuilderSettingsAspectToken>.Instance.Unregister();
            }
        }

        public void Hide()
        {
            // Hide calls ShowDisk whatever dialog was displayed, including types that Display
            // ignored.
            PRIRORA.UtilsLib.Singleton<BuilderSettingsAspectToken>.Instance.ShowDisk();
        }

        #endregion Implementation of IModalDialog
    }
}
