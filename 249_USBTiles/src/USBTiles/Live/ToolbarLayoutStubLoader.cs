/*
 * Builds a Review tile. The constructor passes fixed values to its base and runs four setup calls.
 * It then creates one object per named physical control and binds each one by index to elements of
 * activeVariable, captionDisposed, nextUri and urlInitialized. Last, it registers test objects
 * through the NetworkInfoStubLoader singleton. Each Position object is created before the Touch
 * object that takes it, and in the encoder loops also before the Switch that takes it, so that
 * order must be kept. OpenPage clamps non-zero values before passing them to SortTextFile, and
 * ShowResource copies a value to every element of previousId.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using USBTiles.Viewer;

namespace USBTiles.Live
{
    public class ToolbarLayoutStubLoader : PartitionEventArgsStubLoader
    {
        #region Controls

        public const int filterHandle = 3;
        /// <summary>
        /// Passed to ViewClient as the first setup step of the constructor.
        /// </summary>
        private const int sessionEnabled = 84;

        private const int addressHandle = 20;

        private const int optionsEnabled = 24;

        private const int keywordsHeader = 32;

        private const int previousTimer = 63;

        private const int previousKeywords = 2;

        #endregion

        /// <summary>
        /// The base receives tile type Review and three fixed numbers; the setup calls below run
        /// before any control object is created.
        /// </summary>
        public ToolbarLayoutStubLoader(int urlList, ConditionTypeStubLoader cancelInitialized)
            : base(urlList, TileType.Review, cancelInitialized, 0.8, 1, 0.88)
        {
            // Setup

            ViewClient(sessionEnabled);
            ConnectPlugin(previousTimer);
            ReplaceDatabase(optionsEnabled);

            AddDatabase(2, 0);

            // Assigners

            Assigner   A   = Assigner.TheAssigner;
            int        seq = 61;

            // Two rows, bound to activeVariable[61] and [62]; for each row, AssignByName maps the
            // same control name to PsuPowerStatus, with Linear locations on both sides.
            for (int row = 0; row < 2; row++)
            {
                // This object is constructed without being stored, like every
                // BuilderTokenStubLoader below; only Position and Touch objects go through
                // SortWindow.
                new AddinCollectionStubLoader("ControlTile.Switch.DCOKStatus", AssignerRegularity.Physical, 0, row, activeVariable[seq]);

                A.AssignByName("ControlTile.Switch.DCOKStatus",  AssignerRegularity.Physical, 0, row, AssignerControlLocation.Linear,
                    "PsuPowerStatus",                            AssignerRegularity.Physical, 0, row, AssignerFunctionLocation.Linear);

                seq++;
            }

            // Brightness Screen Surface Lights

            string[] lipLip = new  string[]
            {
                "ControlTile.Brightness.Screen.",
                "ControlTile.Brightness.Surface.",
                "ControlTile.Brightness.Lights."
            };

            // Each of the three prefixes gets a Switch on activeVariable[5], [6] and [7] and a
            // Position and Touch on captionDisposed and nextUri [1], [2] and [3]; these Switches
            // pass null where most standalone switches below pass an urlInitialized element.
            seq = 5;
            int act = 1;

            foreach (string liph in lipLip)
            {
                new BuilderTokenStubLoader(this, liph + "Switch",        AssignerRegularity.Physical, 0, 0, activeVariable[seq++], null, BuilderTokenStubLoader.FunctionStubLoader.Latching);

                SymbolTokenStubLoader symbol = new SymbolTokenStubLoader(liph + "Position",   AssignerRegularity.Physical, 0, 0, captionDisposed[act]);

                SortWindow(symbol);
                // The Touch object takes the Position object as its last argument, so the Position
                // must be built first; both go through SortWindow.
                SortWindow(new MenuItemSetStubLoader(liph + "Touch",         AssignerRegularity.Physical, 0, 0, nextUri[  act], symbol));

                act++;
            }

            // Trim

            new BuilderTokenStubLoader(this, "ControlTile.Input.Trim.Switch",     AssignerRegularity.Physical, 0, 0, activeVariable[0], null, BuilderTokenStubLoader.FunctionStubLoader.Momentary);
            {
                // The braces scope this symbol, so the Context block can reuse the name; Trim uses
                // index 0 of captionDisposed and nextUri, plus urlInitialized[64].
                SymbolTokenStubLoader symbol = new SymbolTokenStubLoader("ControlTile.Input.Trim.Position", AssignerRegularity.Physical, 0, 0, captionDisposed[0], urlInitialized[64]);

                SortWindow(symbol);
                SortWindow(new MenuItemSetStubLoader("ControlTile.Input.Trim.Touch",    AssignerRegularity.Physical, 0, 0, nextUri[  0], symbol));
            }
            // From here on, each switch usually uses the same index in activeVariable and
            // urlInitialized, for example 9 for Time.Select; the last argument chooses Latching or
            // Momentary.
            new BuilderTokenStubLoader(this, "ControlTile.Input.Solo",         AssignerRegularity.Physical, 0, 0, activeVariable[1], urlInitialized[1], BuilderTokenStubLoader.FunctionStubLoader.Momentary);
            new BuilderTokenStubLoader(this, "ControlTile.Input.Select",       AssignerRegularity.Physical, 0, 0, activeVariable[2], urlInitialized[2], BuilderTokenStubLoader.FunctionStubLoader.Latching);

            new BuilderTokenStubLoader(this, "ControlTile.Input.Polarity",     AssignerRegularity.Physical, 0, 0, activeVariable[3], urlInitialized[3], BuilderTokenStubLoader.FunctionStubLoader.Latching);
            new BuilderTokenStubLoader(this, "ControlTile.Input.Attention",    AssignerRegularity.Physical, 0, 0, activeVariable[4], urlInitialized[4], BuilderTokenStubLoader.FunctionStubLoader.Momentary);
            new BuilderTokenStubLoader(this, "ControlTile.Time.Select",        AssignerRegularity.Physical, 0, 0, activeVariable[9], urlInitialized[9], BuilderTokenStubLoader.FunctionStubLoader.Latching);

            new BuilderTokenStubLoader(this, "ControlTile.Time.DelayIn",       AssignerRegularity.Physical, 0, 0, activeVariable[10], urlInitialized[10], BuilderTokenStubLoader.FunctionStubLoader.Latching);
            new BuilderTokenStubLoader(this, "ControlTile.Time.AllPassIn",     AssignerRegularity.Physical, 0, 0, activeVariable[11], urlInitialized[11], BuilderTokenStubLoader.FunctionStubLoader.Latching);
            new BuilderTokenStubLoader(this, "ControlTile.Setup.Select",       AssignerRegularity.Physical, 0, 0, activeVariable[12], urlInitialized[12], BuilderTokenStubLoader.FunctionStubLoader.Latching);
            new BuilderTokenStubLoader(this, "ControlTile.Aux.Select",         AssignerRegularity.Physical, 0, 0, activeVariable[17], urlInitialized[17], BuilderTokenStubLoader.FunctionStubLoader.Latching);

            new BuilderTokenStubLoader(this, "ControlTile.Stem.Select",        AssignerRegularity.Physical, 0, 0, activeVariable[18], urlInitialized[18], BuilderTokenStubLoader.FunctionStubLoader.Latching);
            new BuilderTokenStubLoader(this, "ControlTile.Master.Select",      AssignerRegularity.Physical, 0, 0, activeVariable[19], urlInitialized[19], BuilderTokenStubLoader.FunctionStubLoader.Latching);
            // addressHandle (20) is also the starting captionDisposed and nextUri index of the
            // ScreenBottom encoder loop.
            new BuilderTokenStubLoader(this, "ControlTile.FaderTB.Select",     AssignerRegularity.Physical, 0, 0, activeVariable[addressHandle], urlInitialized[addressHandle], BuilderTokenStubLoader.FunctionStubLoader.Latching);
            new BuilderTokenStubLoader(this, "ControlTile.VCA_MG.Select",      AssignerRegularity.Physical, 0, 0, activeVariable[21], urlInitialized[21], BuilderTokenStubLoader.FunctionStubLoader.Latching);

            new BuilderTokenStubLoader(this, "ControlTile.Home.Select",        AssignerRegularity.Physical, 0, 0, activeVariable[22], urlInitialized[22], BuilderTokenStubLoader.FunctionStubLoader.Latching);
            // keywordsHeader (32) also bounds the push-switch test loop in NavigateView, so
            // changing it changes both.
            new BuilderTokenStubLoader(this, "ControlTile.EQ.Select",          AssignerRegularity.Physical, 0, 0, activeVariable[keywordsHeader], urlInitialized[keywordsHeader], BuilderTokenStubLoader.FunctionStubLoader.Latching);
            new BuilderTokenStubLoader(this, "ControlTile.EQ.FiltersIn",       AssignerRegularity.Physical, 0, 0, activeVariable[33], urlInitialized[33], BuilderTokenStubLoader.FunctionStubLoader.Latching);
            new BuilderTokenStubLoader(this, "ControlTile.EQ.EqIn",            AssignerRegularity.Physical, 0, 0, activeVariable[34], urlInitialized[34], BuilderTokenStubLoader.FunctionStubLoader.Latching);
            new BuilderTokenStubLoader(this, "ControlTile.Insert.Select",      AssignerRegularity.Physical, 0, 0, activeVariable[36], urlInitialized[36], BuilderTokenStubLoader.FunctionStubLoader.Latching);

            new BuilderTokenStubLoader(this, "ControlTile.Insert.In",          AssignerRegularity.Physical, 0, 0, activeVariable[37], urlInitialized[37], BuilderTokenStubLoader.FunctionStubLoader.Momentary);
            new BuilderTokenStubLoader(this, "ControlTile.Insert.A",           AssignerRegularity.Physical, 0, 0, activeVariable[38], urlInitialized[38], BuilderTokenStubLoader.FunctionStubLoader.Momentary);
            new BuilderTokenStubLoader(this, "ControlTile.Insert.B",           AssignerRegularity.Physical, 0, 0, activeVariable[39], urlInitialized[39], BuilderTokenStubLoader.FunctionStubLoader.Momentary);
            // For Select, CompIn, CompSolo and CompTube the two indices differ by one:
            // activeVariable 52 to 55 pair with urlInitialized 51 to 54, so the arrays cannot be
            // assumed to share an index.
            new BuilderTokenStubLoader(this, "ControlTile.Dynamics.Select",    AssignerRegularity.Physical, 0, 0, activeVariable[52], urlInitialized[51], BuilderTokenStubLoader.FunctionStubLoader.Latching);
            new BuilderTokenStubLoader(this, "ControlTile.Dynamics.CompIn",    AssignerRegularity.Physical, 0, 0, activeVariable[53], urlInitialized[52], BuilderTokenStubLoader.FunctionStubLoader.Latching);

            new BuilderTokenStubLoader(this, "ControlTile.Dynamics.CompSolo",  AssignerRegularity.Physical, 0, 0, activeVariable[54], urlInitialized[53], BuilderTokenStubLoader.FunctionStubLoader.Momentary);
            new BuilderTokenStubLoader(this, "ControlTile.Dynamics.CompTube",  AssignerRegularity.Physical, 0, 0, activeVariable[55], urlInitialized[54], BuilderTokenStubLoader.FunctionStubLoader.Momentary);
            new BuilderTokenStubLoader(this, "ControlTile.Dynamics.GateIn",    AssignerRegularity.Physical, 0, 0, activeVariable[35], urlInitialized[35], BuilderTokenStubLoader.FunctionStubLoader.Latching);

            new BuilderTokenStubLoader(this, "ControlTile.Dynamics.GateSolo",  AssignerRegularity.Physical, 0, 0, activeVariable[16], urlInitialized[16], BuilderTokenStubLoader.FunctionStubLoader.Momentary);
            new BuilderTokenStubLoader(this, "ControlTile.Dynamics.GateExpander",AssignerRegularity.Physical,0,0, activeVariable[14], urlInitialized[14], BuilderTokenStubLoader.FunctionStubLoader.Momentary);
            new BuilderTokenStubLoader(this, "ControlTile.Pan.Select",         AssignerRegularity.Physical, 0, 0, activeVariable[13], urlInitialized[13], BuilderTokenStubLoader.FunctionStubLoader.Latching);

            new BuilderTokenStubLoader(this, "ControlTile.Context.TopLeft",    AssignerRegularity.Physical, 0, 0, activeVariable[48], urlInitialized[48], BuilderTokenStubLoader.FunctionStubLoader.Momentary);
            new BuilderTokenStubLoader(this, "ControlTile.Context.BottomLeft", AssignerRegularity.Physical, 0, 0, activeVariable[49], urlInitialized[49], BuilderTokenStubLoader.FunctionStubLoader.Momentary);
            new BuilderTokenStubLoader(this, "ControlTile.Context.BottomRight",AssignerRegularity.Physical, 0, 0, activeVariable[50], urlInitialized[50], BuilderTokenStubLoader.FunctionStubLoader.Momentary);
            // activeVariable[51] goes to this switch, which gets no urlInitialized element; its
            // Position and Touch use index 23 of captionDisposed and nextUri, plus
            // urlInitialized[82].
            new BuilderTokenStubLoader(this, "ControlTile.Context.Switch",     AssignerRegularity.Physical, 0, 0, activeVariable[51], null, BuilderTokenStubLoader.FunctionStubLoader.Momentary);

            {
                SymbolTokenStubLoader symbol = new SymbolTokenStubLoader("ControlTile.Context.Position", AssignerRegularity.Physical, 0, 0, captionDisposed[23], urlInitialized[82]);

                SortWindow(symbol);
                SortWindow(new MenuItemSetStubLoader("ControlTile.Context.Touch",    AssignerRegularity.Physical, 0, 0, nextUri[  23], symbol));
            }

            // Each of the three encoder loops counts slots from 1 and advances three indices
            // together. ScreenLeft uses captionDisposed and nextUri 4 to 9, urlInitialized 67 to
            // 72 and activeVariable 23 to 28. ScreenRight uses 12 to 17, 76 to 81 and 42 to 47.
            // ScreenBottom uses 20 to 22, 73 to 75 and 29 to 31. With Context at 82,
            // urlInitialized 67 to 82 is covered with no gaps.
            int baseID = 67;
            int offset = 4;
            seq = 23;

            for (int slot = 1; slot <= 6; slot++)
            {
                // baseID++ is a post-increment, so slot 1 reads urlInitialized[67] and baseID ends
                // this loop at 73.
                XmlFileServiceStubLoader filer = new XmlFileServiceStubLoader("ControlTile.Encoder.ScreenLeft.Position", AssignerRegularity.Physical, 0, slot, captionDisposed[offset], urlInitialized[baseID++]);

                SortWindow(filer);
                SortWindow(new MenuItemSetStubLoader("ControlTile.Encoder.ScreenLeft.Touch",    AssignerRegularity.Physical, 0, slot, nextUri[offset], filer));

                // Unlike the earlier switches, each encoder switch gets its slot's Position object
                // as the last argument, so one Position object goes to both the Touch and the
                // Switch of that slot.
                new BuilderTokenStubLoader(this, "ControlTile.Encoder.ScreenLeft.Switch",      AssignerRegularity.Physical, 0, slot, activeVariable[seq++], null,
                    BuilderTokenStubLoader.FunctionStubLoader.Latching, PluginTableStubLoader.TreeNodeConverterStubLoader.None, BuilderTokenStubLoader.NetworkContextStubLoader.Default, filer);

                offset++;
            }

            offset = 12;
            baseID = 76;
            seq    = 42;

            for (int slot = 1; slot <= 6; slot++)
            {
                // offset restarts at 12, so captionDisposed and nextUri indices 10 and 11 are not
                // touched by this constructor.
                XmlFileServiceStubLoader filer = new XmlFileServiceStubLoader("ControlTile.Encoder.ScreenRight.Position",AssignerRegularity.Physical, 0, slot, captionDisposed[offset], urlInitialized[baseID++]);

                SortWindow(filer);
                SortWindow(new MenuItemSetStubLoader("ControlTile.Encoder.ScreenRight.Touch",   AssignerRegularity.Physical, 0, slot, nextUri[offset], filer));

                new BuilderTokenStubLoader(this, "ControlTile.Encoder.ScreenRight.Switch",     AssignerRegularity.Physical, 0, slot, activeVariable[seq++], null,
                    BuilderTokenStubLoader.FunctionStubLoader.Latching, PluginTableStubLoader.TreeNodeConverterStubLoader.None, BuilderTokenStubLoader.NetworkContextStubLoader.Default, filer);

                offset++;
            }

            offset = addressHandle;
            baseID = 73;
            seq    = 29;

            for (int slot = 1; slot <= 3; slot++)
            {
                XmlFileServiceStubLoader filer = new XmlFileServiceStubLoader("ControlTile.Encoder.ScreenBottom.Position",  AssignerRegularity.Physical, 0, slot, captionDisposed[offset], urlInitialized[baseID++]);

                SortWindow(filer);
                SortWindow(new MenuItemSetStubLoader("ControlTile.Encoder.ScreenBottom.Touch",    AssignerRegularity.Physical, 0, slot, nextUri[offset], filer));

                new BuilderTokenStubLoader(this, "ControlTile.Encoder.ScreenBottom.Switch",      AssignerRegularity.Physical, 0, slot, activeVariable[seq++], null,
                    BuilderTokenStubLoader.FunctionStubLoader.Latching, PluginTableStubLoader.TreeNodeConverterStubLoader.None, BuilderTokenStubLoader.NetworkContextStubLoader.Default, filer);

                offset++;
            }

            // Tests

            NavigateView();
        }

        /// <summary>
        /// Registers test objects with the NetworkInfoStubLoader singleton: one push-switch test
        /// for each slot from 1 to keywordsHeader (32) and one encoder test for each slot from 1 to
        /// 17. It runs last in the constructor, after every control object has been created.
        /// </summary>
        void NavigateView ()
        {
            // Push Switches

            NetworkInfoStubLoader AA = Singleton<NetworkInfoStubLoader>.Instance;

            for (int seq = 1; seq <= keywordsHeader; seq++)
            {
                AA.ViewImageAndTestStream(new QueueStackStubLoader("ControlTile.TestPushSwitchFunction", AssignerRegularity.Physical, 0, seq));
            }

            // Encoders

            for (int seq = 1; seq <= 17; seq++)
            {
                AA.ViewImageAndTestStream(new VectorDesignerStubLoader("ControlTile.TestEncoderFunction",AssignerRegularity.Physical, 0, seq));
            }
        }

        /// <summary>
        /// Zero passes through unchanged; any other value is raised to at least
        /// DeploymentEditorStubLoader.childCategory. If that were 10, an input of 3 would become
        /// 10, 200 would stay 200 and 0 would stay 0, and the result then goes to SortTextFile.
        /// </summary>
        public override void OpenPage(ushort urlList)
        {
            if (urlList > 0)
            {
                urlList = System.Math.Max(urlList, DeploymentEditorStubLoader.childCategory);
            }

            SortTextFile(urlList);
        }

        /// <summary>
        /// Copies the value unchanged to DetachAction on every element of previousId, with none of
        /// OpenPage's clamping; an empty collection leaves nothing changed.
        /// </summary>
        public override void ShowResource(ushort urlList)
        {
            // Spot Levels / Values

            foreach (EmulatorStreamStubLoader cal in previousId)
            {
                cal.DetachAction = urlList;
            }
        }

    }
}
