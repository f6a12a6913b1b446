/*
 * Builds the control layout of a master tile when the object is constructed. The constructor first
 * makes a series of setup calls on the base class. It then creates IconAttributePaneSite switches
 * and registers Touch, Position, Flag, LED, fader and meter variables through OpenRegistry, each
 * tied to a fixed slot in the inherited activeCancel, parentWindow, idMap, dataMap, lastCategory,
 * idInitialized, syncObjectCount and activeOptions tables. Two local counters walk the
 * activeCancel and parentWindow slots and are reset to a fixed start before each group, so groups
 * need not appear in slot order. RegisterTemplate then stores test function templates in a shared
 * BitmapStreamPaneSite, and ToggleAssistant later pushes a latency value into one reasonPosition
 * entry.
 */
using System;
using System.Collections.Generic;
// Project HAL includes
using PRIRORA;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.UtilsLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.MeterSlots;

namespace USBTiles
{
    /// <summary>
    /// Has no state of its own beyond the constants below; everything it creates is handed to
    /// base-class tables, to OpenRegistry, to the Assigner or to the template loader.
    /// </summary>
    public class DomainHelperPaneSite : ResourceTreePaneSite
    {
        /// <summary>
        /// Also bounds two loops: the Solo output select switches use addressCollection - 1 (3
        /// switches) and RegisterTemplate makes TestEncoderFunction templates for indexes 0 through
        /// 3.
        /// </summary>
        private const int addressCollection = 4;  // 4 Encoder
        private const int logAvailable = 1;
        /// <summary>
        /// Number of MuteUserSwitch entries made in the constructor; the entry whose priority
        /// equals this value (the tenth) has its parentWindow slot moved to 30.
        /// </summary>
        private const int dataCollection = 10;  // Mute switches
        /// <summary>
        /// Shared count for every paired group: the two DCOK status switches, Talkback and Solo
        /// switch pairs, the Gate and Comp meter loops and the fader templates. It is also the
        /// first reasonPosition index ToggleAssistant writes.
        /// </summary>
        private const int pathCollection = 2;
        public const int syncObjectDisposed = 2;
        private const int syncObjectSet = 2;
        /// <summary>
        /// First activeCancel and parentWindow slot for the four encoders, so the encoders take 57
        /// through 60 and the two mode LEDs after them take parentWindow 61 and 62.
        /// </summary>
        private const int parentData = 57;  // Switches for Encoders thru Mutes Mode LED
        /// <summary>
        /// Passed to ResolveOptions on every tile and to PublishDatabase on Rev7 master tiles.
        /// </summary>
        private const int previousLine = 2;
        /// <summary>
        /// Number of menu switches; because their slots start at 0, it is also the first slot of
        /// the Focus group (12).
        /// </summary>
        private const int lockAvailable = 12;
        public const int nextNames = 4;   // mic encoder push switches
        private const int nextPath = 52;
        private const int childCategory = 3;
        /// <summary>
        /// Used three ways: passed to CleanPath, matched against the mute switch number to trigger
        /// the extra slot skip after mute switch 1, and bounding the WithDisplay template loop to a
        /// single pass.
        /// </summary>
        private const int nodeLength = 1;
        /// <summary>
        /// Passed to TestMenuItem and reused as the first slot of the Solo output select switches
        /// (34 through 36).
        /// </summary>
        private const int syncObjectCache = 34;
        private const int lastFilter = 2;
        private const int timerID = 2;

        /// <summary>
        /// All three arguments go to the base constructor; sessionPosition is checked again here,
        /// and only TileType.Rev7MasterTile adds the two meter calls and the two power status
        /// switches.
        /// </summary>
        public DomainHelperPaneSite(int childHandler, TileType sessionPosition, ConnectionTokenPaneSite idInstance)
            : base(childHandler, sessionPosition, idInstance)
        {
            TestMenuItem(syncObjectCache);

            CloneDirectory(64);

            CleanPath(nodeLength);
            CopyDatabase(61);
            SearchPartition(nextNames);

            // ResolveOptions runs on every tile type; only the two calls in the block below depend
            // on the tile being a Rev7 master tile.
            ResolveOptions(previousLine, 0);
            if (sessionPosition == TileType.Rev7MasterTile)
            {
                // Vu Meters.
                CopyDatabase(pathCollection);
                PublishDatabase(1, previousLine);
            }

            // Set up the A/B switch and power indicators on the Rev7 master tile.
            // There are two input sources, A and B, they provide the AC power
            // and 4 LEDs on the master tile reveal the status.
            if (sessionPosition == TileType.Rev7MasterTile)
            {
                // The power status switches read activeCancel slots 61 and 62, just past the
                // encoder push switches at 57 through 60; these slots are claimed only on Rev7
                // master tiles.
                var nameData = 61;

                // Runs for priority 0 and 1; priority is both the switch index and the index of
                // the ConsolePowerStatus function it is assigned to.
                for (var priority = 0; priority < pathCollection; ++priority)
                {
                    // Passes null where the other switches pass a parentWindow slot, so these two
                    // switches take no parentWindow entry.
                    new IconAttributePaneSite(this,
                                                "L300MasterTile.Switch.DCOKStatus",
                                                AssignerRegularity.Global,
                                                (int)AssignerCategory.Control,
                                                priority,
                                                activeCancel[nameData],
                                                null,
                                                IconAttributePaneSite.ToolboxTokenPaneSite.childHandler,
                                                DatabaseListPaneSite.ServerStreamPaneSite.childHandler,
                                                IconAttributePaneSite.PageInfoPaneSite.sessionPosition,
                                                null);

                    // Links each DCOKStatus switch to the Console-scoped ConsolePowerStatus
                    // function with the same index, so switch 0 drives ConsolePowerStatus 0 and
                    // switch 1 drives 1, through the OnOff menu function location.
                    Assigner.TheAssigner.AssignByName("L300MasterTile.Switch.DCOKStatus",
                                                        AssignerRegularity.Global,
                                                        (int)AssignerCategory.Control,
                                                        priority,
                                                        AssignerControlLocation.Switch,
                                                        "ConsolePowerStatus",
                                                        AssignerRegularity.Console,
                                                        (int)AssignerCategory.Control,
                                                        priority,
                                                        (AssignerFunctionLocation)AssignerMenuFunctionLocation.OnOff);

                    // Advances the activeCancel slot from 61 to 62 for the second switch.
                    nameData++;
                }
            }

            // logIndex indexes activeCancel and idx indexes parentWindow. They move in step
            // everywhere except the tenth mute switch, where idx alone jumps to 30.
            var logIndex = 0;
            var idx = 0;

            // Menu switches
            for (var idDict = 1; idDict <= lockAvailable; ++idDict)
            {
                // The switch index runs 1 through 12 while the slots run 0 through 11, because the
                // post-increments start from 0; menu switch 1 uses slot 0 and menu switch 12 uses
                // slot 11.
                new IconAttributePaneSite(this,
                                            "MasterTile.MenuSwitch",
                                            AssignerRegularity.Global,
                                            (int)AssignerCategory.Control,
                                            idDict,
                                            activeCancel[logIndex++],
                                            parentWindow[idx++],
                                            IconAttributePaneSite.ToolboxTokenPaneSite.childHandler,
                                            DatabaseListPaneSite.ServerStreamPaneSite.childHandler,
                                            IconAttributePaneSite.PageInfoPaneSite.sessionPosition,
                                            null);
            }

            // The Focus group takes slots 12 through 15. The reset equals what the loop left
            // behind, stated outright so the group start is fixed. In this group Call passes
            // sessionPosition | idInstance and Q passes sessionPosition, where Solo and Mute pass
            // childHandler. Mute, the last entry, reads slot 15 without incrementing because the
            // counters are reset right after.
            logIndex = idx = lockAvailable;

            // Focus Call Switch
            new IconAttributePaneSite(this,
                                        "MasterTile.Focus.CallSwitch",
                                        AssignerRegularity.Global,
                                        (int)AssignerCategory.Control,
                                        0,
                                        activeCancel[logIndex++],
                                        parentWindow[idx++],
                                        IconAttributePaneSite.ToolboxTokenPaneSite.sessionPosition | IconAttributePaneSite.ToolboxTokenPaneSite.idInstance,
                                        DatabaseListPaneSite.ServerStreamPaneSite.childHandler,
                                        IconAttributePaneSite.PageInfoPaneSite.sessionPosition,
                                        null);

            // Focus Solo Switch
            new IconAttributePaneSite(this,
                                        "MasterTile.Focus.SoloSwitch",
                                        AssignerRegularity.Global,
                                        (int)AssignerCategory.Control,
                                        0,
                                        activeCancel[logIndex++],
                                        parentWindow[idx++],
                                        IconAttributePaneSite.ToolboxTokenPaneSite.childHandler,
                                        DatabaseListPaneSite.ServerStreamPaneSite.childHandler,
                                        IconAttributePaneSite.PageInfoPaneSite.sessionPosition,
                                        null);

            // Focus Q Switch
            new IconAttributePaneSite(this,
                                        "MasterTile.Focus.QSwitch",
                                        AssignerRegularity.Global,
                                        (int)AssignerCategory.Control,
                                        0,
                                        activeCancel[logIndex++],
                                        parentWindow[idx++],
                                        IconAttributePaneSite.ToolboxTokenPaneSite.sessionPosition,
                                        DatabaseListPaneSite.ServerStreamPaneSite.childHandler,
                                        IconAttributePaneSite.PageInfoPaneSite.sessionPosition,
                                        null);

            // Focus Mute Switch
            new IconAttributePaneSite(this,
                                        "MasterTile.Focus.MuteSwitch",
                                        AssignerRegularity.Global,
                                        (int)AssignerCategory.Control,
                                        0,
                                        activeCancel[logIndex],
                                        parentWindow[idx],
                                        IconAttributePaneSite.ToolboxTokenPaneSite.childHandler,
                                        DatabaseListPaneSite.ServerStreamPaneSite.childHandler,
                                        IconAttributePaneSite.PageInfoPaneSite.sessionPosition,
                                        null);

            // Talkback out switches use slots 32 and 33, above the Solo clear (16, 17) and
            // Automation (18 to 29) slots that are assigned later in the code, so slot order does
            // not follow code order.
            logIndex = idx = 32;

            // Talkback 1 & 2 Out switches
            for (var priority = 1; priority <= pathCollection; ++priority)
            {
                // The bus number is part of the name, giving MasterTile.Talkback1.OutSwitch and
                // MasterTile.Talkback2.OutSwitch, and both use switch index 0.
                new IconAttributePaneSite(this,
                        "MasterTile.Talkback" + priority + ".OutSwitch",
                        AssignerRegularity.Global,
                        (int)AssignerCategory.Control,
                        0,
                        activeCancel[logIndex++],
                        parentWindow[idx++],
                        IconAttributePaneSite.ToolboxTokenPaneSite.childHandler,
                        DatabaseListPaneSite.ServerStreamPaneSite.childHandler,
                        IconAttributePaneSite.PageInfoPaneSite.sessionPosition,
                        null);
            }

            // Solo clear switches take slots 16 and 17, directly after the Focus group's 12
            // through 15.
            logIndex = idx = 16;

            // Clear switches for the solo buses.
            for (var priority = 1; priority <= pathCollection; ++priority)
            {
                // As with Talkback, the number is in the name (Solo1, Solo2) and the switch index
                // stays 0.
                new IconAttributePaneSite(this,
                        "MasterTile.Solo" + priority + ".ClearSwitch",
                        AssignerRegularity.Global,
                        (int)AssignerCategory.Control,
                        0,
                        activeCancel[logIndex++],
                        parentWindow[idx++],
                        IconAttributePaneSite.ToolboxTokenPaneSite.childHandler,
                        DatabaseListPaneSite.ServerStreamPaneSite.childHandler,
                        IconAttributePaneSite.PageInfoPaneSite.sessionPosition,
                        null);
            }

            // The three output select switches take slots 34, 35 and 36.
            logIndex = idx = syncObjectCache;

            // 3 output selection switches for the Solo bus.
            for (var handler = 1; handler <= addressCollection - 1; ++handler)
            {
                // All three share one name and are told apart only by the switch index, 1 through
                // 3.
                new IconAttributePaneSite(this,
                        "MasterTile.Solo.OutputSelectSwitch",
                        AssignerRegularity.Global,
                        (int)AssignerCategory.Control,
                        handler,
                        activeCancel[logIndex++],
                        parentWindow[idx++],
                        IconAttributePaneSite.ToolboxTokenPaneSite.childHandler,
                        DatabaseListPaneSite.ServerStreamPaneSite.childHandler,
                        IconAttributePaneSite.PageInfoPaneSite.sessionPosition,
                        null);
            }

            // The two Solo select switches take slots 40 and 41.
            logIndex = idx = 40;

            // PCCamera and headphone solo outputs
            for (var priority = 1; priority <= pathCollection; ++priority)
            {
                new IconAttributePaneSite(this,
                                            "MasterTile.Solo" + priority + ".SelectSwitch",
                                            AssignerRegularity.Global,
                                            (int)AssignerCategory.Control,
                                            0,
                                            activeCancel[logIndex++],
                                            parentWindow[idx++],
                                            IconAttributePaneSite.ToolboxTokenPaneSite.childHandler,
                                            DatabaseListPaneSite.ServerStreamPaneSite.childHandler,
                                            IconAttributePaneSite.PageInfoPaneSite.sessionPosition,
                                            null);
            }

            // Pairs each Automation switch name with the ToolboxTokenPaneSite value passed to its
            // switch. The loop below reads entries back as tuples through Item1 and Item2.
            var screenList = new DirectorySitePaneSite<string, IconAttributePaneSite.ToolboxTokenPaneSite>();

            screenList.LoadMenuItem("MasterTile.Automation.NewSwitch", IconAttributePaneSite.ToolboxTokenPaneSite.childHandler);
            screenList.LoadMenuItem("MasterTile.Automation.PrevSwitch", IconAttributePaneSite.ToolboxTokenPaneSite.childHandler);
            screenList.LoadMenuItem("MasterTile.Automation.AutoSwitch", IconAttributePaneSite.ToolboxTokenPaneSite.childHandler);
            screenList.LoadMenuItem("MasterTile.Automation.HomeSwitch", IconAttributePaneSite.ToolboxTokenPaneSite.childHandler);
            screenList.LoadMenuItem("MasterTile.Automation.StoreSwitch", IconAttributePaneSite.ToolboxTokenPaneSite.childHandler);
            screenList.LoadMenuItem("MasterTile.Automation.UndoSwitch", IconAttributePaneSite.ToolboxTokenPaneSite.childHandler);
            // GroupSwitch is the only Automation entry given sessionPosition instead of
            // childHandler.
            screenList.LoadMenuItem("MasterTile.Automation.GroupSwitch", IconAttributePaneSite.ToolboxTokenPaneSite.sessionPosition);
            screenList.LoadMenuItem("MasterTile.Automation.AbsSwitch", IconAttributePaneSite.ToolboxTokenPaneSite.childHandler);
            screenList.LoadMenuItem("MasterTile.Automation.RelSwitch", IconAttributePaneSite.ToolboxTokenPaneSite.childHandler);
            screenList.LoadMenuItem("MasterTile.Automation.UpSwitch", IconAttributePaneSite.ToolboxTokenPaneSite.childHandler);
            screenList.LoadMenuItem("MasterTile.Automation.DownSwitch", IconAttributePaneSite.ToolboxTokenPaneSite.childHandler);
            screenList.LoadMenuItem("MasterTile.Automation.GoSwitch", IconAttributePaneSite.ToolboxTokenPaneSite.childHandler);

            // The twelve Automation entries are given slots 18 through 29 in the order the
            // collection enumerates them. They end just below slot 30, which the tenth mute switch
            // takes in parentWindow. Adding an entry here would run into that slot.
            logIndex = idx = 18;

            // Push switches in the Automation area
            foreach (var switch_loc in screenList)
            {
                // Each switch takes its name and ToolboxTokenPaneSite value from the entry, not
                // from a constant.
                new IconAttributePaneSite(this,
                                            switch_loc.Item1,
                                            AssignerRegularity.Global,
                                            (int)AssignerCategory.Control,
                                            0,
                                            activeCancel[logIndex++],
                                            parentWindow[idx++],
                                            switch_loc.Item2,
                                            DatabaseListPaneSite.ServerStreamPaneSite.childHandler,
                                            IconAttributePaneSite.PageInfoPaneSite.sessionPosition,
                                            null);
            }

            // The Main group mirrors the Focus group on slots 42 through 45, with Call and Q
            // passing sessionPosition. Mute reads slot 45 without incrementing.
            logIndex = idx = 42;

            // Central Main Group switches
            new IconAttributePaneSite(this,
                                        "MasterTile.Main.CallSwitch",
                                        AssignerRegularity.Global,
                                        (int)AssignerCategory.Control,
                                        0,
                                        activeCancel[logIndex++],
                                        parentWindow[idx++],
                                        IconAttributePaneSite.ToolboxTokenPaneSite.sessionPosition,
                                        DatabaseListPaneSite.ServerStreamPaneSite.childHandler,
                                        IconAttributePaneSite.PageInfoPaneSite.sessionPosition,
                                        null);
            new IconAttributePaneSite(this,
                                        "MasterTile.Main.SoloSwitch",
                                        AssignerRegularity.Global,
                                        (int)AssignerCategory.Control,
                                        0,
                                        activeCancel[logIndex++],
                                        parentWindow[idx++],
                                        IconAttributePaneSite.ToolboxTokenPaneSite.childHandler,
                                        DatabaseListPaneSite.ServerStreamPaneSite.childHandler,
                                        IconAttributePaneSite.PageInfoPaneSite.sessionPosition,
                                        null);
            new IconAttributePaneSite(this,
                                        "MasterTile.Main.QSwitch",
                                        AssignerRegularity.Global,
                                        (int)AssignerCategory.Control,
                                        0,
                                        activeCancel[logIndex++],
                                        parentWindow[idx++],
                                        IconAttributePaneSite.ToolboxTokenPaneSite.sessionPosition,
                                        DatabaseListPaneSite.ServerStreamPaneSite.childHandler,
                                        IconAttributePaneSite.PageInfoPaneSite.sessionPosition,
                                        null);
            new IconAttributePaneSite(this,
                                        "MasterTile.Main.MuteSwitch",
                                        AssignerRegularity.Global,
                                        (int)AssignerCategory.Control,
                                        0,
                                        activeCancel[logIndex],
                                        parentWindow[idx],
                                        IconAttributePaneSite.ToolboxTokenPaneSite.childHandler,
                                        DatabaseListPaneSite.ServerStreamPaneSite.childHandler,
                                        IconAttributePaneSite.PageInfoPaneSite.sessionPosition,
                                        null);

            // MuteUserModeSwitch takes slot 47, which the mute switch loop below steps over.
            logIndex = idx = 47;
            new IconAttributePaneSite(this,
                                        "MasterTile.MuteUserModeSwitch",
                                        AssignerRegularity.Global,
                                        (int)AssignerCategory.Control,
                                        0,
                                        activeCancel[logIndex],
                                        parentWindow[idx],
                                        IconAttributePaneSite.ToolboxTokenPaneSite.childHandler,
                                        DatabaseListPaneSite.ServerStreamPaneSite.childHandler,
                                        IconAttributePaneSite.PageInfoPaneSite.sessionPosition,
                                        null);

            // Mute switches start at slot 46. Slot 47 is skipped after switch 1, so in
            // activeCancel and parentWindow switch 1 uses 46, switch 2 uses 48 and switch 9 uses
            // 55. Switch 10 then uses activeCancel 56 but parentWindow 30.
            logIndex = idx = 46;

            for (var priority = 1; priority <= dataCollection; ++priority)
            {
                // Runs before the switch is built, so the tenth switch reads parentWindow[30]
                // while logIndex carries on at 56.
                if (priority == dataCollection)
                    /* Change the led mem numbers for Mute 10 switch.*/
                    idx = 30;
                // Every mute switch shares one name and is told apart by priority (1 through 10)
                // as the switch index, passing sessionPosition.
                new IconAttributePaneSite(this,
                                            "MasterTile.MuteUserSwitch",
                                            AssignerRegularity.Global,
                                            (int)AssignerCategory.Control,
                                            priority,
                                            activeCancel[logIndex++],
                                            parentWindow[idx++],
                                            IconAttributePaneSite.ToolboxTokenPaneSite.sessionPosition,
                                            DatabaseListPaneSite.ServerStreamPaneSite.childHandler,
                                            IconAttributePaneSite.PageInfoPaneSite.sessionPosition,
                                            null);
                // Only after switch 1 do both counters advance an extra step, from 47 to 48,
                // leaving slot 47 to MuteUserModeSwitch.
                if (priority == nodeLength)
                {
                    // adjust the mem numbers to not duplicate the shift switch pushes.
                    ++logIndex;
                    ++idx;
                }
            }

            // Each prefix gets Switch, Touch, Position and Flag suffixes, for example
            // MasterTile.Solo1.Encoder.Touch. Array order fixes which idMap, dataMap and slot
            // entry each encoder takes.
            string[] encoders = { "MasterTile.Talkback1.Encoder.", "MasterTile.Talkback2.Encoder.", "MasterTile.Solo1.Encoder.", "MasterTile.Solo2.Encoder." };

            // Indexes idMap for the Touch variables and dataMap for the Position variables, 0
            // through 3 in the same order as encoders.
            var touchIndex = 0;

            // The encoder push switches take activeCancel 57 to 60 but pass null for parentWindow.
            // The Flag variables take parentWindow 57 to 60, so both counters still advance once
            // per encoder.
            logIndex = idx = parentData;

            foreach (var encoder in encoders)
            {
                // Register the Push switches and their variables.
                new IconAttributePaneSite(this,
                        encoder + "Switch",
                        AssignerRegularity.Global,
                        (int)AssignerCategory.Control,
                        0,
                        activeCancel[logIndex++],
                        null,
                        IconAttributePaneSite.ToolboxTokenPaneSite.childHandler,
                        DatabaseListPaneSite.ServerStreamPaneSite.childHandler,
                        IconAttributePaneSite.PageInfoPaneSite.sessionPosition,
                        null);

                // Register the Touch variable in the Control Dictionary
                // so the CmdInterpModelPanelsDevices will be able to find it.
                OpenRegistry(new ReferenceTypePaneSite(encoder + "Touch",
                            AssignerRegularity.Global,
                            (int)AssignerCategory.Control,
                            0,
                            idMap[touchIndex]));

                // Register the Position variable.
                OpenRegistry(new AspectProviderPaneSite(encoder + "Position",
                        AssignerRegularity.Global,
                        (int)AssignerCategory.Control,
                        0,
                        dataMap[touchIndex],
                        null,
                        null,
                        null));

                // Register the Flag variable.
                OpenRegistry(new FormInfoPaneSite(encoder + "Flag",
                            AssignerRegularity.Global,
                            (int)AssignerCategory.Control,
                            0,
                            parentWindow[idx++],
                            null,
                            DatabaseListPaneSite.ServerStreamPaneSite.childHandler));

                // After four passes touchIndex is 4 and idx is 61, so the Mute Mode LED below
                // takes parentWindow 61 and the User Mode LED takes 62, read without incrementing.
                ++touchIndex;
            }

            // Register the Mute Mode LED
            OpenRegistry(new FormInfoPaneSite("MasterTile.MuteModeLed",
                            AssignerRegularity.Global,
                            (int)AssignerCategory.Control,
                            0,
                            parentWindow[idx++],
                            null,
                            DatabaseListPaneSite.ServerStreamPaneSite.childHandler));

            // Register the User Mode LED
            OpenRegistry(new FormInfoPaneSite("MasterTile.UserModeLed",
                            AssignerRegularity.Global,
                            (int)AssignerCategory.Control,
                            0,
                            parentWindow[idx],
                            null,
                            DatabaseListPaneSite.ServerStreamPaneSite.childHandler));

            // The Gate and Comp loops below also index this array, so Focus always pairs with set
            // 0 and Main with set 1. pathCollection must not exceed its two entries or
            // section[set] throws IndexOutOfRangeException.
            string[] section = { "MasterTile.Focus.", "MasterTile.Main." };

            // Indexes lastCategory for the fader Touch variables and idInitialized for the fader
            // Position variables.
            var subIndex = 0;

            // Indexes syncObjectCount. It moves with subIndex here (0 for Focus, 1 for Main) but
            // is reset to 16 and then to 32 for the Gate and Comp meters.
            var gaugeIndex = 0;

            // Create the Touch, Position and Signal registrations for Focus and Main meters.
            foreach (var group in section)
            {
                // Fader on Touch
                OpenRegistry(new CommandTreePaneSite(group + "Fader.Touch",
                                    AssignerRegularity.Global,
                                    (int)AssignerCategory.Control,
                                    0,
                                    lastCategory[subIndex]));

                // Fader Position
                OpenRegistry(new VectorServicePaneSite(group + "Fader.Position",
                                    AssignerRegularity.Global,
                                    (int)AssignerCategory.Control,
                                    0,
                                    idInitialized[subIndex],
                                    null,
                                    null));

                // Signal meters read syncObjectCount 0 for Focus and 1 for Main.
                var meter = new LinePaneSite(group + "Meter.Signal",
                                        AssignerRegularity.Global,
                                        (int)AssignerCategory.Control,
                                        0,
                                        syncObjectCount[gaugeIndex]);
                OpenRegistry(meter);  // for Meter.Signal

                ++gaugeIndex;
                ++subIndex;
            }

            // Gates
            gaugeIndex = 16;
            // Gate meters read syncObjectCount 16 for Focus and 17 for Main.
            for (var set = 0; set < pathCollection; ++set)
            {
                var gate = new ProcessResolverPaneSite(section[set] + "Meter.Gate",
                                AssignerRegularity.Global,
                                (int)AssignerCategory.Control,
                                0,
                                syncObjectCount[gaugeIndex]);
                OpenRegistry(gate);
                ++gaugeIndex;
            }

            // Comps
            gaugeIndex = 32;
            // Comp meters read syncObjectCount 32 for Focus and 33 for Main.
            for (var set = 0; set < pathCollection; ++set)
            {
                var comp = new ProcessSetPaneSite(section[set] + "Meter.Comp",
                                AssignerRegularity.Global,
                                (int)AssignerCategory.Control,
                                0,
                                syncObjectCount[gaugeIndex]);
                OpenRegistry(comp);
                ++gaugeIndex;
            }

            // Register the Automation Display variables.
            OpenRegistry(new IconEventArgsPaneSite("MasterTile.Automation.BitmapDisplay",
                                        AssignerRegularity.Global,
                                        (int)AssignerCategory.Control,
                                        0,
                                        activeOptions[0]));

            // Uses the fixed parentWindow slot 63, one past the User Mode LED at 62. No counter is
            // involved, so moving the LED slots does not move this one.
            OpenRegistry(new FormInfoPaneSite("MasterTile.Automation.Flag",
                AssignerRegularity.Global,
                (int)AssignerCategory.Control,
                0,
                parentWindow[63],
                null,
                DatabaseListPaneSite.ServerStreamPaneSite.childHandler));

            // Runs last, after every switch and variable above has been created and registered.
            RegisterTemplate();
        }

        /// <summary>
        /// Stores the test function templates in the shared BitmapStreamPaneSite instance. It is
        /// static, using only constants, so it stores the same set whatever the tile type: 50 push
        /// switch templates, one mute template, one display template, four encoder templates and
        /// two fader templates.
        /// </summary>
        private static void RegisterTemplate()
        {
            var templateloader = Singleton<BitmapStreamPaneSite>.Instance;

            // Makes one TestPushSwitchFunction template for each index 0 through 49.
            for (var x = 0; x < 50; ++x)
            {
                templateloader.SaveToolbox(new PaneLoaderPaneSite("MasterTile.TestPushSwitchFunction",
                            AssignerRegularity.Global,
                            (int)AssignerCategory.Control,
                            x));
            }

            // Mutes 1 thru 10
            templateloader.SaveToolbox(new ControlDictionaryPaneSite("MasterTile.MuteUserTestPushSwitchFunction",
                    AssignerRegularity.Global,
                    (int)AssignerCategory.Control,
                    0,
                    pathCollection));

            // nodeLength is 1, so this runs once and stores only index 0.
            for (var x = 0; x < nodeLength; ++x)
            {
                templateloader.SaveToolbox(new ControlDictionaryPaneSite("MasterTile.TestPushSwitchFunctionWithDisplay",
                        AssignerRegularity.Global,
                        (int)AssignerCategory.Control,
                        x,
                        pathCollection));
            }

            // Makes one TestEncoderFunction template for each index 0 through 3.
            for (var x = 0; x < addressCollection; ++x)
            {
                templateloader.SaveToolbox(new EditorTablePaneSite("MasterTile.TestEncoderFunction",
                            AssignerRegularity.Global,
                            (int)AssignerCategory.Control,
                            x));
            }

            // Makes fader templates for sets 0 and 1, each given the AttachTemplate values of the
            // Comp, Gate and Signal meter types in that order.
            for (var set = 0; set < pathCollection; ++set)
            {
                templateloader.SaveToolbox(new QueueInvokerPaneSite("MasterTile.TestFaderFunction",
                        AssignerRegularity.Global,
                        (int)AssignerCategory.Control,
                        set,
                        ProcessSetPaneSite.AttachTemplate,
                        ProcessResolverPaneSite.AttachTemplate,
                        LinePaneSite.AttachTemplate));
            }
        }

        /// <summary>
        /// Has an effect only on Rev7 master tiles. The loop starts at index 2 and stops below 3,
        /// so it writes at most reasonPosition[2], and only when Count is at least 3. With Count 3,
        /// entry 2 gets latency; with Count 2 nothing changes.
        /// </summary>
        public override void ToggleAssistant(ushort latency)
        {
            if (RemoveDatabase == TileType.Rev7MasterTile)
            {
                // update the Vu Meter
                for (var index = pathCollection; index < 3 && index < reasonPosition.Count; ++index)
                {
                    reasonPosition[index].EditConfig = latency;
                }
            }
        }
    }
}
