/*
 * A sealed subclass of AssignableControlAttribute that forwards a string and a
 * CompensatedAudioInputChannelParameterId to its base constructor, with the third argument null.
 */
using PRIRORA.DanteStageBox;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace DanteStageBoxGUI.ViewModels
{
	internal sealed class XmlFileTreeConditionSet : AssignableControlAttribute
	{
		public XmlFileTreeConditionSet(string wrapperLength, CompensatedAudioInputChannelParameterId wrapperAvailable) : base(wrapperLength, wrapperAvailable, null)
		{
		}
	}
}
