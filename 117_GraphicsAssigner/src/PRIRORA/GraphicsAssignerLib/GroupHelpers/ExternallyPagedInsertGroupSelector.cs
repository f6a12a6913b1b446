namespace PRIRORA.GraphicsAssignerLib.GroupHelpers
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;

    using AssignerGroups;
    using AssignerLib;

    using NetworkTypes;

    /// <summary>
    /// Converter that changes the FunctionGroup used by Insert FunctionGroups based upon the page chosen by page selection functions.
    /// </summary>
    public class ExternallyPagedInsertGroupSelector : InsertGroupSelector
    {
        /// <summary>
        /// Name of the effect group of the currently selected page
        /// </summary>
        private string _selectedGroupName;

        /// <summary>
        /// Stores a page name and an effect FunctionGroup base name
        /// </summary>
        public class EffectPageEntry
        {
            public EffectPageEntry(string selectionFunctionName, string effectFunctionGroup)
            {
                this.SelectionFunctionName = selectionFunctionName;
                this.EffectFunctionGroup = effectFunctionGroup;
            }

            public string SelectionFunctionName
            {
                get;
                private set;
            }

            public string EffectFunctionGroup
            {
                get;
                private set;
            }
        }

        /// <summary>
        /// Helper for page selection by Selector
        /// </summary>
        private class PageSelectionFunction : AssignerFunction
        {
            /// <summary>
            /// parent
            /// </summary>
            private readonly ExternallyPagedInsertGroupSelector _owner;

            /// <summary>
            /// effect FunctionGroup base name of this page
            /// </summary>
            private readonly string _effectFunctionGroup;

            /// <summary>
            /// Initializes a new instance of the <see cref="PageSelectionFunction" /> class.
            /// </summary>
            /// <param name="selectionFunctionName">
            /// page selection function name.
            /// </param>
            /// <param name="effectFunctionGroup">
            /// effect FunctionGroup base name.
            /// </param>
            /// <param name="owner">
            /// The owning selector.
            /// </param>
            public PageSelectionFunction(string selectionFunctionName, string effectFunctionGroup, ExternallyPagedInsertGroupSelector owner)

                // registered as a function so that it receives input events
                : base(selectionFunctionName, AssignerRegularity.PerConsole, 0, 0, NetworkTypes.DisplayAs.DisplayAsNothing, null, InputValidity.InputValid, OutputValidity.OutputInvalid, DisplayUnits.DisplayUnitsUnknown, LedColourType.Green, true)
            {
                // The page is identified only by its effect group base name, which becomes the
                // group name for every path once this page is touched.
                _effectFunctionGroup = effectFunctionGroup;
                _owner = owner;
            }

            /// <summary>
            /// Called when control is selected or deselected
            /// </summary>
            /// <param name="e"></param>
            protected override void Input(ValueEventArgs e)
            {
                var switchValueEventArgs = e as SwitchValueEventArgs;
                if (switchValueEventArgs == null)
                {
                    InsertGroupSelector.Trace.TraceEvent(TraceEventType.Error, 0, "PageSelectionFunction received input of wrong type: {0}", e);
                    return;
                }

                // Only touch events select a page; release and other switch values are ignored.
                if (switchValueEventArgs.SwitchValue == SwitchEventType.PrePress || switchValueEventArgs.SwitchValue == SwitchEventType.PrePress)
                {
                    // update the page
                    _owner.SelectPage(_effectFunctionGroup);
                }
            }
        }
        
        /// <summary>
        /// ctor. 
        /// </summary>
        /// <param name="insertGroupSpecifiers"></param>
        /// <param name="insertAActiveFunctionId"></param>
        /// <param name="insertBActiveFunctionId"></param>
        /// <param name="parentGroupName"></param>
        /// <param name="swapPoint"></param>
        /// <param name="blankGroup"></param>
        /// <param name="effectPageEntries"></param>
        public ExternallyPagedInsertGroupSelector(FunctionGroupSpecifier[] insertGroupSpecifiers, NetworkFunctionId insertAActiveFunctionId, NetworkFunctionId insertBActiveFunctionId, string parentGroupName, string swapPoint, FunctionGroupId blankGroup, IEnumerable<EffectPageEntry> effectPageEntries)
            : base(insertGroupSpecifiers, insertAActiveFunctionId, insertBActiveFunctionId, parentGroupName, swapPoint, blankGroup)
        {
            // Each page function is created once here and kept by nothing in this class; it has to
            // stay registered with the assigner by its own base constructor to receive input.
            foreach (var e in effectPageEntries)
            {
                var assigner = new PageSelectionFunction(e.SelectionFunctionName, e.EffectFunctionGroup, this);
            }
        }

        /// <summary>
        /// This is called when the page selection function indicates a page change
        /// </summary>
        /// <param name="groupName">
        /// The effect group name of the selected page.
        /// </param>
        private void SelectPage(string groupName)
        {
            // store the group name used by GetGroupName
            this._selectedGroupName = groupName;

            // refresh the display
            ApplyGroup();
        }

        /// <summary>
        /// Name of the FunctionGroup.
        /// </summary>
        /// <param name="pathFunctionGroupSpecifier">
        /// </param>
        /// <returns>
        /// The <see cref="string" /> name.
        /// </returns>
        protected override string GetGroupName(FunctionGroupSpecifier pathFunctionGroupSpecifier)
        {
            // One page applies to every path, so the specifier is ignored. The name is null until
            // a page is touched, and until then every path shows the blank group.
            return _selectedGroupName;
        }

        /// <summary>
        /// Called when an effect slot at a path, or the global group name has changed and the functiongroup needs to be changed.
        /// </summary>
        /// <param name="insertFunctionGroupSpecifier"></param>
        /// <param name="rackSlotId"></param>
        protected override void SlotChanged(FunctionGroupSpecifier insertFunctionGroupSpecifier, EffectsRackSlotIdValueEventArgs rackSlotId)
        {
            // A slot change affects only its own path, while a page change goes through SelectPage
            // and reapplies every path.
            ApplyGroup(insertFunctionGroupSpecifier);
        }
    }

}
