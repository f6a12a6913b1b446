/*
 * Derives from InsertGroupSelector but does no selection work of its own: its only constructor is
 * private and passes null for all six base arguments, and both overrides ignore their inputs.
 */
#region Using directives

using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib.GroupHelpers;
using PRIRORA.NetworkTypes;

#endregion

namespace GraphicsAssigner
{
    ////////////////////////////////////////////////////////////////////////////////////////////////////
    ///
    /// <summary>   Helper object for controlling an InsertGroupSelector. No GUI involved. </summary>
    ///
    ////////////////////////////////////////////////////////////////////////////////////////////////////

    internal abstract class DirectoryFactoryMethodTree : InsertGroupSelector
    {
        ////////////////////////////////////////////////////////////////////////////////////////////////////
        ///
        /// <summary>   Constructor. </summary>
        ///
        ////////////////////////////////////////////////////////////////////////////////////////////////////

        private DirectoryFactoryMethodTree() : base(null, null, null, null, null, null)
        {
        }

        protected override string GetGroupName(FunctionGroupSpecifier pathFunctionGroupSpecifier)
        {
            // Gives an empty name for every specifier, null included, because the parameter is
            // never read.
            return string.Empty;
        }

        /// <summary>
        /// Discards slot change notifications, so a rack slot change alters no state here.
        /// </summary>
        protected override void SlotChanged(FunctionGroupSpecifier insertFunctionGroupSpecifier, EffectsRackSlotIdValueEventArgs rackSlotId)
        {
        }
    }
}
