/*
 * Dynamics filter type selector with seven DynamicsFilterType choices and LowPass12 as its
 * default. The constructor passes the default and the list to the ContextSerializer base, then
 * attaches an enum assigner, snapshot storage and link grouping through SetFunctions. Value
 * changes reach UpdateHardware, which runs the base update before two DisconnectDockingPane calls.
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
    internal class ImageInvoker : ContextSerializer
    {
        /// <summary>
        /// Static field initializers run before any instance constructor, so the base receives an
        /// already filled list and default even though both fields are declared below.
        /// </summary>
        public ImageInvoker(String nameToken, AssignerRegularity reasonCount, Int32 syncObjectLength, Int32 activeKeywords, AssistantStream activeNames)
            : base(nameToken, reasonCount, syncObjectLength, activeKeywords, windowCount, activeNames, nextQuery)
        {
            // Snapshot storage saves into DisconnectDockingPane's AutoSection, and the assigner
            // labels each choice from FilterTypeLegends.
            base.SetFunctions(new EnumGenericAssignerFunction<DynamicsFilterType>(nameToken, reasonCount, syncObjectLength, activeKeywords, StandardLegends.FilterTypeLegends, this, DisplayAs.DisplayAsEnum | DisplayAs.DisplayAsEnum),
                new SnapshotStorageGenericStorage(this, DisconnectDockingPane.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }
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
            base.UpdateHardware();
            DisconnectDockingPane.DeleteMemory();
            DisconnectDockingPane.PublishDisk();
        }
    }
}
