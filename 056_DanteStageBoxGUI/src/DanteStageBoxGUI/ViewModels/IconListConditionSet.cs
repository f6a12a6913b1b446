/*
 * Passes a string and an AnalogueOutputParameterId unchanged to the AssignableControlAttribute
 * constructor, filling its third argument with null.
 */
using PRIRORA.DanteStageBox;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace DanteStageBoxGUI.ViewModels
{
	internal class IconListConditionSet : AssignableControlAttribute
	{
		public IconListConditionSet(string wrapperLength, AnalogueOutputParameterId wrapperAvailable) : base(wrapperLength, wrapperAvailable, null)
		{
		}
	}
}
