/*
 * Passes a string and a DeviceParameterId unchanged to the AssignableControlAttribute constructor,
 * filling its third argument with null.
 */
using PRIRORA.DanteStageBox;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace DanteStageBoxGUI.ViewModels
{
	internal class OutlineHelperConditionSet : AssignableControlAttribute
	{
		public OutlineHelperConditionSet(string wrapperLength, DeviceParameterId wrapperAvailable) : base(wrapperLength, wrapperAvailable, null)
		{
		}
	}
}
