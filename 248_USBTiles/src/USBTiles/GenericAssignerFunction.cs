/*
 * Wraps the base assigner function so callers give only name, regularity, group and index, while
 * every other base argument is a fixed constant.
 */
namespace USBTiles
{
	using PRIRORA.AssignerLib;
	using PRIRORA.NetworkTypes;
	
	
	internal class GenericAssignerFunction : AssignerFunction
	{
		
		public GenericAssignerFunction(string name, AssignerRegularity regularity, int group, int index) : 
				base(name, regularity, group, index, ((DisplayAs)(54)), ((ValueEventArgs)(null)), ((InputValidity)(2)), ((OutputValidity)(2)), ((DisplayUnits)(1)), ((LedColourType)(0)), true)
		{
		}
	}
}
