/*
 * Defines eight internal subclasses of AssignableControlAttribute that each narrow the base
 * constructor to a string plus one specific parameter-id type. Every constructor passes both
 * arguments to the base unchanged and always gives null as the third base argument. None of these
 * classes holds state or logic of its own.
 */
using PRIRORA.MixedFormatStageBox;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace MixedFormatStageBox.ViewModels
{
	internal class RegistryResolverMethodTree : AssignableControlAttribute
	{
		/// <summary>
		/// Because childWrapper is typed as AnalogueInputWithLineGainParameterId, passing an id of
		/// any other type fails to compile instead of reaching the base.
		/// </summary>
		public RegistryResolverMethodTree(string outputCollection, AnalogueInputWithLineGainParameterId childWrapper) : base(outputCollection, childWrapper, null)
		{
		}
	}
	
	internal class PartitionStreamMethodTree : AssignableControlAttribute
	{
		public PartitionStreamMethodTree(string outputCollection, AnalogueInputWithMicParameterId childWrapper) : base(outputCollection, childWrapper, null)
		{
		}
	}
	
	internal class PathManagerMethodTree : AssignableControlAttribute
	{
		public PathManagerMethodTree(string outputCollection, AnalogueInputParameterId childWrapper) : base(outputCollection, childWrapper, null)
		{
		}
	}
	
	internal class SolutionMethodTree : AssignableControlAttribute
	{
		public SolutionMethodTree(string outputCollection, AnalogueOutputParameterId childWrapper) : base(outputCollection, childWrapper, null)
		{
		}
	}
	
	internal class ConnectionResolverMethodTree : AssignableControlAttribute
	{
		/// <summary>
		/// This follows the same pattern with DeviceParameterId, and another id type would need its
		/// own subclass like these.
		/// </summary>
		public ConnectionResolverMethodTree(string outputCollection, DeviceParameterId childWrapper) : base(outputCollection, childWrapper, null)
		{
		}
	}
	
	internal class SolutionStackMethodTree : AssignableControlAttribute
	{
		public SolutionStackMethodTree(string outputCollection, DigitalInputParameterId childWrapper) : base(outputCollection, childWrapper, null)
		{
		}
	}
	
	internal class DatabaseInvokerMethodTree : AssignableControlAttribute
	{
		public DatabaseInvokerMethodTree(string outputCollection, DigitalInputPairParameterId childWrapper) : base(outputCollection, childWrapper, null)
		{
		}
	}
	
	internal class PathTableMethodTree : AssignableControlAttribute
	{
		/// <summary>
		/// Null is again the third base argument, as in every class here.
		/// </summary>
		public PathTableMethodTree(string outputCollection, DigitalOutputParameterId childWrapper) : base(outputCollection, childWrapper, null)
		{
		}
	}
}
