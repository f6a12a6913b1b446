/*
 * Declares an abstract InsertGroupSelector whose only constructor is private and passes null for
 * every base argument, so no type outside its own body can derive from it; its overrides give an
 * empty group name and ignore slot changes.
 */
namespace GraphicsAssigner
{
  using PRIRORA.AssignerGroups;
  using PRIRORA.NetworkTypes;
  using PRIRORA.AssignerLib;
  using PRIRORA.GraphicsAssignerLib.GroupHelpers;
  using PRIRORA.GraphicsAssignerLib;


  internal abstract class DatabaseSerializerDatabaseEditor : InsertGroupSelector
  {
    private DatabaseSerializerDatabaseEditor()
        : base(null, null, null, null, null, null)
    {
    }

    protected override string GetGroupName(FunctionGroupSpecifier pathFunctionGroupSpecifier)
    {
      return string.Empty;
    }

    protected override void SlotChanged(FunctionGroupSpecifier insertFunctionGroupSpecifier, EffectsRackSlotIdValueEventArgs rackSlotId)
    {
    }
  }
}
