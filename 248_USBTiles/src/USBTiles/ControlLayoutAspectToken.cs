/*
 * Builds the fixed control set of one encoder-type tile. The constructor passes a few constant
 * counts to base setup calls, then creates switch, touch and position tokens under "ControlTile.*"
 * names, each bound by a hard-coded index to a slot of the inherited syncObjectDisposed,
 * namesDisposed, queryLength or cancelCount fields. Switch tokens are built with new and not kept;
 * they receive this tile as their first argument. Touch and position tokens are handed to
 * LoadStream. The two DCOK status switches are also tied through the global Assigner to
 * "ConsolePowerStatus", and after every control exists DetachMemory registers test functions with
 * the shared DeploymentInfoAspectToken singleton.
 */
namespace USBTiles
{
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Slot map used by the constructor: syncObjectDisposed 0–7, 9–14, 16–39, 42–55 and 61–62;
    /// queryLength and cancelCount 0–9, 12–17 and 20–23; namesDisposed mostly equal to the switch
    /// slot, plus 64 and 67–82 for position tokens. A new control needs a slot that no entry here
    /// already reads.
    /// </summary>
    public class ControlLayoutAspectToken : TemplateInfoAspectToken
    {
        public const int urlEnabled = 3;

        private const int reasonCount = 84;

        /// <summary>
        /// Serves both as the FaderTB.Select slot and as the first queryLength and cancelCount
        /// index of the three ScreenBottom encoders (20, 21, 22).
        /// </summary>
        private const int messageToken = 20;

        /// <summary>
        /// Passed to ResolveGroup; the highest queryLength and cancelCount index the constructor
        /// reads is 23, one below this value.
        /// </summary>
        private const int currentNode = 24;

        /// <summary>
        /// Serves both as the EQ.Select slot and as the number of TestPushSwitchFunction instances
        /// DetachMemory registers (indexes 1 to 32).
        /// </summary>
        private const int rootNames = 32;

        /// <summary>
        /// Passed to UpdateBookmark; the highest syncObjectDisposed index the constructor reads is
        /// 62, one below this value.
        /// </summary>
        private const int parentKeywords = 63;

        /// <summary>
        /// Number of DCOKStatus switch instances; starting at slot 61, they take
        /// syncObjectDisposed[61] and [62], so a value of 3 would also read slot 63.
        /// </summary>
        private const int lockCache = 2;

        /// <summary>
        /// queryID and activeFont go to the base together with TileType.Encoder. Every control
        /// below is keyed by a name, the LocalPersistedValue regularity and an instance index.
        /// </summary>
        public ControlLayoutAspectToken(int queryID, BuilderSettingsAspectToken activeFont)
            : base(queryID, PRIRORA.NetworkTypes.TileType.Encoder, activeFont)
        {
            // These four calls take 84, 63, 24 and the pair 2, 0, and they run before any
            // inherited slot field is read below.
            this.RegisterDisk(reasonCount);
            this.UpdateBookmark(parentKeywords);
            this.ResolveGroup(currentNode);
            this.DetachAssistant(2, 0);

            PRIRORA.AssignerLib.Assigner assigner = PRIRORA.AssignerLib.Assigner.TheAssigner;
            // Start slot for the DCOK switches; the same variable later serves as the slot cursor
            // of the ScreenLeft and ScreenRight loops.
            int treeNodeId = 61;
            for (int ts = 0; ts < lockCache; ++ts)
            {
                // The object is not stored, so any effect of creating it comes from its
                // constructor, which is given this tile.
                new RegistryListAspectToken(this, "ControlTile.Switch.DCOKStatus", 0, PRIRORA.NetworkTypes.AssignerRegularity.LocalPersistedValue, ts, this.syncObjectDisposed[treeNodeId], null, RegistryListAspectToken.MenuItemSerializerAspectToken.queryID, ProcessResolverAspectToken.FunctionLoaderAspectToken.queryID, RegistryListAspectToken.XmlFileTypeAspectToken.activeFont, null);
                // Binds local DCOKStatus instance ts, as an output control, to global
                // ConsolePowerStatus instance ts, as an output function, so the instances pair by
                // index (0 with 0, 1 with 1).
                assigner.AssignByName("ControlTile.Switch.DCOKStatus", PRIRORA.NetworkTypes.AssignerRegularity.LocalPersistedValue, 0, ts, PRIRORA.NetworkTypes.AssignerControlLocation.OutputControl, "ConsolePowerStatus", PRIRORA.NetworkTypes.AssignerRegularity.GlobalValue, 0, ts, PRIRORA.NetworkTypes.AssignerFunctionLocation.OutputFunction);
                ++treeNodeId;
            }

            string[] switchBase = new string[] { "ControlTile.Brightness.Screen.", "ControlTile.Brightness.Surface.", "ControlTile.Brightness.Lights." };
            // ts3 walks syncObjectDisposed 5, 6, 7 and id walks queryLength and cancelCount 1, 2,
            // 3, one step per prefix in array order: Screen, Surface, Lights.
            int ts3 = 5;
            int id = 1;
            foreach (string baseName in switchBase)
            {
                // Brightness switches pass MenuItemSerializerAspectToken.activeFont and no names
                // slot.
                new RegistryListAspectToken(this, baseName + "Switch", 0, PRIRORA.NetworkTypes.AssignerRegularity.LocalPersistedValue, 0, this.syncObjectDisposed[ts3], null, RegistryListAspectToken.MenuItemSerializerAspectToken.activeFont, ProcessResolverAspectToken.FunctionLoaderAspectToken.queryID, RegistryListAspectToken.XmlFileTypeAspectToken.activeFont, null);
                this.LoadStream(new ViewHelperAspectToken(baseName + "Touch", PRIRORA.NetworkTypes.AssignerRegularity.LocalPersistedValue, 0, 0, this.queryLength[id]));
                // Unlike Trim and Context, the brightness position tokens get no namesDisposed
                // entry.
                this.LoadStream(new SymbolTableAspectToken(baseName + "Position", PRIRORA.NetworkTypes.AssignerRegularity.LocalPersistedValue, 0, 0, this.cancelCount[id], null, null, null));
                ++id;
                ++ts3;
            }

            // Trim uses index 0 in syncObjectDisposed, queryLength and cancelCount; its position
            // token is the only one that reads namesDisposed[64].
            new RegistryListAspectToken(this, "ControlTile.Input.Trim.Switch", 0, PRIRORA.NetworkTypes.AssignerRegularity.LocalPersistedValue, 0, this.syncObjectDisposed[0], null, RegistryListAspectToken.MenuItemSerializerAspectToken.queryID, ProcessResolverAspectToken.FunctionLoaderAspectToken.queryID, RegistryListAspectToken.XmlFileTypeAspectToken.activeFont, null);
            this.LoadStream(new ViewHelperAspectToken("ControlTile.Input.Trim.Touch", PRIRORA.NetworkTypes.AssignerRegularity.LocalPersistedValue, 0, 0, this.queryLength[0]));
            this.LoadStream(new SymbolTableAspectToken("ControlTile.Input.Trim.Position", PRIRORA.NetworkTypes.AssignerRegularity.LocalPersistedValue, 0, 0, this.cancelCount[0], this.namesDisposed[64], null, null));

            // From here the single-instance switches pair syncObjectDisposed[n] with
            // namesDisposed[n]. The MenuItemSerializerAspectToken argument is .queryID except for
            // Polarity, DelayIn, AllPassIn, Home, FiltersIn, EqIn, CompIn and GateIn, which pass
            // .activeFont.
            new RegistryListAspectToken(this, "ControlTile.Input.Solo", 0, PRIRORA.NetworkTypes.AssignerRegularity.LocalPersistedValue, 0, this.syncObjectDisposed[1], this.namesDisposed[1], RegistryListAspectToken.MenuItemSerializerAspectToken.queryID, ProcessResolverAspectToken.FunctionLoaderAspectToken.queryID, RegistryListAspectToken.XmlFileTypeAspectToken.activeFont, null);
            new RegistryListAspectToken(this, "ControlTile.Input.Select", 0, PRIRORA.NetworkTypes.AssignerRegularity.LocalPersistedValue, 0, this.syncObjectDisposed[2], this.namesDisposed[2], RegistryListAspectToken.MenuItemSerializerAspectToken.queryID, ProcessResolverAspectToken.FunctionLoaderAspectToken.queryID, RegistryListAspectToken.XmlFileTypeAspectToken.activeFont, null);
            new RegistryListAspectToken(this, "ControlTile.Input.Polarity", 0, PRIRORA.NetworkTypes.AssignerRegularity.LocalPersistedValue, 0, this.syncObjectDisposed[3], this.namesDisposed[3], RegistryListAspectToken.MenuItemSerializerAspectToken.activeFont, ProcessResolverAspectToken.FunctionLoaderAspectToken.queryID, RegistryListAspectToken.XmlFileTypeAspectToken.activeFont, null);
            new RegistryListAspectToken(this, "ControlTile.Input.Attention", 0, PRIRORA.NetworkTypes.AssignerRegularity.LocalPersistedValue, 0, this.syncObjectDisposed[4], this.namesDisposed[4], RegistryListAspectToken.MenuItemSerializerAspectToken.queryID, ProcessResolverAspectToken.FunctionLoaderAspectToken.queryID, RegistryListAspectToken.XmlFileTypeAspectToken.activeFont, null);

            // The Time group takes slots 9 to 11; no control reads slot 8.
            new RegistryListAspectToken(this, "ControlTile.Time.Select", 0, PRIRORA.NetworkTypes.AssignerRegularity.LocalPersistedValue, 0, this.syncObjectDisposed[9], this.namesDisposed[9], RegistryListAspectToken.MenuItemSerializerAspectToken.queryID, ProcessResolverAspectToken.FunctionLoaderAspectToken.queryID, RegistryListAspectToken.XmlFileTypeAspectToken.activeFont, null);
            new RegistryListAspectToken(this, "ControlTile.Time.DelayIn", 0, PRIRORA.NetworkTypes.AssignerRegularity.LocalPersistedValue, 0, this.syncObjectDisposed[10], this.namesDisposed[10], RegistryListAspectToken.MenuItemSerializerAspectToken.activeFont, ProcessResolverAspectToken.FunctionLoaderAspectToken.queryID, RegistryListAspectToken.XmlFileTypeAspectToken.activeFont, null);
            new RegistryListAspectToken(this, "ControlTile.Time.AllPassIn", 0, PRIRORA.NetworkTypes.AssignerRegularity.LocalPersistedValue, 0, this.syncObjectDisposed[11], this.namesDisposed[11], RegistryListAspectToken.MenuItemSerializerAspectToken.activeFont, ProcessResolverAspectToken.FunctionLoaderAspectToken.queryID, RegistryListAspectToken.XmlFileTypeAspectToken.activeFont, null);

            new RegistryListAspectToken(this, "ControlTile.Setup.Select", 0, PRIRORA.NetworkTypes.AssignerRegularity.LocalPersistedValue, 0, this.syncObjectDisposed[12], this.namesDisposed[12], RegistryListAspectToken.MenuItemSerializerAspectToken.queryID, ProcessResolverAspectToken.FunctionLoaderAspectToken.queryID, RegistryListAspectToken.XmlFileTypeAspectToken.activeFont, null);

            new RegistryListAspectToken(this, "ControlTile.Aux.Select", 0, PRIRORA.NetworkTypes.AssignerRegularity.LocalPersistedValue, 0, this.syncObjectDisposed[17], this.namesDisposed[17], RegistryListAspectToken.MenuItemSerializerAspectToken.queryID, ProcessResolverAspectToken.FunctionLoaderAspectToken.queryID, RegistryListAspectToken.XmlFileTypeAspectToken.activeFont, null);
            new RegistryListAspectToken(this, "ControlTile.Stem.Select", 0, PRIRORA.NetworkTypes.AssignerRegularity.LocalPersistedValue, 0, this.syncObjectDisposed[18], this.namesDisposed[18], RegistryListAspectToken.MenuItemSerializerAspectToken.queryID, ProcessResolverAspectToken.FunctionLoaderAspectToken.queryID, RegistryListAspectToken.XmlFileTypeAspectToken.activeFont, null);
            new RegistryListAspectToken(this, "ControlTile.Master.Select", 0, PRIRORA.NetworkTypes.AssignerRegularity.LocalPersistedValue, 0, this.syncObjectDisposed[19], this.namesDisposed[19], RegistryListAspectToken.MenuItemSerializerAspectToken.queryID, ProcessResolverAspectToken.FunctionLoaderAspectToken.queryID, RegistryListAspectToken.XmlFileTypeAspectToken.activeFont, null);
            new RegistryListAspectToken(this, "ControlTile.FaderTB.Select", 0, PRIRORA.NetworkTypes.AssignerRegularity.LocalPersistedValue, 0, this.syncObjectDisposed[messageToken], this.namesDisposed[messageToken], RegistryListAspectToken.MenuItemSerializerAspectToken.queryID, ProcessResolverAspectToken.FunctionLoaderAspectToken.queryID, RegistryListAspectToken.XmlFileTypeAspectToken.activeFont, null);
            new RegistryListAspectToken(this, "ControlTile.VCA_MG.Select", 0, PRIRORA.NetworkTypes.AssignerRegularity.LocalPersistedValue, 0, this.syncObjectDisposed[21], this.namesDisposed[21], RegistryListAspectToken.MenuItemSerializerAspectToken.queryID, ProcessResolverAspectToken.FunctionLoaderAspectToken.queryID, RegistryListAspectToken.XmlFileTypeAspectToken.activeFont, null);
            new RegistryListAspectToken(this, "ControlTile.Home.Select", 0, PRIRORA.NetworkTypes.AssignerRegularity.LocalPersistedValue, 0, this.syncObjectDisposed[22], this.namesDisposed[22], RegistryListAspectToken.MenuItemSerializerAspectToken.activeFont, ProcessResolverAspectToken.FunctionLoaderAspectToken.queryID, RegistryListAspectToken.XmlFileTypeAspectToken.activeFont, null);

            // rootNames supplies slot 32; EQ, GateIn and Insert together fill 32 to 39 without
            // gaps.
            new RegistryListAspectToken(this, "ControlTile.EQ.Select", 0, PRIRORA.NetworkTypes.AssignerRegularity.LocalPersistedValue, 0, this.syncObjectDisposed[rootNames], this.namesDisposed[rootNames], RegistryListAspectToken.MenuItemSerializerAspectToken.queryID, ProcessResolverAspectToken.FunctionLoaderAspectToken.queryID, RegistryListAspectToken.XmlFileTypeAspectToken.activeFont, null);
            new RegistryListAspectToken(this, "ControlTile.EQ.FiltersIn", 0, PRIRORA.NetworkTypes.AssignerRegularity.LocalPersistedValue, 0, this.syncObjectDisposed[33], this.namesDisposed[33], RegistryListAspectToken.MenuItemSerializerAspectToken.activeFont, ProcessResolverAspectToken.FunctionLoaderAspectToken.queryID, RegistryListAspectToken.XmlFileTypeAspectToken.activeFont, null);
            new RegistryListAspectToken(this, "ControlTile.EQ.EqIn", 0, PRIRORA.NetworkTypes.AssignerRegularity.LocalPersistedValue, 0, this.syncObjectDisposed[34], this.namesDisposed[34], RegistryListAspectToken.MenuItemSerializerAspectToken.activeFont, ProcessResolverAspectToken.FunctionLoaderAspectToken.queryID, RegistryListAspectToken.XmlFileTypeAspectToken.activeFont, null);
            new RegistryListAspectToken(this, "ControlTile.Insert.Select", 0, PRIRORA.NetworkTypes.AssignerRegularity.LocalPersistedValue, 0, this.syncObjectDisposed[36], this.namesDisposed[36], RegistryListAspectToken.MenuItemSerializerAspectToken.queryID, ProcessResolverAspectToken.FunctionLoaderAspectToken.queryID, RegistryListAspectToken.XmlFileTypeAspectToken.activeFont, null);
            new RegistryListAspectToken(this, "ControlTile.Insert.In", 0, PRIRORA.NetworkTypes.AssignerRegularity.LocalPersistedValue, 0, this.syncObjectDisposed[37], this.namesDisposed[37], RegistryListAspectToken.MenuItemSerializerAspectToken.queryID, ProcessResolverAspectToken.FunctionLoaderAspectToken.queryID, RegistryListAspectToken.XmlFileTypeAspectToken.activeFont, null);
            new RegistryListAspectToken(this, "ControlTile.Insert.A", 0, PRIRORA.NetworkTypes.AssignerRegularity.LocalPersistedValue, 0, this.syncObjectDisposed[38], this.namesDisposed[38], RegistryListAspectToken.MenuItemSerializerAspectToken.queryID, ProcessResolverAspectToken.FunctionLoaderAspectToken.queryID, RegistryListAspectToken.XmlFileTypeAspectToken.activeFont, null);
            new RegistryListAspectToken(this, "ControlTile.Insert.B", 0, PRIRORA.NetworkTypes.AssignerRegularity.LocalPersistedValue, 0, this.syncObjectDisposed[39], this.namesDisposed[39], RegistryListAspectToken.MenuItemSerializerAspectToken.queryID, ProcessResolverAspectToken.FunctionLoaderAspectToken.queryID, RegistryListAspectToken.XmlFileTypeAspectToken.activeFont, null);

            // Dynamics Select, CompIn, CompSolo and CompTube pair syncObjectDisposed 52–55 with
            // namesDisposed 51–54, one index lower, whereas GateIn, GateSolo and GateExpander use
            // matching slots again.
            new RegistryListAspectToken(this, "ControlTile.Dynamics.Select", 0, PRIRORA.NetworkTypes.AssignerRegularity.LocalPersistedValue, 0, this.syncObjectDisposed[52], this.namesDisposed[51], RegistryListAspectToken.MenuItemSerializerAspectToken.queryID, ProcessResolverAspectToken.FunctionLoaderAspectToken.queryID, RegistryListAspectToken.XmlFileTypeAspectToken.activeFont, null);
            new RegistryListAspectToken(this, "ControlTile.Dynamics.CompIn", 0, PRIRORA.NetworkTypes.AssignerRegularity.LocalPersistedValue, 0, this.syncObjectDisposed[53], this.namesDisposed[52], RegistryListAspectToken.MenuItemSerializerAspectToken.activeFont, ProcessResolverAspectToken.FunctionLoaderAspectToken.queryID, RegistryListAspectToken.XmlFileTypeAspectToken.activeFont, null);
            new RegistryListAspectToken(this, "ControlTile.Dynamics.CompSolo", 0, PRIRORA.NetworkTypes.AssignerRegularity.LocalPersistedValue, 0, this.syncObjectDisposed[54], this.namesDisposed[53], RegistryListAspectToken.MenuItemSerializerAspectToken.queryID, ProcessResolverAspectToken.FunctionLoaderAspectToken.queryID, RegistryListAspectToken.XmlFileTypeAspectToken.activeFont, null);
            new RegistryListAspectToken(this, "ControlTile.Dynamics.CompTube", 0, PRIRORA.NetworkTypes.AssignerRegularity.LocalPersistedValue, 0, this.syncObjectDisposed[55], this.namesDisposed[54], RegistryListAspectToken.MenuItemSerializerAspectToken.queryID, ProcessResolverAspectToken.FunctionLoaderAspectToken.queryID, RegistryListAspectToken.XmlFileTypeAspectToken.activeFont, null);
            // The gate switches take lower slots (35, 16, 14) instead of continuing after 55.
            new RegistryListAspectToken(this, "ControlTile.Dynamics.GateIn", 0, PRIRORA.NetworkTypes.AssignerRegularity.LocalPersistedValue, 0, this.syncObjectDisposed[35], this.namesDisposed[35], RegistryListAspectToken.MenuItemSerializerAspectToken.activeFont, ProcessResolverAspectToken.FunctionLoaderAspectToken.queryID, RegistryListAspectToken.XmlFileTypeAspectToken.activeFont, null);
            new RegistryListAspectToken(this, "ControlTile.Dynamics.GateSolo", 0, PRIRORA.NetworkTypes.AssignerRegularity.LocalPersistedValue, 0, this.syncObjectDisposed[16], this.namesDisposed[16], RegistryListAspectToken.MenuItemSerializerAspectToken.queryID, ProcessResolverAspectToken.FunctionLoaderAspectToken.queryID, RegistryListAspectToken.XmlFileTypeAspectToken.activeFont, null);
            new RegistryListAspectToken(this, "ControlTile.Dynamics.GateExpander", 0, PRIRORA.NetworkTypes.AssignerRegularity.LocalPersistedValue, 0, this.syncObjectDisposed[14], this.namesDisposed[14], RegistryListAspectToken.MenuItemSerializerAspectToken.queryID, ProcessResolverAspectToken.FunctionLoaderAspectToken.queryID, RegistryListAspectToken.XmlFileTypeAspectToken.activeFont, null);

            new RegistryListAspectToken(this, "ControlTile.Pan.Select", 0, PRIRORA.NetworkTypes.AssignerRegularity.LocalPersistedValue, 0, this.syncObjectDisposed[13], this.namesDisposed[13], RegistryListAspectToken.MenuItemSerializerAspectToken.queryID, ProcessResolverAspectToken.FunctionLoaderAspectToken.queryID, RegistryListAspectToken.XmlFileTypeAspectToken.activeFont, null);

            // Context takes slots 48 to 51. Its Switch passes no names slot, and namesDisposed[51]
            // is read by Dynamics.Select above.
            new RegistryListAspectToken(this, "ControlTile.Context.TopLeft", 0, PRIRORA.NetworkTypes.AssignerRegularity.LocalPersistedValue, 0, this.syncObjectDisposed[48], this.namesDisposed[48], RegistryListAspectToken.MenuItemSerializerAspectToken.queryID, ProcessResolverAspectToken.FunctionLoaderAspectToken.queryID, RegistryListAspectToken.XmlFileTypeAspectToken.activeFont, null);
            new RegistryListAspectToken(this, "ControlTile.Context.BottomLeft", 0, PRIRORA.NetworkTypes.AssignerRegularity.LocalPersistedValue, 0, this.syncObjectDisposed[49], this.namesDisposed[49], RegistryListAspectToken.MenuItemSerializerAspectToken.queryID, ProcessResolverAspectToken.FunctionLoaderAspectToken.queryID, RegistryListAspectToken.XmlFileTypeAspectToken.activeFont, null);
            new RegistryListAspectToken(this, "ControlTile.Context.BottomRight", 0, PRIRORA.NetworkTypes.AssignerRegularity.LocalPersistedValue, 0, this.syncObjectDisposed[50], this.namesDisposed[50], RegistryListAspectToken.MenuItemSerializerAspectToken.queryID, ProcessResolverAspectToken.FunctionLoaderAspectToken.queryID, RegistryListAspectToken.XmlFileTypeAspectToken.activeFont, null);
            new RegistryListAspectToken(this, "ControlTile.Context.Switch", 0, PRIRORA.NetworkTypes.AssignerRegularity.LocalPersistedValue, 0, this.syncObjectDisposed[51], null, RegistryListAspectToken.MenuItemSerializerAspectToken.queryID, ProcessResolverAspectToken.FunctionLoaderAspectToken.queryID, RegistryListAspectToken.XmlFileTypeAspectToken.activeFont, null);
            // Context touch and position use index 23, the slot after the last ScreenBottom
            // encoder (22). The position also reads namesDisposed[82], right after the ScreenRight
            // range 76–81.
            this.LoadStream(new ViewHelperAspectToken("ControlTile.Context.Touch", PRIRORA.NetworkTypes.AssignerRegularity.LocalPersistedValue, 0, 0, this.queryLength[23]));
            this.LoadStream(new SymbolTableAspectToken("ControlTile.Context.Position", PRIRORA.NetworkTypes.AssignerRegularity.LocalPersistedValue, 0, 0, this.cancelCount[23], this.namesDisposed[82], null, null));

            // Cursors shared by the three encoder loops: id indexes queryLength and cancelCount,
            // posInfo indexes namesDisposed, treeNodeId or treeCache indexes syncObjectDisposed,
            // and logDisposed is the 1-based instance number.
            int posInfo;
            int treeCache;
            int logDisposed;

            id = 4;
            posInfo = 67;
            treeNodeId = 23;
            // ScreenLeft encoders 1–6 use id 4–9, names 67–72 and switch slots 23–28.
            for (logDisposed = 1; logDisposed <= 6; ++logDisposed)
            {
                this.LoadStream(new ViewHelperAspectToken("ControlTile.Encoder.ScreenLeft.Touch", PRIRORA.NetworkTypes.AssignerRegularity.LocalPersistedValue, 0, logDisposed, this.queryLength[id]));
                // Kept in a local because it is both loaded and passed as the last argument to the
                // matching switch, which links switch instance n to position instance n.
                DialogTokenAspectToken leftPosition = new DialogTokenAspectToken("ControlTile.Encoder.ScreenLeft.Position", PRIRORA.NetworkTypes.AssignerRegularity.LocalPersistedValue, 0, logDisposed, this.cancelCount[id], this.namesDisposed[posInfo++], null);
                LoadStream(leftPosition);
                // Encoder switches lay out their arguments differently from the fixed switches:
                // the regularity follows the name directly and the instance number is the fifth
                // argument.
                new RegistryListAspectToken(this, "ControlTile.Encoder.ScreenLeft.Switch", PRIRORA.NetworkTypes.AssignerRegularity.LocalPersistedValue, 0, logDisposed, this.syncObjectDisposed[treeNodeId++], null, RegistryListAspectToken.MenuItemSerializerAspectToken.activeFont, ProcessResolverAspectToken.FunctionLoaderAspectToken.queryID, RegistryListAspectToken.XmlFileTypeAspectToken.activeFont, leftPosition);
                ++id;
            }
            id = 12;
            posInfo = 76;
            // 23 + 19 = 42, so ScreenRight encoders 1–6 use switch slots 42–47, id 12–17 and names
            // 76–81.
            treeNodeId = 23 + 19;
            for (logDisposed = 1; logDisposed <= 6; ++logDisposed)
            {
                this.LoadStream(new ViewHelperAspectToken("ControlTile.Encoder.ScreenRight.Touch", PRIRORA.NetworkTypes.AssignerRegularity.LocalPersistedValue, 0, logDisposed, this.queryLength[id]));
                DialogTokenAspectToken rightPosition = new DialogTokenAspectToken("ControlTile.Encoder.ScreenRight.Position", PRIRORA.NetworkTypes.AssignerRegularity.LocalPersistedValue, 0, logDisposed, this.cancelCount[id], this.namesDisposed[posInfo++], null);
                LoadStream(rightPosition);
                new RegistryListAspectToken(this, "ControlTile.Encoder.ScreenRight.Switch", PRIRORA.NetworkTypes.AssignerRegularity.LocalPersistedValue, 0, logDisposed, this.syncObjectDisposed[treeNodeId++], null, RegistryListAspectToken.MenuItemSerializerAspectToken.activeFont, ProcessResolverAspectToken.FunctionLoaderAspectToken.queryID, RegistryListAspectToken.XmlFileTypeAspectToken.activeFont, rightPosition);
                ++id;
            }

            // ScreenBottom encoders 1–3 use id 20–22, names 73–75 and switch slots 29–31 through
            // treeCache, so the bottom names fall between the left and right ranges.
            id = messageToken;
            posInfo = 73;
            treeCache = 29;
            for (logDisposed = 1; logDisposed <= 3; ++logDisposed)
            {
                this.LoadStream(new ViewHelperAspectToken("ControlTile.Encoder.ScreenBottom.Touch", PRIRORA.NetworkTypes.AssignerRegularity.LocalPersistedValue, 0, logDisposed, this.queryLength[id]));
                DialogTokenAspectToken bottomPosition = new DialogTokenAspectToken("ControlTile.Encoder.ScreenBottom.Position", PRIRORA.NetworkTypes.AssignerRegularity.LocalPersistedValue, 0, logDisposed, this.cancelCount[id], this.namesDisposed[posInfo++], null);
                LoadStream(bottomPosition);
                new RegistryListAspectToken(this, "ControlTile.Encoder.ScreenBottom.Switch", PRIRORA.NetworkTypes.AssignerRegularity.LocalPersistedValue, 0, logDisposed, this.syncObjectDisposed[treeCache++], null, RegistryListAspectToken.MenuItemSerializerAspectToken.activeFont, ProcessResolverAspectToken.FunctionLoaderAspectToken.queryID, RegistryListAspectToken.XmlFileTypeAspectToken.activeFont, bottomPosition);
                ++id;
            }

            {
                // Runs after every control above exists; the extra braces only open a scope.
                this.DetachMemory();
            }
        }

        /// <summary>
        /// Each call builds new objects and hands them to ReduceRegistry on the singleton: 32
        /// push-switch tests and 17 encoder tests, both numbered from 1.
        /// </summary>
        private void DetachMemory()
        {
            DeploymentInfoAspectToken uniqueClass = Singleton<DeploymentInfoAspectToken>.Instance;
            for (int id = 1; id <= rootNames; ++id)
            {
                uniqueClass.ReduceRegistry(new ClientSettingsAspectToken("ControlTile.TestPushSwitchFunction", PRIRORA.NetworkTypes.AssignerRegularity.LocalPersistedValue, 0, id));
            }

            for (int id = 1; id <= 17; ++id)
            {
                // Each TreeNodeContextAspectToken creates its own ".Touch" and ".Switch" event
                // functions, so index n yields ControlTile.TestEncoderFunction.Touch and .Switch
                // instance n.
                uniqueClass.ReduceRegistry(new TreeNodeContextAspectToken("ControlTile.TestEncoderFunction", PRIRORA.NetworkTypes.AssignerRegularity.LocalPersistedValue, 0, id));
            }
        }

        /// <summary>
        /// Writes the same ViewCondition to every MemorySetAspectToken in firstHandler; with an
        /// empty collection nothing changes.
        /// </summary>
        public override void UpdatePath(ushort queryID)
        {
            foreach (MemorySetAspectToken symbol in this.firstHandler)
            {
                symbol.ViewCondition = queryID;
            }
        }
    }
}
