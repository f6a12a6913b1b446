using System.Collections.Generic;

using EnumGenericFunction = PRIRORA.GenericFunctionLib.EnumGenericFunction<PRIRORA.NetworkTypes.SoloBusToFeed>;

using PRIRORA.AudioServer.EffectsRackLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

using DisplayUtils = PRIRORA.DisplayUtils.StandardLegends;

namespace AudioServer
{
    /// <summary>
    /// A generic function choosing where the solo bus is fed. Changes are applied to
    /// the slots of the associated effects rack.
    /// </summary>
    internal class MenuItemLoader : EnumGenericFunction
    {
        /// <summary>Associated DeviceStack</summary>
        private readonly DeviceStack windowToken;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="nameToken">Resource ID string for assigner.</param>
        /// <param name="reasonCount">Assigner type.</param>
        /// <param name="syncObjectLength">Assigner index.</param>
        /// <param name="activeKeywords">Object controlled by assigner.</param>
        /// <param name="activeNames">Default assigner value - used to set default display.</param>
        /// <param name="colorEnabled">All possible assigner values.</param>
        /// <param name="reasonInstance">The effects rack whose slots are updated.</param>
        public MenuItemLoader(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, SoloBusToFeed activeNames, IEnumerable<SoloBusToFeed> colorEnabled, 
            DeviceStack reasonInstance)
            : base(EnumValueEventArgs<SoloBusToFeed>.GetEnumValueEventArgs(activeNames), colorEnabled, false)
        {
            // The rack is kept so each later change of feed choice can be pushed to all of its
            // slots.
            windowToken = reasonInstance;
            // The assigner, showfile storage and no-grouping handlers are registered together, so
            // the feed choice is shown, saved in the showfile and never grouped.
            SetFunctions(new EnumGenericAssignerFunction<SoloBusToFeed>(nameToken, reasonCount, syncObjectLength, activeKeywords, DisplayUtils.SoloBusAssignmentFunctionLegends, this, DisplayAs.DisplayAsEnum),
                new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Misc),
                new NoGenericGrouping(this));
        }

        #region private functions

        /// <summary>
        /// Called when we're about to pass assigner values to the displays.
        /// </summary>
        private void DeployAssistant()
        {
        }

        /// <summary>
        /// Causes any changes to our value to update the hardware, ie make it happen for real
        /// </summary>
        protected override void UpdateHardware()
        {
            // Every slot of the rack is told about the change, not only slots in use, so each one
            // picks up the new solo bus feed.
            foreach (EffectsRackSlot slot in windowToken.EffectRackSlots)
            {
                slot.ResolveAssistant();
            }
        }
        #endregion private functions

    }
}
