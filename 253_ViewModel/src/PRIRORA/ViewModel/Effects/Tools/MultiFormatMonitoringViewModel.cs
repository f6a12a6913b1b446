/*
 * Builds the controls for a multi-format monitoring effect and links each one to an assigner scope
 * under a string key. The constructor creates a fixed set of LED switch, selectable real-value and
 * label controls, plus three fixed-length switch arrays, and registers all of them as children.
 * LoadInScope then binds every one of these instances by key. Single controls use their property
 * name as the key. Array elements use a prefix followed by their index. Because the constructor
 * creates the instances, LoadInScope binds the same objects that were registered as children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.Effects.Tools
{
    public class MultiFormatMonitoringViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// Holds three switches created in the constructor and bound under the keys
        /// "BassManagementLpOrder.0" through "BassManagementLpOrder.2".
        /// </summary>
        private readonly LedSwitchAssignerControlViewModel[] bassManagementLpOrder;
        /// <summary>
        /// Holds three switches bound under the keys "BassManagementHpOrder.0" through
        /// "BassManagementHpOrder.2".
        /// </summary>
        private readonly LedSwitchAssignerControlViewModel[] bassManagementHpOrder;
        /// <summary>
        /// Holds six switches bound under the keys "MuteLeg.0" through "MuteLeg.5".
        /// </summary>
        private readonly LedSwitchAssignerControlViewModel[] muteLeg;

        public MultiFormatMonitoringViewModel()
        {
            // Each property is assigned inside the argument list, and an assignment expression
            // yields the assigned value, so the same instance is both stored in the property and
            // registered as a child.
            AddChildren(InvertLeft = new LedSwitchAssignerControlViewModel(),
                MonoState = new LedSwitchAssignerControlViewModel(),
                MonoFromLeft = new LedSwitchAssignerControlViewModel(),
                MonoFromRight = new LedSwitchAssignerControlViewModel(),
                MonoFromLeftAndRight = new LedSwitchAssignerControlViewModel(),
                MonoToLeft = new LedSwitchAssignerControlViewModel(),
                MonoToRight = new LedSwitchAssignerControlViewModel(),
                MonoToLeftAndRight = new LedSwitchAssignerControlViewModel(),
                LeftRightReverse = new LedSwitchAssignerControlViewModel(),
                MainFolddown = new LedSwitchAssignerControlViewModel(),
                AlternateFolddown = new LedSwitchAssignerControlViewModel(),
                FolddownState = new LedSwitchAssignerControlViewModel(),
                BassManagementState = new LedSwitchAssignerControlViewModel(),
                BassManagementCrossoverFreq = new SelectableRealAssignerControlData(),
                BassManagementCrossoverFreqLabel = new LabelDisplayViewModel(),
                BassManagementLevel = new SelectableRealAssignerControlData(),
                BassManagementLevelLabel = new LabelDisplayViewModel(),
                BassManagementVisible = new LedSwitchAssignerControlViewModel(),
                Mute = new LedSwitchAssignerControlViewModel(),
                Solo = new LedSwitchAssignerControlViewModel());

            // Enumerable.Range(0, 3) yields 0, 1 and 2, and the lambda ignores the index, so only
            // the count matters. ToArray fixes the instances, so the objects registered here are
            // the ones later bound in LoadInScope.
            AddChildren(bassManagementLpOrder = Enumerable.Range(0, 3).Select(index => new LedSwitchAssignerControlViewModel()).ToArray());
            AddChildren(bassManagementHpOrder = Enumerable.Range(0, 3).Select(index => new LedSwitchAssignerControlViewModel()).ToArray());
            AddChildren(muteLeg = Enumerable.Range(0, 6).Select(index => new LedSwitchAssignerControlViewModel()).ToArray());
        }

        /// <summary>
        /// Returns a constant that identifies this effect's rack type, whatever the control state.
        /// </summary>
        public EffectsRackType EffectType
        {
            get { return EffectsRackType.MultiFormatMonitoring; }
        }

        public LedSwitchAssignerControlViewModel InvertLeft { get; private set; }

        public LedSwitchAssignerControlViewModel MonoState { get; private set; }

        public LedSwitchAssignerControlViewModel MonoFromLeft { get; private set; }

        public LedSwitchAssignerControlViewModel MonoFromRight { get; private set; }

        public LedSwitchAssignerControlViewModel MonoFromLeftAndRight { get; private set; }

        public LedSwitchAssignerControlViewModel MonoToLeft { get; private set; }

        public LedSwitchAssignerControlViewModel MonoToRight { get; private set; }

        public LedSwitchAssignerControlViewModel MonoToLeftAndRight { get; private set; }

        public LedSwitchAssignerControlViewModel LeftRightReverse { get; private set; }

        public LedSwitchAssignerControlViewModel MainFolddown { get; private set; }

        public LedSwitchAssignerControlViewModel AlternateFolddown { get; private set; }

        public LedSwitchAssignerControlViewModel FolddownState { get; private set; }

        public LedSwitchAssignerControlViewModel BassManagementState { get; private set; }

        public LedSwitchAssignerControlViewModel BassManagementVisible { get; private set; }

        public SelectableRealAssignerControlData BassManagementCrossoverFreq { get; private set; }

        public LabelDisplayViewModel BassManagementCrossoverFreqLabel { get; private set; }

        public SelectableRealAssignerControlData BassManagementLevel { get; private set; }

        public LabelDisplayViewModel BassManagementLevelLabel { get; private set; }

        /// <summary>
        /// Returns the backing array itself, so its elements are the same instances that were added
        /// as children and bound in LoadInScope.
        /// </summary>
        public LedSwitchAssignerControlViewModel[] BassManagementLpOrder
        { 
            get { return bassManagementLpOrder; }
        }

        public LedSwitchAssignerControlViewModel[] BassManagementHpOrder
        {
            get { return bassManagementHpOrder; }
        }

        public LedSwitchAssignerControlViewModel Mute { get; private set; }

        public LedSwitchAssignerControlViewModel Solo { get; private set; }

        public LedSwitchAssignerControlViewModel[] MuteLeg
        {
            get { return muteLeg; }
        }

        /// <summary>
        /// Binds every control created in the constructor. It must run after construction, because
        /// all the properties are set there.
        /// </summary>
        public void LoadInScope(AssignerScope assignerScope)
        {
            // The dictionary is keyed by control instance. Every instance here is a separate new
            // object, so no duplicate key makes the initializer throw.
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                {InvertLeft, "InvertLeft"}, {MonoState, "MonoState"},
                {MonoFromLeft, "MonoFromLeft"}, {MonoFromRight, "MonoFromRight"},
                {MonoFromLeftAndRight, "MonoFromLeftAndRight"}, {MonoToLeft, "MonoToLeft"}, {MonoToRight, "MonoToRight"}, {MonoToLeftAndRight, "MonoToLeftAndRight"},
                {LeftRightReverse, "LeftRightReverse"}, {MainFolddown, "MainFolddown"}, {AlternateFolddown, "AlternateFolddown"},
                {FolddownState, "FolddownState"}, {BassManagementState, "BassManagementState"},
                {BassManagementCrossoverFreq, "BassManagementCrossoverFreq"},
                {BassManagementCrossoverFreqLabel, "BassManagementCrossoverFreqLabel"},
                {BassManagementLevel, "BassManagementLevel"},
                {BassManagementLevelLabel, "BassManagementLevelLabel"},
                {BassManagementVisible, "BassManagementVisible"}, {Mute, "Mute"}, {Solo, "Solo"}
            });
            // Select with an index pairs each control with its position, and ToDictionary maps it
            // to the prefix plus that position. For example, the prefix "MuteLeg." with index 4
            // gives the key "MuteLeg.4". A control that appears twice in one sequence would make
            // ToDictionary throw.
            Action<IEnumerable<IBuildsAssignerControl>, string> buildIndexed = (controls, prefix) =>
                assignerScope.BuildAssignerControls(controls.Select((control, index) => new {vm = control, i = index})
                    .ToDictionary(entry => entry.vm, entry => prefix + entry.i));

            buildIndexed.Invoke(BassManagementLpOrder, "BassManagementLpOrder.");
            buildIndexed.Invoke(BassManagementHpOrder, "BassManagementHpOrder.");
            buildIndexed.Invoke(MuteLeg, "MuteLeg.");
        }
    }
}
