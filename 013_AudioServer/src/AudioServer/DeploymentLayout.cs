/*
 * Abstract base for enum functions with one legend per value. The constructor builds the assigner,
 * grouping and storage and hands all three to SetFunctions; derived classes supply the value type,
 * legends, default and allowed values.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	/// <summary>
	/// A basic level function that has specific legends for each available value.
	/// </summary>
	abstract class DeploymentLayout<T> : EnumGenericFunction<T>
		where T : struct
	{
		protected DeploymentLayout(string name, AssignerRegularity regularity, int channel, int subChannel,
			string[] legends, T defaultValue, bool isLevelInput, System.Collections.Generic.IEnumerable<T> allowedValues = null)
			:
				base(new EnumValueEventArgs<T>(defaultValue), allowedValues, false)
		{
			EnumGenericAssignerFunction<T> generatorAssignerFunction = new EnumGenericAssignerFunction<T>(name,
				regularity, channel, subChannel, legends, this);
			GenericGrouping genericGrouping;
			// Slave regularities get LinkToMasterSlaveGenericGrouping, and any other regularity
			// gets NoGroupingMasterSlaveGenericGrouping.
			if(!AssignerRegularityHelper.IsSlaveRegularity(regularity))
			{
				genericGrouping = new PRIRORA.GenericFunctionLib.GenericFunctionLib.NoGroupingMasterSlaveGenericGrouping(this);
			}
			else
			{
				genericGrouping = new LinkToMasterSlaveGenericGrouping(this);
			}
			GenericGrouping genericGroup = genericGrouping;
			GenericStorage genericStorage;
			// Only non-level inputs are saved to the showfile, under the output coefficient
			// frequencies item type; level inputs keep no stored value.
			if(!isLevelInput)
			{
				genericStorage = new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.OutputCoefficientFrequencies);
			}
			else
			{
				genericStorage = new NoGenericStorage(this);
			}
			GenericStorage genericStore = genericStorage;

			SetFunctions(generatorAssignerFunction, genericStore, genericGroup);
			// Level input validity is switched on for the same assigner object already handed to
			// SetFunctions.
			if(isLevelInput)
			{
				generatorAssignerFunction.SetInputValidity(InputValidity.Level, true);
			}
		}
	}
}
