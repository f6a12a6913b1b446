/*
 * Passes a string and an AnalogueInputParameterId unchanged to the AssignableControlAttribute
 * constructor, filling its third argument with null.
 */
using PRIRORA.DanteStageBox;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace DanteStageBoxGUI.ViewModels
{
	internal class CommandDictionaryConditionSet : AssignableControlAttribute
	{
		public CommandDictionaryConditionSet(string wrapperLength, AnalogueInputParameterId wrapperAvailable) : base(wrapperLength, wrapperAvailable, null)
		{
		}
	}
}
