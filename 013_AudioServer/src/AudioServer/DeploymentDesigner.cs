/*
 * Holds the shared constructor logic for enum-valued functions. It builds one enum assigner shown
 * with the given legends and a grouping, which stands alone unless the regularity is a slave one
 * and is then linked to its master. It adds showfile storage unless the function is fixed, and
 * hands all three to SetFunctions. A fixed function also has its assigner input switched off.
 */
using System.Collections.Generic;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
#pragma warning disable 1591

namespace AudioServer
{
  abstract class DeploymentDesigner<TEnum> :
    EnumGenericFunction<TEnum>
    where TEnum : struct
  {
    protected DeploymentDesigner(string name, AssignerRegularity regularity, int regular, int index,
      string[] legends, TEnum defaultValue, bool isFixed, IEnumerable<TEnum> values = null)
      : base(new EnumValueEventArgs<TEnum>(defaultValue), values, false)
    {
      var assignerFunction = new EnumGenericAssignerFunction<TEnum>(
          name, regularity, regular, index, legends, this, DisplayAs.GroupedVerticalPriorityDimmedNonLegend);

      GenericGrouping grouping;
      if (!regularity.IsSlaveRegularity())
      {
        grouping = new NoGroupingMasterSlaveGenericGrouping(this);
      }
      else
      {
        grouping = new LinkToMasterSlaveGenericGrouping(this);
      }

      GenericStorage storage;
      if (!isFixed)
      {
        storage = new ShowfileStorageGenericStorage(this, projectItemType: GenericStorageProjectItemType.TransientIO);
      }
      else
      {
        storage = new NoGenericStorage(this);
      }
      SetFunctions(assignerFunction, storage, grouping);
      // Fixed functions both skip storage and get their assigner's input validity set to
      // SwitchOff.
      if (isFixed)
        assignerFunction.SetInputValidity(InputValidity.SwitchOff, true);
    }
  }
}
