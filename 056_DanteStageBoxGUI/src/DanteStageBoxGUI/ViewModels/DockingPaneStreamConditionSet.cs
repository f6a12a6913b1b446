/*
 * A sealed subclass of AssignableControlAttribute that forwards a string and a
 * CompensatedDeviceParameterId to its base constructor, with the third argument null.
 */
using PRIRORA.DanteStageBox;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace DanteStageBoxGUI.ViewModels
{
	internal sealed class DockingPaneStreamConditionSet : AssignableControlAttribute
	{
		public DockingPaneStreamConditionSet(string wrapperLength, CompensatedDeviceParameterId wrapperAvailable) : base(wrapperLength, wrapperAvailable, null)
		{
		}
	}
}
