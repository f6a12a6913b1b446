using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerGroups
{
    /// <summary>
    /// Sets up function group swapping for several swap points at once, either through assigned swapper controls
    /// or directly.
    /// </summary>
    public class Symbol
    {
        private readonly AssemblySettings _swapper;
        private readonly List<SwapperControl> _swapperControls = new List<SwapperControl>();

        /// <summary>
        /// Creates the swappers for a set of swap points.
        /// </summary>
        /// <param name="nameSuffix">Text appended to the name of each swapper control</param>
        /// <param name="parentGroupNames">The unchangable parent group for each swap point</param>
        /// <param name="swapPointNames">The swap point names</param>
        /// <param name="sites">The sites whose function groups are swapped</param>
        /// <param name="swapperSpecs">The switchable groups and the Function which controls them</param>
        public Symbol(
            String nameSuffix,
            String[] parentGroupNames,
            String[] swapPointNames,
            AspectSite[] sites,
            PluginConverter[] swapperSpecs)

        {
            // Every parentGroupNames, NewContainedGroupNames and GroupSpecifiers array must be at
            // least this long or indexing throws.
            var swapPointCount = swapPointNames.Length;

            foreach (var swapperSpec in swapperSpecs)
            {
                AssemblySettings swapper;
                NetworkFunctionId functionIdValue;
                SwapperControl af;
                if (swapperSpec.FunctionId != null)
                {
                    functionIdValue = swapperSpec.FunctionId;
                    af = new SwapperControl(functionIdValue.Name + nameSuffix,
                                            functionIdValue.Regularity, functionIdValue.Regular, functionIdValue.Index, this);

                    _swapperControls.Add(af);
                    // Assigned before the swap points are added; swaps themselves only run later
                    // from Display.
                    Assigner.TheAssigner.AssignById(af, swapperSpec.FunctionId, swapperSpec.FunctionId.Location);
                    
                    swapper = af.FunctionGroupSwapper;
                }
                else
                {
                    // Each spec without a FunctionId replaces _swapper, so only the last such
                    // spec's direct swaps are kept.
                    _swapper = new AssemblySettings();
                    swapper = this._swapper;
                }

                for (var index = 0; index < swapPointCount; ++index)
                {
                    var parentGroupValue = parentGroupNames[index];
                    var swapPointName = swapPointNames[index];
                    var newContainedGroupValue = swapperSpec.NewContainedGroupNames[index];
                    var groupSpecifierValue = swapperSpec.GroupSpecifiers[index];

                    // A null group specifier falls back to each site, so the contained group name
                    // is looked up on the same site as the parent.
                    swapper.DisconnectAspect(swapPointName,
                                                         sites.Select(s =>
                                                                    new AssemblySettings.DirectoryManager(
                                                                        s.DeployIcon(parentGroupValue),
                                                                        (groupSpecifierValue ?? s).DeployIcon(newContainedGroupValue))));
                }
            }
        }

        /// <summary>
        /// Carries out the directly configured swaps when none of the swapper controls is lit.
        /// </summary>
        public void DeployIcon()
        {
            // Called when a control's LED goes off; the direct swaps act as the default layout
            // only while no control is lit.
            if (_swapper != null)
            {
                if (!_swapperControls.Any(af => af.LedIsOn))
                {
                    _swapper.PrintStub();
                }
            }
        }

        /// <summary>
        /// Represents swap data for a swapper. The function id
        /// may be null in which case no swapper button will be produced. Alternatively one may be specified along
        /// with the FunctionGroups involved for each swap point.
        /// </summary>
        public class PluginConverter
        {
            private NetworkFunctionId _functionId;
            private String[] _newContainedGroupNames;
            private AspectSite[] _groupSpecifiers;

            /// <summary>
            /// Initialises a new instance of the PluginConverter class.
            /// </summary>
            /// <param name="functionId">
            /// functionId for functionGroupSwapperFunction
            /// </param>
            /// <param name="newContainedGroupNames">
            /// newContainedGroupNames
            /// </param>
            /// <param name="groupSpecifiers">
            /// groupSpecifiers
            /// </param>
            public PluginConverter(NetworkFunctionId functionId,
                                          String[] newContainedGroupNames,
                                          AspectSite[] groupSpecifiers = null)
            {
                FunctionId = functionId;
                NewContainedGroupNames = newContainedGroupNames;
                // Defaults to one null per name, so every index falls back to the site.
                GroupSpecifiers = groupSpecifiers ?? Enumerable.Repeat<AspectSite>(null, newContainedGroupNames.Length).ToArray();
            }

            /// <summary>
            /// functionId for functionGroupSwapperFunction
            /// </summary>
            public NetworkFunctionId FunctionId
            {
                get { return _functionId; }
                private set { _functionId = value; }
            }

            /// <summary>
            /// newContainedGroupNames
            /// </summary>
            public String[] NewContainedGroupNames
            {
                get { return _newContainedGroupNames; }
                private set { _newContainedGroupNames = value; }
            }

            /// <summary>
            /// groupSpecifiers
            /// </summary>
            public AspectSite[] GroupSpecifiers
            {
                get { return _groupSpecifiers; }
                private set { _groupSpecifiers = value; }
            }
        }
    }


    ///<summary>
    /// Specialisation of the standard issue AssignerControl which drives a function group swapper from its LED state.
    ///</summary>
    class SwapperControl : PRIRORA.AssignerLib.AssignerControl
    {
        private readonly Symbol _owner;
        private PrepareEventArgs _prepareArgs;
        private bool _ledIsOn;
        private AssemblySettings _functionGroupSwapper;

        public SwapperControl(String name,
                              AssignerRegularity regularity,
                              int regular,
                              int index,
                              Symbol owner)

            : base(name, regularity, regular, index)
        {
            FunctionGroupSwapper = new AssemblySettings();
            _owner = owner;
        }

        /// <summary>
        /// Whether the LED of this control has been requested on.
        /// </summary>
        public bool LedIsOn
        {
            get { return _ledIsOn; }
            private set { _ledIsOn = value; }
        }

        /// <summary>
        /// The object which performs the actual button swapping
        /// </summary>
        public AssemblySettings FunctionGroupSwapper
        {
            get { return _functionGroupSwapper; }
            private set { _functionGroupSwapper = value; }
        }

        /// <summary>
        /// Takes LED values sent to outputs and swaps accordingly.
        /// </summary>
        /// <param name="e"></param>
        public override void Display(ValueEventArgs e)
        {
            var args = this._prepareArgs;
            // LED values are ignored until Prepare has run with a matching output.
            if (args != null && args.OutputValid == OutputValidity.Match)
            {
                var ledValueEventArgs = e as LedValueEventArgs;
                if (ledValueEventArgs != null)
                {
                    SetLedOn(ledValueEventArgs.LedStatus == LedStatus.On);
                }
            }
        }

        /// <summary>
        /// Stores the preparation state, switching off if the output is not valid
        /// </summary>
        /// <param name="e"></param>
        public override void Prepare(PrepareEventArgs e)
        {
            _prepareArgs = e;

            // An invalid output counts as the LED going off, which restores the owner's direct
            // swaps.
            if (_prepareArgs.OutputValid != OutputValidity.Match)
            {
                SetLedOn( false);
            }
        }

        /// <summary>
        /// Does swapping etc.
        /// </summary>
        /// <param name="ledOn"></param>
        private void SetLedOn(bool ledOn)
        {
            // Acts only on a change, so repeated On values do not reapply swaps.
            if (LedIsOn != ledOn)
            {
                LedIsOn = ledOn;
                if (LedIsOn)
                {
                    FunctionGroupSwapper.PrintStub();
                }
                else
                {
                    RestoreOwnerSwaps();
                }
            }
        }

        private void RestoreOwnerSwaps()
        {
            _owner.DeployIcon();
        }
    }
}
