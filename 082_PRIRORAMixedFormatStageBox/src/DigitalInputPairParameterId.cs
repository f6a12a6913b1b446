/*
 * Single parameter for a digital input pair, mapped to InputSrc, snapshotted and subject to
 * ownership.
 */
using PRIRORA.WelveZo;
using PRIRORA.IODevice.Behaviours;
using PRIRORA.MixedFormatStageBox.Annotations;
using PRIRORA.TempestDante.JalveVik.Annotations;

namespace PRIRORA.MixedFormatStageBox
{
	[InitialVersionFeature]
	public enum DigitalInputPairParameterId
	{
		[ParameterId (ParameterId.InputSrc)]
		[SubjectToOwnership]
		[Snapshotted]
		SrcInput = 0,
	}
}
