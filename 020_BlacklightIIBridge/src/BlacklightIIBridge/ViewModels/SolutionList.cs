/*
 * Defines an attribute type whose constructor passes its output ID and device parameter to the
 * base, with null as the third argument.
 */
using PRIRORA.UIFramework.Assigner.Annotations;

using PRIRORA.BlacklightIIBridge;

namespace BlacklightIIBridge.ViewModels {
	internal class SolutionList: AssignableControlAttribute {
		public SolutionList(string outputID, DeviceParameterId firstLog) : base(outputID, firstLog, null)
		{
		}
	}
}
