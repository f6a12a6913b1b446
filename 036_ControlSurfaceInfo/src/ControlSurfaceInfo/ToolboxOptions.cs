/*
 * Holds tile test mode state: a TestModeFunction named TileTestMode that starts at TileTestOff,
 * plus four switches, each tied to one TileTestModeType value. A TEST command group under
 * TIleconfig offers Off, Test, Soak and Mole commands. Each command sends its matching value
 * through that function's SendToDisplays. The tree name TileTestMode is the same name
 * PluginDictionary's constructor assigns by. As a Singleton subclass, it is reached through
 * Singleton<ToolboxOptions>.Instance, as FormDictionary's constructor does.
 */
using PRIRORA.CmdInterp;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using System.Collections.Generic;
using PRIRORA.UtilsLib;

namespace ControlSurfaceInfo
{
    public class ToolboxOptions : Singleton<ToolboxOptions>
    {
        /// <summary>
        /// Holds the test mode function. It is readonly and set before any command is added.
        /// </summary>
        private readonly TestModeFunction m_ToolboxOptions;

        public ToolboxOptions()
        {
            m_ToolboxOptions =
                 new TestModeFunction("TileTestMode", AssignerRegularity.Serial, 0, 0);

            // The switches use Serial regularity and help group 0, matching the function built
            // above.
            CreateTestModeSwitches(AssignerRegularity.Serial, 0);

            // The group is attached to the TIleconfig stream only after all four commands are
            // added to it.
            var inputDispatcher = new PartitionSerializer("TEST", "Tile test mode commands");
           
            inputDispatcher 
                .CheckMenuItem(
                new TreeNodeSerializer(
                    "Off", "Disable Test Mode", SetTestModeOff));

            inputDispatcher
               .CheckMenuItem(
                    new TreeNodeSerializer(
                        "Test", "Enable Interactive Test Mode", SetTestModeOn));

            inputDispatcher
                .CheckMenuItem(
                    new TreeNodeSerializer(
                        "Soak", "Enable Soak Test Mode", SetTestModeSoak));

            inputDispatcher
                 .CheckMenuItem(
                     new TreeNodeSerializer(
                         "Mole", "Enable Whack-A-Mole Test Mode", SetTestModeWhackAMole));

            Singleton<PathConverter>.Instance
                .OrderStream("TIleconfig", "Tile config diagnostics")
                .CheckMenuItem(inputDispatcher);
        }

        private void CreateTestModeSwitches(AssignerRegularity regularity, int helpGroup)
        {
            // Each switch maps exactly one TileTestModeType value to LedValueEventArgs.On. The
            // switch objects are held in locals, not in fields.
            var tileTestModeTestOffFunc =
                new EnumToSwitch<TileTestModeType>(
                    "TileTestMode",
                    regularity,
                    helpGroup,
                    0,
                    "TileTestOff",
                    new[] {"Off"},
                    new List<TileTestModeType> { TileTestModeType.TileTestOff },
                    new Dictionary<TileTestModeType, LedValueEventArgs>
                    {
                        {TileTestModeType.TileTestOff, LedValueEventArgs.On}
                    },
                    AssignerFunctionLocation.Local
                );

            var tileTestModeTestOnFunc =
                new EnumToSwitch<TileTestModeType>(
                    "TileTestMode",
                    regularity,
                    helpGroup,
                    0,
                    "TileTestOn",
                    new[] {"Test"},
                    new List<TileTestModeType> { TileTestModeType.TileTestOn },
                     new Dictionary<TileTestModeType, LedValueEventArgs>
                    {
                        {TileTestModeType.TileTestOn, LedValueEventArgs.On}
                    },
                    AssignerFunctionLocation.Local
                );

            var tileTestModeTestSoakFunc =
              new EnumToSwitch<TileTestModeType>(
                  "TileTestMode",
                  regularity,
                  helpGroup,
                  0,
                  "TileTestSoak",
                  new[] { "Soak" },
                  new List<TileTestModeType> { TileTestModeType.TileTestSoak },
                   new Dictionary<TileTestModeType, LedValueEventArgs>
                  {
                        {TileTestModeType.TileTestSoak, LedValueEventArgs.On}
                  },
                  AssignerFunctionLocation.Local
              );

            // Unlike the other three, this switch lists three name strings for its single mode
            // value, and it gets an extra legend below.
            var tileTestModeTestWhckMoleFunc =
               new EnumToSwitch<TileTestModeType>(
                   "TileTestMode",
                   regularity,
                   helpGroup,
                   0,
                   "TileTestMole",
                   new[] { "Mole", "WhckMole", "Whack a Mole" },
                   new List<TileTestModeType> { TileTestModeType.TileTestWhckMole },
                  new Dictionary<TileTestModeType, LedValueEventArgs>
                  {
                      {TileTestModeType.TileTestWhckMole,
                          LedValueEventArgs.On}
                  },
                  AssignerFunctionLocation.Local
               );

            tileTestModeTestWhckMoleFunc.AddLegend("WhckMole");
        }

        /// <summary>
        /// Empty body, so calling it through Singleton&lt;ToolboxOptions&gt;.Instance amounts to
        /// fetching that instance.
        /// </summary>
        public void FormatProcess()
        {
        }

        /// <summary>
        /// Each Set method builds a fresh EnumValueEventArgs for its mode and passes it straight to
        /// SendToDisplays, without going through the type check in Input.
        /// </summary>
        private void SetTestModeOff()
        {
            m_ToolboxOptions?.SendToDisplays(
                new EnumValueEventArgs<TileTestModeType>(TileTestModeType.TileTestOff)); 
        }

        private void SetTestModeOn()
        {
            m_ToolboxOptions?.SendToDisplays(
                new EnumValueEventArgs<TileTestModeType>(TileTestModeType.TileTestOn));
        }

        private void SetTestModeSoak()
        {
            m_ToolboxOptions?.SendToDisplays(
                new EnumValueEventArgs<TileTestModeType>(TileTestModeType.TileTestSoak));
        }

        private void SetTestModeWhackAMole()
        {
            m_ToolboxOptions?.SendToDisplays(
                new EnumValueEventArgs<TileTestModeType>(TileTestModeType.TileTestWhckMole));
        }

        /// <summary>
        /// Assigner function holding the test mode value, initialised to TileTestOff and shown as a
        /// function page.
        /// </summary>
        private class TestModeFunction : AssignerFunction
        {
            public TestModeFunction(
                string treeName,
                AssignerRegularity regularity, 
                int helpGroup, 
                int helpIndex)
                : base(treeName, regularity, helpGroup, helpIndex, 
                    DisplayAs.FunctionPage,
                    new EnumValueEventArgs<TileTestModeType>(TileTestModeType.TileTestOff))
            {
            }

            /// <summary>
            /// Accepts only EnumValueEventArgs&lt;TileTestModeType&gt; and returns early on
            /// anything else. The accepted value is forwarded to displays unchanged.
            /// </summary>
            protected override void Input(ValueEventArgs val)
            {
                var thisType = val as EnumValueEventArgs<TileTestModeType>;
                if (thisType == null) return;
                SendToDisplays(thisType);
            }


        }
    }
}
