using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Annotations;

namespace PRIRORA.MixedFormatStageBox.Annotations
{
	public sealed class InitialVersionFeatureAttribute : VersionActionAttribute
	{
		/// <summary>
		/// Tags the type with version 2.0 and the Add action.
		/// </summary>
		public InitialVersionFeatureAttribute () : base (ContractVersions.InitialVersion, VersionedAction.Add) { }
	}
}
