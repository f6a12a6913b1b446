/*
 * A tile object that DeploymentEditorStubLoader.CloneDevice creates for type ids 2, 4, 5 and 6.
 * The constructor sets base parameters, then binds named assigner controls to slots in the
 * inherited activeVariable and urlInitialized collections. It does this with two cursors,
 * serialScreenIndex and serialScreenIndexes, which are reset to a fixed start before each group of
 * controls. Encoders, faders, meters, the bitmap display and flags are wrapped and registered
 * through SortWindow. The last constructor step, NavigateView, registers test functions with the
 * NetworkInfoStubLoader singleton. ShowResource later sets the strip-light level when
 * DeploymentEditorStubLoader pushes brightness.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using USBTiles;
using System.Drawing.Drawing2D;
using PRIRORA.USBTiles.Configuration;
using PRIRORA.AssignerLib;
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.SerialFramework;
using PRIRORA.TempestSerialProtocol;
using PRIRORA.UtilsLib;

namespace USBTiles.Live
{
    public class EditorTreeStubLoader : PartitionEventArgsStubLoader
    {
        /// <summary>
        /// These four values equal the type ids for which DeploymentEditorStubLoader.CloneDevice
        /// builds this class.
        /// </summary>
        public const int childColor = 2;
        public const int handlerAvailable = 4;
        public const int handlerDisposed = 5;
        public const int firstLock = 6;

        private const int optionsEnabled = 4;
        private const int nodeCollection = 2;
        private const int keywordsHeader = 52;
        private const int rootSession = 2;
        private const int previousTimer = 57;
        private const int previousContainer = 2;
        private const int addressID = 1;
        private const int sessionCount = 34;
        private const int urlCollection = 12;
        private const int uriSet = 10;

        private const int lineID = 2;
        private const int colorInitialized = 2;
        private const int currentColor = 3;
        private const int previousKeywords = 1;

        public EditorTreeStubLoader(int urlList, TileType cancelInitialized, ConditionTypeStubLoader parentVersion) : base(urlList, cancelInitialized, parentVersion, 0.8, 1, 0.88)
        {
            // sessionCount is used again below as the start slot of the output-select switches.
            UpdateServer(sessionCount);
            ViewClient(64);
            UncheckIcon(1);
            ConnectPlugin(61);
            ReplaceDatabase(4);
            CloseDirectory(nodeCollection, 0);

            if (AttachNode.HasPowerStatusSwitches())
            {
                ConnectPlugin(2);
            }

            // AddDatabase runs only for tiles with strip lights, the same check that gates
            // ShowResource.
            if (AttachNode.HasStripLights())
            {
                AddDatabase(1, 2);
            }

            // DCOK Tell the engine to track the DCOK status of each PSU into the Psu status signal
            if (AttachNode.HasPowerStatusSwitches())
            {
                // PSU 0 uses activeVariable[61] and PSU 1 uses [62]. Each control is created at
                // instance psuCount and then assigned by name to PsuPowerStatus with the same
                // index. The AddinCollectionStubLoader instances are not kept.
                int switchContainer = 61;
                for (int psuCount = 0; psuCount < 2; psuCount++)
                {
                    new AddinCollectionStubLoader(
                        "L300MasterTile.Switch.DCOKStatus",
                        AssignerRegularity.Instance,
                        0,
                        psuCount,
                        activeVariable[switchContainer]);
                    Assigner.TheAssigner.AssignByName(
                        "L300MasterTile.Switch.DCOKStatus",
                        AssignerRegularity.Instance,
                        0,
                        psuCount,
                        AssignerControlLocation.Local,
                        "PsuPowerStatus",
                        AssignerRegularity.Instance,
                        0,
                        psuCount,
                        AssignerFunctionLocation.Local);
                    switchContainer++;
                }
            }

            // serialScreenIndex indexes activeVariable and serialScreenIndexes indexes
            // urlInitialized. They move together in most groups and differ only in the mute-user
            // loop and the encoder block.
            var serialScreenIndex = 0;
            var serialScreenIndexes = 0;
            // Menu switches 1..12 take slots 0..11 in both collections.
            for (var menuSwitchIndex = 1; menuSwitchIndex <= urlCollection; menuSwitchIndex++)
            {
                new BuilderTokenStubLoader(
                        this,
                        "MasterTile.MenuSwitch",
                        AssignerRegularity.Instance,
                        0,
                        menuSwitchIndex,
                        activeVariable[serialScreenIndex++],
                        urlInitialized[serialScreenIndexes++]);
            }

            // The Focus group takes slots 12..15. The mute switch uses 15 without incrementing,
            // because the cursors are reset before the next group.
            serialScreenIndex = serialScreenIndexes = urlCollection;
            // Focus.CallSwitch is bound with CueFunc. The other non-null functions in this
            // constructor are QFunc or EmptyFunc.
            new BuilderTokenStubLoader(
                    this,
                    "MasterTile.Focus.CallSwitch",
                    AssignerRegularity.Instance,
                    0,
                    0,
                    activeVariable[serialScreenIndex++],
                    urlInitialized[serialScreenIndexes++], BuilderTokenStubLoader.FunctionStubLoader.CueFunc);
            new BuilderTokenStubLoader(
                    this,
                    "MasterTile.Focus.SoloSwitch",
                    AssignerRegularity.Instance,
                    0,
                    0,
                    activeVariable[serialScreenIndex++],
                    urlInitialized[serialScreenIndexes++]);
            new BuilderTokenStubLoader(
                    this,
                    "MasterTile.Focus.QSwitch",
                    AssignerRegularity.Instance,
                    0,
                    0,
                    activeVariable[serialScreenIndex++],
                    urlInitialized[serialScreenIndexes++], BuilderTokenStubLoader.FunctionStubLoader.QFunc);
            new BuilderTokenStubLoader(
                    this,
                    "MasterTile.Focus.MuteSwitch",
                    AssignerRegularity.Instance,
                    0,
                    0,
                    activeVariable[serialScreenIndex],
                    urlInitialized[serialScreenIndexes]);

            // Talkback1 and Talkback2 out switches take slots 32 and 33.
            serialScreenIndex = serialScreenIndexes = 32;
            for (var index = 1; index <= 2; index++)
            {
                new BuilderTokenStubLoader(
                        this,
                        "MasterTile.Talkback" + index + ".OutSwitch",
                        AssignerRegularity.Instance,
                        0,
                        0,
                        activeVariable[serialScreenIndex++],
                        urlInitialized[serialScreenIndexes++]);
            }

            // Solo1 and Solo2 clear switches take slots 16 and 17.
            serialScreenIndex = serialScreenIndexes = 16;
            for (var index = 1; index <= 2; index++)
            {
                new BuilderTokenStubLoader(
                        this,
                        "MasterTile.Solo" + index + ".ClearSwitch",
                        AssignerRegularity.Instance,
                        0,
                        0,
                        activeVariable[serialScreenIndex++],
                        urlInitialized[serialScreenIndexes++]);
            }

            // Output-select switches, numbered 1..3 as instances, take slots 34..36.
            serialScreenIndex = serialScreenIndexes = sessionCount;
            for (var index = 1; index <= 3; index++)
            {
                new BuilderTokenStubLoader(
                        this,
                        "MasterTile.Solo.OutputSelectSwitch",
                        AssignerRegularity.Instance,
                        0,
                        index,
                        activeVariable[serialScreenIndex++],
                        urlInitialized[serialScreenIndexes++]);
            }

            // Solo1 and Solo2 select switches take slots 40 and 41.
            serialScreenIndex = serialScreenIndexes = 40;
            for (var index = 1; index <= 2; index++)
            {
                new BuilderTokenStubLoader(
                        this,
                        "MasterTile.Solo" + index + ".SelectSwitch",
                        AssignerRegularity.Instance,
                        0,
                        0,
                        activeVariable[serialScreenIndex++],
                        urlInitialized[serialScreenIndexes++]);
            }

            // The twelve automation buttons take slots 18..29 in the order automationButtons
            // enumerates them. If insertion order is kept, NewSwitch gets 18 and GoSwitch gets 29.
            // Only GroupSwitch carries QFunc.
            serialScreenIndex = serialScreenIndexes = 18;

            var automationButtons = new ResourceLayoutStubLoader<string, BuilderTokenStubLoader.FunctionStubLoader>();
            automationButtons.ConnectWindow("MasterTile.Automation.NewSwitch", BuilderTokenStubLoader.FunctionStubLoader.EmptyFunc);
            automationButtons.ConnectWindow("MasterTile.Automation.PrevSwitch", BuilderTokenStubLoader.FunctionStubLoader.EmptyFunc);
            automationButtons.ConnectWindow("MasterTile.Automation.AutoSwitch", BuilderTokenStubLoader.FunctionStubLoader.EmptyFunc);
            automationButtons.ConnectWindow("MasterTile.Automation.HomeSwitch", BuilderTokenStubLoader.FunctionStubLoader.EmptyFunc);
            automationButtons.ConnectWindow("MasterTile.Automation.StoreSwitch", BuilderTokenStubLoader.FunctionStubLoader.EmptyFunc);
            automationButtons.ConnectWindow("MasterTile.Automation.UndoSwitch", BuilderTokenStubLoader.FunctionStubLoader.EmptyFunc);
            automationButtons.ConnectWindow("MasterTile.Automation.GroupSwitch", BuilderTokenStubLoader.FunctionStubLoader.QFunc);
            automationButtons.ConnectWindow("MasterTile.Automation.AbsSwitch", BuilderTokenStubLoader.FunctionStubLoader.EmptyFunc);
            automationButtons.ConnectWindow("MasterTile.Automation.RelSwitch", BuilderTokenStubLoader.FunctionStubLoader.EmptyFunc);
            automationButtons.ConnectWindow("MasterTile.Automation.UpSwitch", BuilderTokenStubLoader.FunctionStubLoader.EmptyFunc);
            automationButtons.ConnectWindow("MasterTile.Automation.DownSwitch", BuilderTokenStubLoader.FunctionStubLoader.EmptyFunc);
            automationButtons.ConnectWindow("MasterTile.Automation.GoSwitch", BuilderTokenStubLoader.FunctionStubLoader.EmptyFunc);

            foreach (var button in automationButtons)
            {
                new BuilderTokenStubLoader(
                        this,
                        button.Item1,
                        AssignerRegularity.Instance,
                        0,
                        0,
                        activeVariable[serialScreenIndex++],
                        urlInitialized[serialScreenIndexes++],
                        button.Item2);
            }

            // End of Automation Switches

            serialScreenIndex = serialScreenIndexes = 42;
            // The cursors were reset to 42, so the Main group takes slots 42..45, with the mute
            // switch on 45.
            new BuilderTokenStubLoader(
                    this,
                    "MasterTile.Main.CallSwitch",
                    AssignerRegularity.Instance,
                    0,
                    0,
                    activeVariable[serialScreenIndex++],
                    urlInitialized[serialScreenIndexes++], BuilderTokenStubLoader.FunctionStubLoader.QFunc);
            new BuilderTokenStubLoader(
                    this,
                    "MasterTile.Main.SoloSwitch",
                    AssignerRegularity.Instance,
                    0,
                    0,
                    activeVariable[serialScreenIndex++],
                    urlInitialized[serialScreenIndexes++]);
            new BuilderTokenStubLoader(
                    this,
                    "MasterTile.Main.QSwitch",
                    AssignerRegularity.Instance,
                    0,
                    0,
                    activeVariable[serialScreenIndex++],
                    urlInitialized[serialScreenIndexes++], BuilderTokenStubLoader.FunctionStubLoader.QFunc);
            new BuilderTokenStubLoader(
                    this,
                    "MasterTile.Main.MuteSwitch",
                    AssignerRegularity.Instance,
                    0,
                    0,
                    activeVariable[serialScreenIndex],
                    urlInitialized[serialScreenIndexes]);
            
            // Slot 47 is used only by this switch. The mute-user loop below steps over it.
            serialScreenIndex = serialScreenIndexes = 47;
            new BuilderTokenStubLoader(
                    this,
                    "MasterTile.MuteUserModeSwitch",
                    AssignerRegularity.Instance,
                    0,
                    0,
                    activeVariable[serialScreenIndex],
                    urlInitialized[serialScreenIndexes]);

            // Trace from 46: switch 1 uses 46 in both collections, then the extra increment after
            // it skips 47. Switches 2..9 use 48..55, and switch 10 uses activeVariable[56] with
            // urlInitialized[30].
            serialScreenIndex = serialScreenIndexes = 46;
            for (var index = 1; index <= uriSet; index++)
            {
                // Resetting only serialScreenIndexes splits the cursors for the last switch.
                if (index == uriSet)                            // 10th PFL is in the processor
                {
                    serialScreenIndexes = 30;                   // Start these from 30 because > 30 are special LEDs. 
                }

                new BuilderTokenStubLoader(
                        this,
                        "MasterTile.MuteUserSwitch",
                        AssignerRegularity.Instance,
                        0,
                        index,
                        activeVariable[serialScreenIndex++],
                        urlInitialized[serialScreenIndexes++], BuilderTokenStubLoader.FunctionStubLoader.QFunc);

                // Skipping the first PFL here because this gets switched via the PrimaryTactileSwitch
                if (index == 1)
                {
                    serialScreenIndex++;
                    serialScreenIndexes++;
                }
            }
            
            // The four encoders use activeVariable 57..60 for their switches, with no
            // urlInitialized entry. Their flags use urlInitialized 57..60, leaving
            // serialScreenIndexes at 61 after the loop.
            serialScreenIndex = serialScreenIndexes = previousTimer;
            string[] encoderPrefixes = { "MasterTile.Talkback1.Encoder.", "MasterTile.Talkback2.Encoder.", "MasterTile.Solo1.Encoder.", "MasterTile.Solo2.Encoder." };
            var encoderIndex = 0;
            foreach (var prefix in encoderPrefixes)
            {
                new BuilderTokenStubLoader(
                        this,
                        prefix + "Switch",
                        AssignerRegularity.Instance,
                        0,
                        0,
                        activeVariable[serialScreenIndex++],
                        null);
                // Position and Touch take entry encoderIndex (0..3) of captionDisposed and
                // nextUri.
                var encoderPosition = new SymbolTokenStubLoader(
                    prefix + "Position",
                    AssignerRegularity.Instance,
                    0,
                    0,
                    captionDisposed[encoderIndex]);
                // Position is registered before the Touch wrapper that refers to it.
                SortWindow(encoderPosition);
                SortWindow(new MenuItemSetStubLoader(
                                prefix + "Touch",
                                AssignerRegularity.Instance,
                                0,
                                0,
                                nextUri[encoderIndex],
                                encoderPosition));
                SortWindow(new ActivityOptionsStubLoader(
                                prefix + "Flag",
                                AssignerRegularity.Instance,
                                0,
                                0,
                                urlInitialized[serialScreenIndexes++]));
                encoderIndex++;
            }

            // Takes urlInitialized[61], left there by the encoder loop.
            SortWindow(new ActivityOptionsStubLoader(
                            "MasterTile.MuteModeLed",
                            AssignerRegularity.Instance,
                            0,
                            0,
                            urlInitialized[serialScreenIndexes++]));
            // Takes urlInitialized[62]. The cursor is not advanced because nothing after this uses
            // it.
            SortWindow(new ActivityOptionsStubLoader(
                            "MasterTile.UserModeLed",
                            AssignerRegularity.Instance,
                            0,
                            0,
                            urlInitialized[serialScreenIndexes]));

            // Focus uses index 0 and Main uses index 1 of categoryAvailable, managerSet and
            // childCategory.
            string[] faders = { "MasterTile.Focus.", "MasterTile.Main." };
            // faderIndex1 advances inside the meter constructor argument, faderIndex2 at the end
            // of each pass. Both run 0, 1 here.
            var faderIndex1 = 0;
            var faderIndex2 = 0;
            foreach (var prefix in faders)
            {
                SortWindow(new StoreOptionsStubLoader(
                                prefix + "Fader.Touch",
                                AssignerRegularity.Instance,
                                0,
                                0,
                                categoryAvailable[faderIndex2]));
                SortWindow(new PaneInfoStubLoader(
                                prefix + "Fader.Position",
                                AssignerRegularity.Instance,
                                0,
                                0,
                                managerSet[faderIndex2], null, null));
                // Signal meters pass false to LineFactoryStubLoader, while the gate and comp
                // meters below pass true.
                var faderDetection = new DockingPaneInfoStubLoader(
                    prefix + "Meter.Signal",
                    AssignerRegularity.Instance,
                    0,
                    0,
                    childId,
                    new LineFactoryStubLoader(
                        childId.cancelInitialized,
                        false,
                        childCategory[faderIndex1++])
                    );
                SortWindow(faderDetection);

                faderIndex2++;
            }

            // Gate meters use childCategory 16 and 17 with rootWrapper.
            faderIndex1 = 16;
            for (var index = 0; index < 2; index++)
            {
                var faderDetection = new DialogStackStubLoader(
                    faders[index] + "Meter.Gate",
                    AssignerRegularity.Instance,
                    0,
                    0,
                    rootWrapper,
                    new LineFactoryStubLoader(
                        rootWrapper.cancelInitialized,
                        true,
                        childCategory[faderIndex1++])
                    );
                SortWindow(faderDetection);
            }

            // Comp meters use childCategory 32 and 33 with nextWrapper.
            faderIndex1 = 32;
            for (var index = 0; index < 2; index++)
            {
                var faderDetection = new AspectDictionaryStubLoader(
                    faders[index] + "Meter.Comp",
                    AssignerRegularity.Instance,
                    0,
                    0,
                    nextWrapper,
                    new LineFactoryStubLoader(
                        nextWrapper.cancelInitialized,
                        true,
                        childCategory[faderIndex1++])
                    );
                SortWindow(faderDetection);
            }

            // The cast throws InvalidCastException if variableAvailable[0] is not an
            // AddinTokenStubLoader.
            SortWindow(new PackageLayoutStubLoader(
                            "MasterTile.Automation.BitmapDisplay",
                            AssignerRegularity.Instance,
                            0,
                            0,
                            (AddinTokenStubLoader)variableAvailable[0]));
            // The automation flag takes the fixed slot urlInitialized[63], outside any cursor.
            SortWindow(new ActivityOptionsStubLoader(
                            "MasterTile.Automation.Flag",
                            AssignerRegularity.Instance,
                            0,
                            0,
                            urlInitialized[63]));

            // Runs only after every control above has been wired.
            NavigateView();
        }

        /// <summary>
        /// Create some things for testing.
        /// </summary>
        private void NavigateView()
        {
            // Registers 50 push-switch tests (instances 0..49) and one mute-user test. It adds one
            // display test, because the loop runs only for optionID 0. It also adds four encoder
            // tests and two fader tests, the fader tests passing outputInstance. Every test object
            // goes to the same singleton.
            NetworkInfoStubLoader sendingInfo = Singleton<NetworkInfoStubLoader>.Instance;

            for (int trackID = 0; trackID < 50; trackID++)
            {
                sendingInfo.ViewImageAndTestStream(new QueueStackStubLoader("MasterTile.TestPushSwitchFunction", AssignerRegularity.Instance, 0, trackID));
            }

            sendingInfo.ViewImageAndTestStream(new MenuStubLoader("MasterTile.MuteUserTestPushSwitchFunction", AssignerRegularity.Instance, 0, 0, 2));

            for (int optionID = 0; optionID < 1; optionID++)
            {
                sendingInfo.ViewImageAndTestStream(new MenuStubLoader("MasterTile.TestPushSwitchFunctionWithDisplay", AssignerRegularity.Instance, 0, optionID, 2));
            }

            for (int encoderID = 0; encoderID < 4; encoderID++)
            {
                sendingInfo.ViewImageAndTestStream(new VectorDesignerStubLoader("MasterTile.TestEncoderFunction", AssignerRegularity.Instance, 0, encoderID));
            }

            for (int faderID = 0; faderID < 2; faderID++)
            {
                sendingInfo.ViewImageAndTestStream(new DatabaseManagerStubLoader("MasterTile.TestFaderFunction", AssignerRegularity.Instance, 0, faderID, outputInstance));
            }
        }

        /// <summary>
        /// Set the intensity of the strip lights
        /// </summary>
        /// <param name="urlList">The intensity to set</param>
        public override void ShowResource(ushort urlList)
        {
            if (AttachNode.HasStripLights())
            {
                // Only entry 2 is written, and only when previousId has at least three entries. A
                // shorter list leaves nothing changed. The value is the level computed in
                // DeploymentEditorStubLoader.AllocatePath.
                for (int lampIndex = 2; lampIndex < 3 && lampIndex < previousId.Count; lampIndex++)
                {
                    previousId[lampIndex].DetachAction = urlList;
                }
            }
        }
    }
}
