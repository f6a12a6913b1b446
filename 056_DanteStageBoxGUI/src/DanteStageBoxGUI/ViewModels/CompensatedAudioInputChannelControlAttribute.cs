/*
 * A sealed attribute that hands a name and a CompensatedAudioInputChannelParameterId to
 * AssignableControlAttribute.
 */
using PRIRORA.DanteStageBox;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace DanteStageBoxGUI.ViewModels
{
	internal sealed class CompensatedAudioInputChannelControlAttribute : AssignableControlAttribute
	{
		/// <summary>
		/// The typed parameter accepts only ids of that type, and the base's third argument is
		/// always null.
		/// </summary>
		public CompensatedAudioInputChannelControlAttribute(string name, CompensatedAudioInputChannelParameterId parameterId) : base(name, parameterId, null)
		{
		}
	}
}
