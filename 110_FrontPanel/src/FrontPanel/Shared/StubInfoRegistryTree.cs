/*
 * Builds, once per process, the list of regularities that take query and show modes, and per
 * instance creates the assigner functions for each. The static constructor starts from four input
 * regularities, adds matrix points when matrices are enabled, then output crossover, then tracking
 * bus and mix-minus buttons when those path options are on. For each listed regularity, the
 * instance constructor creates a QueryMode tree and a ShowMode tree, plus one switch function per
 * enum value. UnregisterEditor and InsertPane look those trees up by regularity. LoadControl
 * writes one ShowMode to every regularity that supports it.
 */
namespace FrontPanel.Shared
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using PRIRORA.GenericFunctionLib;

    using PRIRORA.NetworkTypes;

    using PRIRORA.AssignerLib;

    using PRIRORA.UIConfig;

    using Utils;

    public class StubInfoRegistryTree
    {
        /// <summary>
        /// Pairs a query mode with a show mode; the private setters fix both values at
        /// construction.
        /// </summary>
        public struct ImageHelperRegistryTree
        {
            PRIRORA.NetworkTypes.QueryMode queryMode;
            PRIRORA.NetworkTypes.ShowMode showMode;
            public ImageHelperRegistryTree(PRIRORA.NetworkTypes.QueryMode queryMode, PRIRORA.NetworkTypes.ShowMode showMode)
            {
                // Assigning default first makes every field definitely assigned, which a struct
                // constructor needs before it can call the property setters.
                this = default(StubInfoRegistryTree.ImageHelperRegistryTree);
                QueryMode = queryMode;
                ShowMode = showMode;
            }

            public PRIRORA.NetworkTypes.QueryMode QueryMode
            {
                get
                {
                    return queryMode;
                }

                private set
                {
                    queryMode = value;
                }
            }

            public PRIRORA.NetworkTypes.ShowMode ShowMode
            {
                get
                {
                    return showMode;
                }

                private set
                {
                    showMode = value;
                }
            }
        }

        /// <summary>
        /// Order follows the static constructor. For example, with matrices and tracking buses on
        /// but mix-minus off, it holds the four input entries, MatrixPointStatus, OutputCrossover
        /// and TrackingBusButtonStatus, seven in all.
        /// </summary>
        public static readonly PRIRORA.NetworkTypes.AssignerRegularity[] urlList;

        /// <summary>
        /// Dictionary.Add throws on a duplicate key, so each regularity may appear only once in
        /// urlList.
        /// </summary>
        readonly Dictionary<PRIRORA.NetworkTypes.AssignerRegularity, DeploymentTokenRegistryTree> queryModeFunctions
            = new Dictionary<PRIRORA.NetworkTypes.AssignerRegularity, DeploymentTokenRegistryTree>();

        readonly Dictionary<PRIRORA.NetworkTypes.AssignerRegularity, DeploymentTokenRegistryTree> showModeFunctions
            = new Dictionary<PRIRORA.NetworkTypes.AssignerRegularity, DeploymentTokenRegistryTree>();

        static StubInfoRegistryTree()
        {
            var inputRegularities = new AssignerRegularity[]
            {
                AssignerRegularity.InputRegularVolumeStatus, AssignerRegularity.InputRegularFadeInFaderState, AssignerRegularity.InputRegularFadeOutFaderState,
                AssignerRegularity.InputRegularTrimStatus
            };
            // Options are read once, when the type is first used; later option changes do not
            // alter urlList.
            var regularities = inputRegularities.Concat(
                Options.Options.HasMatrices
                    ? new[] { AssignerRegularity.MatrixPointStatus }
                    : new AssignerRegularity[0]).Concat(new[] { AssignerRegularity.OutputCrossover });

            urlList = regularities.Concat(Options.Options.HasTrackBusPaths ? new[] { AssignerRegularity.TrackingBusButtonStatus } : new AssignerRegularity[0]).Concat(
                Options.Options.HasMixMinusPaths ? new[] { AssignerRegularity.MixMinusButtonStatus } : new AssignerRegularity[0]).ToArray();
        }

        public StubInfoRegistryTree()
        {
            foreach (var regularity in StubInfoRegistryTree.urlList)
            {
                // Create QueryMode enum processor.
                var queryModeEnumFunction = string.Format("QueryModeEnumGenericFunction{0}", regularity);
                // The tree starts at the enum value whose underlying value is zero.
                var queryModeEnumLock = new EnumValueEventArgs<PRIRORA.NetworkTypes.QueryMode>(0);
                queryModeFunctions.Add(regularity, new DomainQueueRegistryTree(queryModeEnumFunction, AssignerRegularity.Simulate, 0, 0, queryModeEnumLock, regularity));

                // Creates one switch per QueryMode value against the enum function's name, each
                // lighting its LED only for its own value; the new objects are not stored in this
                // class.
                foreach (var queryMode in ((PRIRORA.NetworkTypes.QueryMode[])Enum.GetValues(typeof(PRIRORA.NetworkTypes.QueryMode))).Cast<PRIRORA.NetworkTypes.QueryMode>())
                {
                    var queryModeFunction = string.Format("QueryMode{0}{1}", regularity, queryMode);
                    new EnumToSwitch<PRIRORA.NetworkTypes.QueryMode>(
                        queryModeEnumFunction, AssignerRegularity.Simulate, 0, 0, queryModeFunction,
                        ids: null, visibleFunctions: new List<PRIRORA.NetworkTypes.QueryMode>(1) { queryMode },
                        ledValues: new Dictionary<PRIRORA.NetworkTypes.QueryMode, LedValueEventArgs>(1) { { queryMode, LedValueEventArgs.On } });
                }

                // Create ShowMode enum processor.
                var showModeEnumFunction = string.Format("ShowModeEnumGenericFunction{0}", regularity);
                var showModeEnumLock = new EnumValueEventArgs<PRIRORA.NetworkTypes.ShowMode>(0);
                showModeFunctions.Add(regularity, new PaneHelperRegistryTree(showModeEnumFunction, AssignerRegularity.Simulate, 0, 0, showModeEnumLock, regularity));

                foreach (var showMode in ((PRIRORA.NetworkTypes.ShowMode[])Enum.GetValues(typeof(PRIRORA.NetworkTypes.ShowMode))).Cast<PRIRORA.NetworkTypes.ShowMode>())
                {
                    // Names join regularity and mode; for example, Control under OutputCrossover
                    // yields ShowModeOutputCrossoverControl.
                    var regularFunction = string.Format("ShowMode{0}{1}", regularity, showMode);
                    if (IsShowModeSupported(regularity, showMode))
                        new EnumToSwitch<PRIRORA.NetworkTypes.ShowMode>(
                            showModeEnumFunction, AssignerRegularity.Simulate, 0, 0, regularFunction,
                            ids: null, visibleFunctions: new List<PRIRORA.NetworkTypes.ShowMode>(1) { showMode },
                            ledValues: new Dictionary<PRIRORA.NetworkTypes.ShowMode, LedValueEventArgs>(1) { { showMode, LedValueEventArgs.On } }
                        );
                    else // Need to create a dummy function so that any assigners bound to this function will be able to resolve it.
                        new ReadonlyLedAssignerFunction(regularFunction, AssignerRegularity.Simulate, 0, 0, PRIRORA.NetworkTypes.LedStatus.Off, ids: null);
                }
            }
        }

        /// <summary>
        /// Control and Simulate are allowed for every regularity. Effective also passes when
        /// ExtractTextFile holds for the regularity, and any mode passes when FormatDirectory or
        /// PublishProcess holds for it.
        /// </summary>
        private bool IsShowModeSupported(PRIRORA.NetworkTypes.AssignerRegularity regularity, PRIRORA.NetworkTypes.ShowMode showMode)
        {
            switch (showMode)
            {
                case PRIRORA.NetworkTypes.ShowMode.Control:
                case PRIRORA.NetworkTypes.ShowMode.Simulate:
                    return true;
            }

            if ((showMode == PRIRORA.NetworkTypes.ShowMode.Effective && ImageEditorStubLoader.ExtractTextFile(regularity)) || ImageEditorStubLoader.FormatDirectory(regularity) || ImageEditorStubLoader.PublishProcess(regularity))
                return true;

            return false;
        }

        public DeploymentTokenRegistryTree UnregisterEditor(PRIRORA.NetworkTypes.AssignerRegularity regularity)
        {
            return queryModeFunctions.ConnectWindow(regularity);
        }

        public DeploymentTokenRegistryTree InsertPane(PRIRORA.NetworkTypes.AssignerRegularity regularity)
        {
            return showModeFunctions.ConnectWindow(regularity);
        }

        public void LoadControl(PRIRORA.NetworkTypes.ShowMode showMode)
        {
            // One event-args object is shared by every tree written in the loop.
            var showModeValue = new EnumValueEventArgs<PRIRORA.NetworkTypes.ShowMode>(showMode);
            foreach (var regularity in StubInfoRegistryTree.urlList)
            {
                var tree = InsertPane(regularity);
                // Trees for regularities that do not support the mode keep their current value,
                // matching the LED-off placeholders created for them in the constructor.
                if (IsShowModeSupported(regularity, showMode))
                    tree.ProcessForm(showModeValue);
            }
        }
    }
}
