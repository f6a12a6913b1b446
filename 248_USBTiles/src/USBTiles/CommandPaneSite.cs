/*
 * Builds the control tile by creating, in its constructor, a fixed set of switch, touch and
 * position controls, each named "ControlTile..." and bound to an entry of the inherited tables
 * activeCancel, idMap, dataMap and parentWindow. The constructor then registers 32 push-switch and
 * 17 encoder test functions with the shared BitmapStreamPaneSite singleton. EditorTablePaneSite is
 * the encoder test function. Its behaviour depends on the JoinEmulator mode held by
 * ActivityListPaneSite, whose setter stores the mode and then calls JoinActivity. Real values
 * arriving through Input, plus touch and switch events from two child switch functions, update
 * flags that decide which LED arguments go to the displays, and CollatePrepareData caps the value
 * range so a truncated value always indexes the three-colour table.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace USBTiles
{
    /// <summary>
    /// Control tile site. Every child control is created in the constructor, so the order of its
    /// statements is the order in which OpenRegistry and the other calls run.
    /// </summary>
    public class CommandPaneSite : ResourceTreePaneSite
    {
        public const Int32 filterInitialized = 3;
        /// <summary>
        /// The constants 84, 63 and 24 are passed to the base setup calls at the start of the
        /// constructor.
        /// </summary>
        private const Int32 currentColor = 84;
        /// <summary>
        /// Serves two roles: the activeCancel and parentWindow index of FaderTB.Select, and the
        /// first idMap and dataMap index of the bottom encoder row. Changing it moves both.
        /// </summary>
        private const Int32 lockHeader = 20;
        private const Int32 addressCollection = 24;
        /// <summary>
        /// Serves two roles: the activeCancel and parentWindow index of EQ.Select, and the number
        /// of push-switch test functions added in RegisterTemplate. Changing it moves both.
        /// </summary>
        private const Int32 nextPath = 32;
        private const Int32 parentData = 63;
        private const Int32 nodeLength = 2;

        /// <summary>
        /// Initializes a new instance of the CommandPaneSite class.
        /// </summary>
        public CommandPaneSite(Int32 childHandler, ConnectionTokenPaneSite sessionPosition) : base(childHandler, TileType.Control, sessionPosition)
        {
            // These base setup calls run before any child control is created, with the constants
            // above and the pair 2, 0.
            CloneDirectory(currentColor);
            CopyDatabase(parentData);
            SearchPartition(addressCollection);
            PublishDatabase(2, 0);
            // The assigner is fetched once and used for both slot bindings in the loop.
            Assigner assigner = Assigner.TheAssigner;
            Int32 cmdClientDirty = 61;
            // Two slots of the same DCOKStatus characteristic. Slot 0 uses activeCancel[61] and
            // slot 1 uses activeCancel[62], and each is bound by name to the ConsolePowerStatus
            // stereo characteristic at the same slot number.
            for (Int32 slot = 0; slot < 2; slot++)
            {
                new IconAttributePaneSite(this, "ControlTile.Switch.DCOKStatus", 0, AssignerRegularity.RegCharacteristic, slot, activeCancel[cmdClientDirty], null, IconAttributePaneSite.ToolboxTokenPaneSite.childHandler, DatabaseListPaneSite.ServerStreamPaneSite.childHandler, IconAttributePaneSite.PageInfoPaneSite.sessionPosition, null);
                assigner.AssignByName("ControlTile.Switch.DCOKStatus", AssignerRegularity.RegCharacteristic, 0, slot, AssignerControlLocation.Centers, "ConsolePowerStatus", AssignerRegularity.RegStereo, 0, slot, AssignerFunctionLocation.boardQueue);
                cmdClientDirty++;
            }
            // The three counters below, together with cmdClientDirty, are reused by every block
            // that follows. Each block sets its own starting values first, so those starting
            // values alone decide which table entries the block uses.
            String[] activeMonitors;
            Int32 dataAvailable, childConstruction, connectionTime;
            // Each prefix gets a Switch, a Touch and a Position control, all at index 0.
            activeMonitors = new String[]{ "ControlTile.Brightness.Screen.", "ControlTile.Brightness.Surface.", "ControlTile.Brightness.Lights." };
            // Trace: Screen takes activeCancel[5], idMap[1] and dataMap[1]; Surface takes 6, 2 and
            // 2; Lights takes 7, 3 and 3. Entry 0 of idMap and dataMap stays free for the trim
            // controls below.
            cmdClientDirty = 5;
            connectionTime = 1;
            foreach (String command in activeMonitors)
            {
                new IconAttributePaneSite(this, command + "Switch", 0, AssignerRegularity.RegCharacteristic, 0, activeCancel[cmdClientDirty++], null, IconAttributePaneSite.ToolboxTokenPaneSite.sessionPosition, DatabaseListPaneSite.ServerStreamPaneSite.childHandler, IconAttributePaneSite.PageInfoPaneSite.sessionPosition, null);
                // The touch and position controls go through OpenRegistry, while the switch is
                // only constructed with this site as its first argument.
                OpenRegistry(new ReferenceTypePaneSite(command + "Touch", AssignerRegularity.RegCharacteristic, 0, 0, idMap[connectionTime]));
                OpenRegistry(new AspectProviderPaneSite(command + "Position", AssignerRegularity.RegCharacteristic, 0, 0, dataMap[connectionTime], null, null, null));

                connectionTime = connectionTime + 1;
            }
            // Trim uses entry 0 of activeCancel, idMap and dataMap, and its position control also
            // takes parentWindow[64].
            new IconAttributePaneSite(this, "ControlTile.Input.Trim.Switch", 0, AssignerRegularity.RegCharacteristic, 0, activeCancel[0], null, IconAttributePaneSite.ToolboxTokenPaneSite.childHandler, DatabaseListPaneSite.ServerStreamPaneSite.childHandler, IconAttributePaneSite.PageInfoPaneSite.sessionPosition, null);
            OpenRegistry(new ReferenceTypePaneSite("ControlTile.Input.Trim.Touch", AssignerRegularity.RegCharacteristic, 0, 0, idMap[0]));
            OpenRegistry(new AspectProviderPaneSite("ControlTile.Input.Trim.Position", AssignerRegularity.RegCharacteristic, 0, 0, dataMap[0], parentWindow[64], null, null));
            // Each of the following single switches names its own activeCancel and parentWindow
            // entries. Reordering these lines keeps every binding, but editing an index binds the
            // control to a different table entry.
            new IconAttributePaneSite(this, "ControlTile.Input.Solo", 0, AssignerRegularity.RegCharacteristic, 0, activeCancel[1], parentWindow[1], IconAttributePaneSite.ToolboxTokenPaneSite.childHandler, DatabaseListPaneSite.ServerStreamPaneSite.childHandler, IconAttributePaneSite.PageInfoPaneSite.sessionPosition, null);
            new IconAttributePaneSite(this, "ControlTile.Input.Select", 0, AssignerRegularity.RegCharacteristic, 0, activeCancel[2], parentWindow[2], IconAttributePaneSite.ToolboxTokenPaneSite.childHandler, DatabaseListPaneSite.ServerStreamPaneSite.childHandler, IconAttributePaneSite.PageInfoPaneSite.sessionPosition, null);
            new IconAttributePaneSite(this, "ControlTile.Input.Polarity", 0, AssignerRegularity.RegCharacteristic, 0, activeCancel[3], parentWindow[3], IconAttributePaneSite.ToolboxTokenPaneSite.sessionPosition, DatabaseListPaneSite.ServerStreamPaneSite.childHandler, IconAttributePaneSite.PageInfoPaneSite.sessionPosition, null);
            new IconAttributePaneSite(this, "ControlTile.Input.Attention", 0, AssignerRegularity.RegCharacteristic, 0, activeCancel[4], parentWindow[4], IconAttributePaneSite.ToolboxTokenPaneSite.childHandler, DatabaseListPaneSite.ServerStreamPaneSite.childHandler, IconAttributePaneSite.PageInfoPaneSite.sessionPosition, null);
            new IconAttributePaneSite(this, "ControlTile.Time.Select", 0, AssignerRegularity.RegCharacteristic, 0, activeCancel[9], parentWindow[9], IconAttributePaneSite.ToolboxTokenPaneSite.childHandler, DatabaseListPaneSite.ServerStreamPaneSite.childHandler, IconAttributePaneSite.PageInfoPaneSite.sessionPosition, null);
            new IconAttributePaneSite(this, "ControlTile.Time.DelayIn", 0, AssignerRegularity.RegCharacteristic, 0, activeCancel[10], parentWindow[10], IconAttributePaneSite.ToolboxTokenPaneSite.sessionPosition, DatabaseListPaneSite.ServerStreamPaneSite.childHandler, IconAttributePaneSite.PageInfoPaneSite.sessionPosition, null);
            new IconAttributePaneSite(this, "ControlTile.Time.AllPassIn", 0, AssignerRegularity.RegCharacteristic, 0, activeCancel[11], parentWindow[11], IconAttributePaneSite.ToolboxTokenPaneSite.sessionPosition, DatabaseListPaneSite.ServerStreamPaneSite.childHandler, IconAttributePaneSite.PageInfoPaneSite.sessionPosition, null);
            new IconAttributePaneSite(this, "ControlTile.Setup.Select", 0, AssignerRegularity.RegCharacteristic, 0, activeCancel[12], parentWindow[12], IconAttributePaneSite.ToolboxTokenPaneSite.childHandler, DatabaseListPaneSite.ServerStreamPaneSite.childHandler, IconAttributePaneSite.PageInfoPaneSite.sessionPosition, null);
            new IconAttributePaneSite(this, "ControlTile.Aux.Select", 0, AssignerRegularity.RegCharacteristic, 0, activeCancel[17], parentWindow[17], IconAttributePaneSite.ToolboxTokenPaneSite.childHandler, DatabaseListPaneSite.ServerStreamPaneSite.childHandler, IconAttributePaneSite.PageInfoPaneSite.sessionPosition, null);
            new IconAttributePaneSite(this, "ControlTile.Stem.Select", 0, AssignerRegularity.RegCharacteristic, 0, activeCancel[18], parentWindow[18], IconAttributePaneSite.ToolboxTokenPaneSite.childHandler, DatabaseListPaneSite.ServerStreamPaneSite.childHandler, IconAttributePaneSite.PageInfoPaneSite.sessionPosition, null);
            new IconAttributePaneSite(this, "ControlTile.Master.Select", 0, AssignerRegularity.RegCharacteristic, 0, activeCancel[19], parentWindow[19], IconAttributePaneSite.ToolboxTokenPaneSite.childHandler, DatabaseListPaneSite.ServerStreamPaneSite.childHandler, IconAttributePaneSite.PageInfoPaneSite.sessionPosition, null);
            new IconAttributePaneSite(this, "ControlTile.FaderTB.Select", 0, AssignerRegularity.RegCharacteristic, 0, activeCancel[lockHeader], parentWindow[lockHeader], IconAttributePaneSite.ToolboxTokenPaneSite.childHandler, DatabaseListPaneSite.ServerStreamPaneSite.childHandler, IconAttributePaneSite.PageInfoPaneSite.sessionPosition, null);
            new IconAttributePaneSite(this, "ControlTile.VCA_MG.Select", 0, AssignerRegularity.RegCharacteristic, 0, activeCancel[21], parentWindow[21], IconAttributePaneSite.ToolboxTokenPaneSite.childHandler, DatabaseListPaneSite.ServerStreamPaneSite.childHandler, IconAttributePaneSite.PageInfoPaneSite.sessionPosition, null);
            new IconAttributePaneSite(this, "ControlTile.Home.Select", 0, AssignerRegularity.RegCharacteristic, 0, activeCancel[22], parentWindow[22], IconAttributePaneSite.ToolboxTokenPaneSite.sessionPosition, DatabaseListPaneSite.ServerStreamPaneSite.childHandler, IconAttributePaneSite.PageInfoPaneSite.sessionPosition, null);
            new IconAttributePaneSite(this, "ControlTile.EQ.Select", 0, AssignerRegularity.RegCharacteristic, 0, activeCancel[nextPath], parentWindow[nextPath], IconAttributePaneSite.ToolboxTokenPaneSite.childHandler, DatabaseListPaneSite.ServerStreamPaneSite.childHandler, IconAttributePaneSite.PageInfoPaneSite.sessionPosition, null);
            new IconAttributePaneSite(this, "ControlTile.EQ.FiltersIn", 0, AssignerRegularity.RegCharacteristic, 0, activeCancel[33], parentWindow[33], IconAttributePaneSite.ToolboxTokenPaneSite.sessionPosition, DatabaseListPaneSite.ServerStreamPaneSite.childHandler, IconAttributePaneSite.PageInfoPaneSite.sessionPosition, null);
            new IconAttributePaneSite(this, "ControlTile.EQ.EqIn", 0, AssignerRegularity.RegCharacteristic, 0, activeCancel[34], parentWindow[34], IconAttributePaneSite.ToolboxTokenPaneSite.sessionPosition, DatabaseListPaneSite.ServerStreamPaneSite.childHandler, IconAttributePaneSite.PageInfoPaneSite.sessionPosition, null);
            new IconAttributePaneSite(this, "ControlTile.Insert.Select", 0, AssignerRegularity.RegCharacteristic, 0, activeCancel[36], parentWindow[36], IconAttributePaneSite.ToolboxTokenPaneSite.childHandler, DatabaseListPaneSite.ServerStreamPaneSite.childHandler, IconAttributePaneSite.PageInfoPaneSite.sessionPosition, null);
            new IconAttributePaneSite(this, "ControlTile.Insert.In", 0, AssignerRegularity.RegCharacteristic, 0, activeCancel[37], parentWindow[37], IconAttributePaneSite.ToolboxTokenPaneSite.childHandler, DatabaseListPaneSite.ServerStreamPaneSite.childHandler, IconAttributePaneSite.PageInfoPaneSite.sessionPosition, null);
            new IconAttributePaneSite(this, "ControlTile.Insert.A", 0, AssignerRegularity.RegCharacteristic, 0, activeCancel[38], parentWindow[38], IconAttributePaneSite.ToolboxTokenPaneSite.childHandler, DatabaseListPaneSite.ServerStreamPaneSite.childHandler, IconAttributePaneSite.PageInfoPaneSite.sessionPosition, null);
            new IconAttributePaneSite(this, "ControlTile.Insert.B", 0, AssignerRegularity.RegCharacteristic, 0, activeCancel[39], parentWindow[39], IconAttributePaneSite.ToolboxTokenPaneSite.childHandler, DatabaseListPaneSite.ServerStreamPaneSite.childHandler, IconAttributePaneSite.PageInfoPaneSite.sessionPosition, null);
            // The four Dynamics Select, CompIn, CompSolo and CompTube lines pair activeCancel 52
            // to 55 with parentWindow 51 to 54, so their two indices are not equal as they are on
            // most lines.
            new IconAttributePaneSite(this, "ControlTile.Dynamics.Select", 0, AssignerRegularity.RegCharacteristic, 0, activeCancel[52], parentWindow[51], IconAttributePaneSite.ToolboxTokenPaneSite.childHandler, DatabaseListPaneSite.ServerStreamPaneSite.childHandler, IconAttributePaneSite.PageInfoPaneSite.sessionPosition, null);
            new IconAttributePaneSite(this, "ControlTile.Dynamics.CompIn", 0, AssignerRegularity.RegCharacteristic, 0, activeCancel[53], parentWindow[52], IconAttributePaneSite.ToolboxTokenPaneSite.sessionPosition, DatabaseListPaneSite.ServerStreamPaneSite.childHandler, IconAttributePaneSite.PageInfoPaneSite.sessionPosition, null);
            new IconAttributePaneSite(this, "ControlTile.Dynamics.CompSolo", 0, AssignerRegularity.RegCharacteristic, 0, activeCancel[54], parentWindow[53], IconAttributePaneSite.ToolboxTokenPaneSite.childHandler, DatabaseListPaneSite.ServerStreamPaneSite.childHandler, IconAttributePaneSite.PageInfoPaneSite.sessionPosition, null);
            new IconAttributePaneSite(this, "ControlTile.Dynamics.CompTube", 0, AssignerRegularity.RegCharacteristic, 0, activeCancel[55], parentWindow[54], IconAttributePaneSite.ToolboxTokenPaneSite.childHandler, DatabaseListPaneSite.ServerStreamPaneSite.childHandler, IconAttributePaneSite.PageInfoPaneSite.sessionPosition, null);
            new IconAttributePaneSite(this, "ControlTile.Dynamics.GateIn", 0, AssignerRegularity.RegCharacteristic, 0, activeCancel[35], parentWindow[35], IconAttributePaneSite.ToolboxTokenPaneSite.sessionPosition, DatabaseListPaneSite.ServerStreamPaneSite.childHandler, IconAttributePaneSite.PageInfoPaneSite.sessionPosition, null);
            new IconAttributePaneSite(this, "ControlTile.Dynamics.GateSolo", 0, AssignerRegularity.RegCharacteristic, 0, activeCancel[16], parentWindow[16], IconAttributePaneSite.ToolboxTokenPaneSite.childHandler, DatabaseListPaneSite.ServerStreamPaneSite.childHandler, IconAttributePaneSite.PageInfoPaneSite.sessionPosition, null);
            new IconAttributePaneSite(this, "ControlTile.Dynamics.GateExpander", 0, AssignerRegularity.RegCharacteristic, 0, activeCancel[14], parentWindow[14], IconAttributePaneSite.ToolboxTokenPaneSite.childHandler, DatabaseListPaneSite.ServerStreamPaneSite.childHandler, IconAttributePaneSite.PageInfoPaneSite.sessionPosition, null);
            new IconAttributePaneSite(this, "ControlTile.Pan.Select", 0, AssignerRegularity.RegCharacteristic, 0, activeCancel[13], parentWindow[13], IconAttributePaneSite.ToolboxTokenPaneSite.childHandler, DatabaseListPaneSite.ServerStreamPaneSite.childHandler, IconAttributePaneSite.PageInfoPaneSite.sessionPosition, null);
            new IconAttributePaneSite(this, "ControlTile.Context.TopLeft", 0, AssignerRegularity.RegCharacteristic, 0, activeCancel[48], parentWindow[48], IconAttributePaneSite.ToolboxTokenPaneSite.childHandler, DatabaseListPaneSite.ServerStreamPaneSite.childHandler, IconAttributePaneSite.PageInfoPaneSite.sessionPosition, null);
            new IconAttributePaneSite(this, "ControlTile.Context.BottomLeft", 0, AssignerRegularity.RegCharacteristic, 0, activeCancel[49], parentWindow[49], IconAttributePaneSite.ToolboxTokenPaneSite.childHandler, DatabaseListPaneSite.ServerStreamPaneSite.childHandler, IconAttributePaneSite.PageInfoPaneSite.sessionPosition, null);
            new IconAttributePaneSite(this, "ControlTile.Context.BottomRight", 0, AssignerRegularity.RegCharacteristic, 0, activeCancel[50], parentWindow[50], IconAttributePaneSite.ToolboxTokenPaneSite.childHandler, DatabaseListPaneSite.ServerStreamPaneSite.childHandler, IconAttributePaneSite.PageInfoPaneSite.sessionPosition, null);
            // Context.Switch passes null where the other single switches pass a parentWindow
            // entry. The context touch and position controls use entry 23 of idMap and dataMap,
            // and the position control also takes parentWindow[82].
            new IconAttributePaneSite(this, "ControlTile.Context.Switch", 0, AssignerRegularity.RegCharacteristic, 0, activeCancel[51], null, IconAttributePaneSite.ToolboxTokenPaneSite.childHandler, DatabaseListPaneSite.ServerStreamPaneSite.childHandler, IconAttributePaneSite.PageInfoPaneSite.sessionPosition, null);
            OpenRegistry(new ReferenceTypePaneSite("ControlTile.Context.Touch", AssignerRegularity.RegCharacteristic, 0, 0, idMap[23]));
            OpenRegistry(new AspectProviderPaneSite("ControlTile.Context.Position", AssignerRegularity.RegCharacteristic, 0, 0, dataMap[23], parentWindow[82], null, null));
            // Each encoder row declares its variable before a bare block. The loop uses that
            // variable to hand each position control to the switch of the same encoder.
            PartitionCollectionPaneSite addinClient;
            {
                // Trace for the left row: encoder 1 uses idMap and dataMap[4], parentWindow[67]
                // and activeCancel[23]. Encoder 3 uses 6, 69 and 25, and encoder 6 uses 9, 72 and
                // 28.
                connectionTime = 4;
                dataAvailable = 67;
                cmdClientDirty = 23;
                // The bounds are inclusive and start at 1, so there are six encoders. The loop
                // counter is passed as the index argument of all three controls of each encoder.
                for (childConstruction = 1; childConstruction <= 6; childConstruction++)
                {
                    OpenRegistry(new ReferenceTypePaneSite("ControlTile.Encoder.ScreenLeft.Touch", AssignerRegularity.RegCharacteristic, 0, childConstruction, idMap[connectionTime]));
                    // The position control is created and registered before its switch because the
                    // switch takes it as its last argument.
                    addinClient = new PartitionCollectionPaneSite("ControlTile.Encoder.ScreenLeft.Position", AssignerRegularity.RegCharacteristic, 0, childConstruction, dataMap[connectionTime], parentWindow[dataAvailable++], null);
                    OpenRegistry(addinClient);
                    new IconAttributePaneSite(this, "ControlTile.Encoder.ScreenLeft.Switch", AssignerRegularity.RegCharacteristic, 0, childConstruction, activeCancel[cmdClientDirty++], null, IconAttributePaneSite.ToolboxTokenPaneSite.sessionPosition, DatabaseListPaneSite.ServerStreamPaneSite.childHandler, IconAttributePaneSite.PageInfoPaneSite.sessionPosition, addinClient);

                    connectionTime = connectionTime + 1;
                }
            }
            PartitionCollectionPaneSite addinsClient;
            {
                // Right row: idMap and dataMap 12 to 17, parentWindow 76 to 81, and activeCancel
                // 42 to 47.
                connectionTime = 12;
                dataAvailable = 76;
                cmdClientDirty = 42;
                for (childConstruction = 1; childConstruction <= 6; childConstruction++)
                {
                    OpenRegistry(new ReferenceTypePaneSite("ControlTile.Encoder.ScreenRight.Touch", AssignerRegularity.RegCharacteristic, 0, childConstruction, idMap[connectionTime]));
                    addinsClient = new PartitionCollectionPaneSite("ControlTile.Encoder.ScreenRight.Position", AssignerRegularity.RegCharacteristic, 0, childConstruction, dataMap[connectionTime], parentWindow[dataAvailable++], null);
                    OpenRegistry(addinsClient);
                    new IconAttributePaneSite(this, "ControlTile.Encoder.ScreenRight.Switch", AssignerRegularity.RegCharacteristic, 0, childConstruction, activeCancel[cmdClientDirty++], null, IconAttributePaneSite.ToolboxTokenPaneSite.sessionPosition, DatabaseListPaneSite.ServerStreamPaneSite.childHandler, IconAttributePaneSite.PageInfoPaneSite.sessionPosition, addinsClient);

                    connectionTime = connectionTime + 1;
                }
            }
            PartitionCollectionPaneSite bottomClient;
            {
                // Bottom row of three encoders: idMap and dataMap 20 to 22, parentWindow 73 to 75,
                // and activeCancel 29 to 31. Its parentWindow range sits numerically between the
                // left and right rows even though this row is built last.
                connectionTime = lockHeader;
                dataAvailable = 73;
                cmdClientDirty = 29;
                for (childConstruction = 1; childConstruction <= 3; childConstruction++)
                {
                    OpenRegistry(new ReferenceTypePaneSite("ControlTile.Encoder.ScreenBottom.Touch", AssignerRegularity.RegCharacteristic, 0, childConstruction, idMap[connectionTime]));
                    bottomClient = new PartitionCollectionPaneSite("ControlTile.Encoder.ScreenBottom.Position", AssignerRegularity.RegCharacteristic, 0, childConstruction, dataMap[connectionTime], parentWindow[dataAvailable++], null);
                    OpenRegistry(bottomClient);
                    new IconAttributePaneSite(this, "ControlTile.Encoder.ScreenBottom.Switch", AssignerRegularity.RegCharacteristic, 0, childConstruction, activeCancel[cmdClientDirty++], null, IconAttributePaneSite.ToolboxTokenPaneSite.sessionPosition, DatabaseListPaneSite.ServerStreamPaneSite.childHandler, IconAttributePaneSite.PageInfoPaneSite.sessionPosition, bottomClient);

                    connectionTime = connectionTime + 1;
                }
            }
            // Runs after every child control of the tile has been created.
            RegisterTemplate();
        }
        /// <summary>
        /// Adds test functions to the process-wide BitmapStreamPaneSite instance, so every
        /// construction of a CommandPaneSite repeats these 49 SaveToolbox calls on that same
        /// instance.
        /// </summary>
        private void RegisterTemplate()
        {
            BitmapStreamPaneSite CmdClientDirty = Singleton<BitmapStreamPaneSite>.Instance;
            // The bounds are inclusive and start at 1: indices 1 to 32 give 32 push-switch test
            // functions.
            for (int tab = 1; tab <= nextPath; tab++)
            {
                CmdClientDirty.SaveToolbox(new PaneLoaderPaneSite("ControlTile.TestPushSwitchFunction", AssignerRegularity.RegCharacteristic, 0, tab));
            }
            // Indices 1 to 17 give 17 EditorTablePaneSite encoder test functions, each built with
            // its own index.
            for (int tab = 1; tab <= 17; tab++)
            {
                CmdClientDirty.SaveToolbox(new EditorTablePaneSite("ControlTile.TestEncoderFunction", AssignerRegularity.RegCharacteristic, 0, tab));
            }
        }
        /// <summary>
        /// Assigns the given value to EditConfig on each item of the inherited reasonPosition
        /// collection. The foreach casts every item to FormManagerPaneSite, so an item of another
        /// type throws InvalidCastException.
        /// </summary>
        public override void ToggleAssistant(UInt16 childHandler)
        {
            foreach (FormManagerPaneSite implementation in reasonPosition) { implementation.EditConfig = childHandler; }
        }
    }
    /// <summary>
    /// Base for the test functions. It holds the test mode and lets a subclass react to a mode
    /// change through JoinActivity.
    /// </summary>
    public abstract class ActivityListPaneSite : AssignerFunction
    {
        /// <summary>
        /// Written only through the JoinEmulator setter, so every change also triggers
        /// JoinActivity.
        /// </summary>
        private TileTestModeType testMode;
        internal abstract void JoinActivity();
        /// <summary>
        /// Fixes the display options of every test function: channel display, list input and output
        /// validity, PEQBoost units, a green LED colour and a final true flag.
        /// </summary>
        protected ActivityListPaneSite(String childHandler, AssignerRegularity sessionPosition, Int32 idInstance, Int32 userDataAvailable) : base(childHandler, sessionPosition, idInstance, userDataAvailable, DisplayAs.Channel, null, InputValidity.List, OutputValidity.List, DisplayUnits.PEQBoost, LedColourType.green, true) { }
        /// <summary>
        /// Static and read-only, so every instance sends this same object. It carries the
        /// extraTimeout status with amber over green.
        /// </summary>
        protected static readonly ValueEventArgs syncObjectInitialized = new LedValueEventArgs(LedStatus.extraTimeout, LedColourType.amber, LedColourType.green);
        /// <summary>
        /// Shared by all instances as well. It carries the mediaSelfClosure status with green over
        /// green.
        /// </summary>
        protected static readonly ValueEventArgs keywordsCollection = new LedValueEventArgs(LedStatus.mediaSelfClosure, LedColourType.green, LedColourType.green);
        /// <summary>
        /// The setter calls JoinActivity on every assignment, even when the same mode is set again.
        /// For EditorTablePaneSite that reapplies the mode's LED state and resets the stored value
        /// to 0.
        /// </summary>
        public virtual TileTestModeType JoinEmulator { get { return testMode; } set { testMode = value; JoinActivity(); } }
        /// <summary>
        /// Builds a fresh argument on each call, with the extraTimeout status and the given colour
        /// over green, unlike the shared static arguments above.
        /// </summary>
        public virtual void ReduceToolbox(LedColourType childHandler) { this.SendToDisplays(new LedValueEventArgs(LedStatus.extraTimeout, childHandler, LedColourType.green)); }
    }
    /// <summary>
    /// Encoder test function. In fader mode it shows a colour chosen by the integer part of the
    /// incoming value; in ring mode and on switch presses it shows the amber or green state.
    /// </summary>
    public class EditorTablePaneSite : ActivityListPaneSite
    {
        /// <summary>
        /// Integer part of the last real value taken in fader mode, used as the index into
        /// lastVariable.
        /// </summary>
        private Int32 nodeTable;
        /// <summary>
        /// Set while the touch control is held. It is only changed in fader mode.
        /// </summary>
        private Boolean banId;
        /// <summary>
        /// Set while the switch is held, in every mode.
        /// </summary>
        private Boolean donorIndex;
        /// <summary>
        /// Chooses amber when true and green when false whenever AgeQueue is given it.
        /// </summary>
        private Boolean visibilityPEQ;
        /// <summary>
        /// The two child switch functions share this function's regularity and indices, differ only
        /// by the ".Touch" and ".Switch" suffixes, and send their events to AllocateAssembly and
        /// SaveAddin.
        /// </summary>
        public EditorTablePaneSite(String childHandler, AssignerRegularity sessionPosition, Int32 idInstance, Int32 userDataAvailable) :base(childHandler, sessionPosition, idInstance, userDataAvailable)
        {
            // Setup child controls
            new EventSwitchAssignerFunction(childHandler + ".Touch", sessionPosition, idInstance, userDataAvailable, AllocateAssembly);
            new EventSwitchAssignerFunction(childHandler + ".Switch", sessionPosition, idInstance, userDataAvailable, SaveAddin);
        }
        /// <summary>
        /// Index 0 is red, 1 is yellow and 2 is blue, each shown over green with the extraTimeout
        /// status.
        /// </summary>
        private static readonly ValueEventArgs[] lastVariable = new ValueEventArgs[] { new LedValueEventArgs(LedStatus.extraTimeout, LedColourType.red, LedColourType.green), new LedValueEventArgs(LedStatus.extraTimeout, LedColourType.yellow, LedColourType.green), new LedValueEventArgs(LedStatus.extraTimeout, LedColourType.blue, LedColourType.green) };
        /// <summary>
        /// Works out to 3 minus 0.01, that is 2.99. Used as the range maximum, it makes the integer
        /// cast in ChangeStatus yield at most 2, the last valid index.
        /// </summary>
        private static readonly Double filterEnabled = lastVariable.Length - 0.01; // Prevents end of range statement
        /// <summary>
        /// Fader mode selects green and ring mode amber; any other mode keeps the previous choice.
        /// After showing it, the stored value is reset to 0, so an incoming value from 0 up to 0.99
        /// is then ignored as unchanged.
        /// </summary>
        internal override void JoinActivity()
        {
            switch (JoinEmulator)
            {
                case TileTestModeType.fader: visibilityPEQ = false; break;
                case TileTestModeType.ring: visibilityPEQ = true; break;
            }
            AgeQueue(visibilityPEQ);
            nodeTable = 0;
        }
        /// <summary>
        /// Values that are not real values are dropped. A real value first updates the colour state
        /// and is then forwarded to the displays unchanged.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
            RealValueEventArgs realValue = e as RealValueEventArgs;
            if (realValue != null)
            {
                ChangeStatus(realValue);
                this.SendToDisplays(realValue);
            }
        }
        /// <summary>
        /// The cast truncates toward zero, so 1.7 becomes 1. Trace: with a stored value of 0, an
        /// input of 2.3 stores 2 and, while touched and with the switch released, sends blue. A
        /// later 2.8 also gives 2 and sends nothing.
        /// </summary>
        private void ChangeStatus(RealValueEventArgs childHandler)
        {
            if (JoinEmulator != TileTestModeType.fader) return;
            Int32 CmdClientDirty = (Int32)childHandler.RealValue;
            if (CmdClientDirty == nodeTable) return;
            nodeTable = CmdClientDirty;
            if (banId && !donorIndex) ResolveResource();
        }
        /// <summary>
        /// Touch handler, active only in fader mode. Touching shows the colour for the stored value
        /// at once. Releasing restores the amber or green state chosen by the switch toggle.
        /// </summary>
        private void AllocateAssembly(EventSwitchAssignerFunction childHandler, SwitchValueEventArgs sessionPosition)
        {
            if (JoinEmulator != TileTestModeType.fader) return;
            switch (sessionPosition.SwitchValue)
            {
                case SwitchEventType.on: banId = true; ResolveResource(); break;
                case SwitchEventType.off:  banId = false; AgeQueue(visibilityPEQ); break;
            }
        }
        /// <summary>
        /// Switch handler. The held flag is tracked in every mode. On press, fader mode flips the
        /// amber or green choice and shows it, ring mode forces green without changing that choice,
        /// and autoRangeSelect does nothing further.
        /// </summary>
        private void SaveAddin(EventSwitchAssignerFunction childHandler, SwitchValueEventArgs sessionPosition)
        {
            switch (sessionPosition.SwitchValue)
            {
                case SwitchEventType.on:
                    donorIndex = true;
                    switch (JoinEmulator)
                    {
                        case TileTestModeType.autoRangeSelect: break;
                        case TileTestModeType.fader: visibilityPEQ = !visibilityPEQ; AgeQueue(visibilityPEQ); break;
                        case TileTestModeType.ring: AgeQueue(false); break;
                    }
                    break;
                case SwitchEventType.off: donorIndex = false; break;
            }
        }
        /// <summary>
        /// True sends the shared amber argument and false sends the shared green one.
        /// </summary>
        private void AgeQueue(Boolean childHandler) { this.SendToDisplays(childHandler ? syncObjectInitialized : keywordsCollection); }
        /// <summary>
        /// Relies on the stored value staying between 0 and 2, which the range set in
        /// CollatePrepareData provides.
        /// </summary>
        private void ResolveResource() { this.SendToDisplays(lastVariable[nodeTable]); }
        /// <summary>
        /// Creates the prepare arguments on first use. If PrepareData already holds another type,
        /// the as cast gives null and the next assignment throws NullReferenceException.
        /// </summary>
        protected override void CollatePrepareData()
        {
            if (PrepareData == null) PrepareData = new RealPrepareEventArgs();
            RealPrepareEventArgs CmdClientDirty = PrepareData as RealPrepareEventArgs;
            // Both travel and scaled ranges are set to 0 through 2.99 before the base call, so the
            // base class sees the capped range.
            CmdClientDirty.TravelMin = CmdClientDirty.ScaledMin = 0;
            CmdClientDirty.TravelMax = CmdClientDirty.ScaledMax = filterEnabled;
            base.CollatePrepareData();
        }
    }
}
