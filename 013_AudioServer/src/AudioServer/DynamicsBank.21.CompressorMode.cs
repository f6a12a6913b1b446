/*
 * Second dynamics filter type selector, set up the same way as ImageInvoker: seven
 * DynamicsFilterType choices, a LowPass12 default, an enum assigner, snapshot storage and link
 * grouping. It differs only in its hardware update. After the base UpdateHardware, it calls
 * AddActivity and then SaveEditor on DisconnectDockingPane.
 */
namespace AudioServer
{
    using System;
    using System.Collections.Generic;
    using PRIRORA.NetworkTypes;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.ModalDialogLib;
    using PRIRORA.DisplayUtils;

    /// <summary>
    /// Dynamics filter type selector.
    /// </summary>
    internal class MenuQueue : ContextSerializer
    {
        public MenuQueue(String nameToken, AssignerRegularity reasonCount, Int32 syncObjectLength, Int32 activeKeywords, AssistantStream activeNames)
            : base(nameToken, reasonCount, syncObjectLength, activeKeywords, windowCount, activeNames, nextQuery)
        {
            base.SetFunctions(new EnumGenericAssignerFunction<DynamicsFilterType>(nameToken, reasonCount, syncObjectLength, activeKeywords, StandardLegends.FilterTypeLegends, this, DisplayAs.DisplayAsEnum | DisplayAs.DisplayAsEnum),
                new SnapshotStorageGenericStorage(this, DisconnectDockingPane.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        /// <summary>
        /// This list is separate from ImageInvoker's, so editing it changes only what this control
        /// passes to its base, in this order.
        /// </summary>
        public static readonly List<DynamicsFilterType> nextQuery = new List<DynamicsFilterType>
        {
            DynamicsFilterType.LowPass12,
            DynamicsFilterType.LowPass18,
            DynamicsFilterType.LowPass24,
            DynamicsFilterType.HighPass12,
            DynamicsFilterType.HighPass18,
            DynamicsFilterType.HighPass24,
            DynamicsFilterType.BandPass,
        };

        private static readonly EnumValueEventArgs<DynamicsFilterType> windowCount = EnumValueEventArgs<DynamicsFilterType>.GetEnumValueEventArgs(DynamicsFilterType.LowPass12);


        protected override void UpdateHardware()
        {
            // The base update runs first, so AddActivity and SaveEditor always follow whatever the
            // base sends.
            base.UpdateHardware();
            DisconnectDockingPane.AddActivity();
            DisconnectDockingPane.SaveEditor();
        }
    }
}
