/*
 * Manages per-leg input reordering for inputs A and B of one path, plus four stored reorder
 * presets shared by every instance. The constructor creates one FormList per routing point, each
 * owning six leg selector functions, and defers binding until the regularity exists;
 * InitialiseReordering then hands each matching input scope of the path's package to its FormList.
 * From then on the scope's leg count decides which selectors are valid and what their ranges are,
 * and each selector change is forwarded through ConnectEmulator to the scope's SplitAspect.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace AudioServer {
    internal class AspectResolver : ProcessDesigner {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("InputReorderProcessingBlock");

        /// <summary>
        /// Maximum number of legs handled, and the size of every selector array.
        /// </summary>
        public const int activeIdAndcurrentKeywords = 6;

        /// <summary>
        /// Minimum leg count that enables reordering; one more than this (4) is also the number of
        /// preset blocks created.
        /// </summary>
        public const int lockCollectionAndcurrentKeywords = 3;
        /// <summary>
        /// Static, so it is built once by the first constructed instance and shared across all
        /// instances and both inputs.
        /// </summary>
        private static Dictionary<int, FunctionScope> presetBlocks = null;
        private const int presetCount = 4;

        private readonly Dictionary<RoutingAssignerArgs.RoutingPoint, FormList> reorderings =
            new Dictionary<RoutingAssignerArgs.RoutingPoint, FormList>();

        private readonly Path routedPath;

        private static readonly RoutingAssignerArgs.RoutingPoint[] reorderedRoutingPoints = new[]
        {
            RoutingAssignerArgs.RoutingPoint.inputA,
            RoutingAssignerArgs.RoutingPoint.inputB
        };

        private static void CreatePresetBlocks() {
            presetBlocks = new Dictionary<int, FunctionScope>();
            // Keys run 1 to 4, so BuildAssistant finds no block for preset 0 or any preset above
            // 4.
            for (int preset = 1; preset <= lockCollectionAndcurrentKeywords + 1; preset++) {
                presetBlocks[preset] = new FunctionScope(preset, (AutoSection)4);
            }
        }

        public AspectResolver(AssignerRegularity regularity, int blockIndex, AutoSection section, Path path, LedColourType colour = LedColourType.grey_4)
            : base(regularity, blockIndex, section, colour) {
            if (presetBlocks == null) {
                CreatePresetBlocks();
            }

            routedPath = path;

            foreach (RoutingAssignerArgs.RoutingPoint routingPoint in reorderedRoutingPoints) {
                String name = null;
                switch (routingPoint) {
                    case RoutingAssignerArgs.RoutingPoint.inputA:
                        name = "Input A";
                        break;
                    case RoutingAssignerArgs.RoutingPoint.inputB:
                        name = "Input B";
                        break;
                }

                // Catches a routing point in the array that has no matching name case; it gets no
                // FormList.
                if (name == null) {
                    trace.TraceEvent(TraceEventType.Error, 0,
                        "Cannot create re-ordering for path routing point {0}.", routingPoint);
                    continue;
                }

                reorderings.Add(routingPoint, new FormList(regularity, blockIndex, name, this));
            }

            // Binding needs the path's scopes, so it waits until the regularity has been created.
            ProcessStack.SelectQueue.CallWhenRegularityCreated(regularity, InitialiseReordering);
        }

        private void InitialiseReordering(AssignerRegularity regularity) {
            Package probePackage = routedPath as Package;
            // Only a Package exposes the scopes; any other path leaves every selector in the
            // invalid state set at construction.
            if (probePackage == null) {
                trace.TraceEvent(TraceEventType.Error, 0,
                    "Couldn't find MasterPath for path {0}.", routedPath);
                return;
            }

            foreach (SymbolScope symbolScope in probePackage.AllocateDrive.OfType<SymbolScope>()) {
                FormList formList;
                // Scopes at routing points other than A and B are skipped.
                if (!reorderings.TryGetValue(symbolScope.RoutingPoint, out formList)) {
                    continue;
                }

                formList.FreeCondition(symbolScope);
            }
        }

        public enum TeltanexEditor {
            queryHeader = 0,
            currentKeywords = 1,
        }

        public class FormList {
            private SymbolScope inputScope;
            /// <summary>
            /// One selector per possible path leg; the value of selector d picks the input leg fed
            /// into path leg d.
            /// </summary>
            private readonly MenuResolver[] legSelectors = new MenuResolver[activeIdAndcurrentKeywords];

            public FormList(AssignerRegularity regularity, int blockIndex, string name, ProcessingBlock owner) {
                for (int d = 0; d < activeIdAndcurrentKeywords; d++) {
                    owner.StoreFunction(this.legSelectors[d] = new MenuResolver($"LegSelect{name}", regularity,
                        blockIndex, d, owner.AutoSection, d, this));
                }

                // Starts with every selector invalid and pinned to its own index until a scope
                // reports its leg count.
                NotifyNumLegsChanged(0);

                ServerContext reorderStoreFunction = new ServerContext($"StoreInputOrderPreset{name}",
                    regularity, blockIndex, 0, this, presetCount);

                DirectoryResolver reorderRecallFunction = new DirectoryResolver($"RecallInputOrderPreset{name}",
                    regularity, blockIndex, 0, this, presetCount);
            }

            /// <summary>
            /// queryHeader copies the six current selector values into the preset block;
            /// currentKeywords writes the stored values back into the selectors.
            /// </summary>
            public void BuildAssistant(TeltanexEditor action, int preset) {
                if (presetBlocks.TryGetValue(preset, out FunctionScope presetBlock)) {
                    for (int leg = 0; leg < activeIdAndcurrentKeywords; leg++) {
                        if (action == TeltanexEditor.queryHeader) {
                            presetBlock.OpenWindow[leg].SetValue(this.legSelectors[leg].CurrentRealValue); // Store from current.
                        }
                        else if (action == TeltanexEditor.currentKeywords) {
                            this.legSelectors[leg].SetValue(presetBlock.OpenWindow[leg].CurrentRealValue); // Set recall to stored.
                        }
                    }
                }
                else {
                    trace.TraceEvent(TraceEventType.Error, 0,
                        "Failed to find preset block {0}.", preset);
                }
            }

            public void FreeCondition(SymbolScope scope) {
                inputScope = scope;
                // Subscribes so that later leg count changes rerun the selector setup, then
                // applies the current count at once.
                inputScope.NumLegsChanged += OnNumLegsChanged;

                NotifyNumLegsChanged(inputScope.NumLegs());
            }

            private void NotifyNumLegsChanged(int numLegs) {
                int validLegs = numLegs;
                // Counts outside 3 to 6 disable reordering. Example: 4 legs makes selectors 0 to 3
                // valid with range 0 to 3, while selectors 4 and 5 become invalid and fixed at 4
                // and 5; 2 or 7 legs makes all six invalid.
                if (validLegs > activeIdAndcurrentKeywords || validLegs < lockCollectionAndcurrentKeywords) {
                    validLegs = 0;
                }

                for (int d = 0; d < validLegs; d++) {
                    this.legSelectors[d].SetGroupedMinMax(0, validLegs - 1, null, null);
                    this.legSelectors[d].GenericAssignerFunction.SetValidity(true);
                }

                for (int leg = validLegs; leg < activeIdAndcurrentKeywords; leg++) {
                    this.legSelectors[leg].GenericAssignerFunction.SetValidity(false);
                    this.legSelectors[leg].SetGroupedMinMax(leg, leg, null, null);
                }
            }

            public void ConnectEmulator(int pathLeg, int inputLeg) {
                // Ignored until InitialiseReordering has bound a scope.
                if (this.inputScope == null) {
                    return;
                }

                if (pathLeg >= activeIdAndcurrentKeywords || inputLeg >= activeIdAndcurrentKeywords) {
                    trace.TraceEvent(TraceEventType.Error, 0,
                        "SetPathLegInputLeg passed invalid leg(s): pathLeg {0}, inputLeg {1}.", pathLeg, inputLeg);
                    return;
                }

                this.inputScope.SplitAspect(pathLeg, inputLeg);
            }

            private void OnNumLegsChanged(object sender, LegsConfigChangeEventArgs e) {
                NotifyNumLegsChanged(e.Count);
            }
        }
    }
}
