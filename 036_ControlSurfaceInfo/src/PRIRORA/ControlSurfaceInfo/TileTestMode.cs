/*
 * Holds the console-wide tile test mode and publishes changes to it. Creating the singleton builds
 * a network function at path "TileTestMode" that starts at Off. It also creates one EnumToSwitch
 * per mode on the same path and adds TEST commands under the TileConfig diagnostics level. A value
 * that reaches the function's input, or that a command chooses, is sent to its displays.
 * TileAssignment subscribes to a function with the same name.
 */
using System.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.AssignerLib;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.ControlSurfaceInfo
{
    /// <summary>
    /// Implementation of test modes as configured by the tile config-tree.
    /// </summary>
    public class TileTestMode : Singleton<TileTestMode>
    {
        /// <summary>
        /// This function's input accepts only TileTestModeType values and forwards each one
        /// unchanged to its displays after logging it.
        /// </summary>
        class PathSerializer : AssignerFunction
        {
            public PathSerializer(string path, AssignerRegularity networkSide, int oid, int fid)
                : base(path, networkSide, oid, fid, DisplayAs.DisplayAsEnum, EnumValueEventArgs<TileTestModeType>.GetEnumValueEventArgs(TileTestModeType.Off))
            {
            }

            protected override void Input(ValueEventArgs e)
            {
                // Values of any other type are logged as errors and dropped, which leaves the
                // displays unchanged.
                if (!(e is EnumValueEventArgs<TileTestModeType> pre))
                {
                    Source.TraceEvent(TraceEventType.Error, 0, "Input received value of unsupported type {0}", e.GetType());
                    return;
                }

                Source.TraceEvent(TraceEventType.Information, 0, "About to apply tile test mode: {0}.", pre.EnumValueName);

                this.SendToDisplays(pre);
            }
        }

        private static readonly SeverityTraceSource Source = new SeverityTraceSource("TileTestMode", SourceLevels.Information);

        /// <summary>
        /// The function that the TEST commands publish through. It is set in the constructor before
        /// any command is registered, so it already exists when a command runs.
        /// </summary>
        readonly PathSerializer _testModeNotifier;

        /// <summary>
        /// Constructor
        /// </summary>
        public TileTestMode()
        {
            _testModeNotifier = new PathSerializer("TileTestMode", AssignerRegularity.PerConsole, 0, 0);
            // Each switch is built with the same path, network side, oid and fid as
            // _testModeNotifier.
            RegisterPathSerializerAssigners(AssignerRegularity.PerConsole, 0);

            var cmdLevel = new CmdLevel("TEST", "Tile test mode commands");
            cmdLevel.AddCmd(new Cmd("Off", "Disable Test Mode", TestModeOff));
            cmdLevel.AddCmd(new Cmd("Test", "Enable Interactive Test Mode", TestModeInteractive));
            cmdLevel.AddCmd(new Cmd("Soak", "Enable Soak Test Mode", TestModeSoak));
            cmdLevel.AddCmd(new Cmd("Mole", "Enable Whack-A-Mole Test Mode", TestModeWhackAMole));

            // The TEST level is nested under the TileConfig level rather than added at the top
            // level, as TileInfo's commands are.
            Singleton<Interp>.Instance.FindOrAddLevel(@"TileConfig", @"Tile config diagnostics").AddCmd(cmdLevel);
        }

        private void RegisterPathSerializerAssigners(AssignerRegularity networkSide, int oid)
        {
            new EnumToSwitch<TileTestModeType>("TileTestMode", networkSide, oid, 0, "TileTestOff", new[] { "Off" }, TileTestModeType.Off);
            new EnumToSwitch<TileTestModeType>("TileTestMode", networkSide, oid, 0, "TileTestOn", new[] { "Test" }, TileTestModeType.Interactive);
            new EnumToSwitch<TileTestModeType>("TileTestMode", networkSide, oid, 0, "TileTestSoak", new[] { "Soak" }, TileTestModeType.Soak);
            // Whack-A-Mole takes three labels, while each of the other modes takes one.
            new EnumToSwitch<TileTestModeType>("TileTestMode", networkSide, oid, 0, "TileTestMole", new[] { "Mole", "WhckMole", "Whack a Mole" }, TileTestModeType.WhackAMole);
        }

        /// <summary>
        /// Ensures the singleton has been created.
        /// </summary>
        public void Init()
        {
        }

        private void TestModeOff()
        {
            // Each command sends directly to the displays and bypasses Input, so no "About to
            // apply" line is logged for console changes.
            _testModeNotifier?.SendToDisplays(EnumValueEventArgs<TileTestModeType>.GetEnumValueEventArgs(TileTestModeType.Off));
        }

        private void TestModeInteractive()
        {
            _testModeNotifier?.SendToDisplays(EnumValueEventArgs<TileTestModeType>.GetEnumValueEventArgs(TileTestModeType.Interactive));
        }

        private void TestModeSoak()
        {
            _testModeNotifier?.SendToDisplays(EnumValueEventArgs<TileTestModeType>.GetEnumValueEventArgs(TileTestModeType.Soak));
        }

        private void TestModeWhackAMole()
        {
            _testModeNotifier?.SendToDisplays(EnumValueEventArgs<TileTestModeType>.GetEnumValueEventArgs(TileTestModeType.WhackAMole));
        }
    }
}
