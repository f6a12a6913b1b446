/*
 * Abstract audio input channel that is also a transmitted channel, and that pins its ownership
 * domain to stage rack patching for every subclass.
 */
using PRIRORA.SolraLor.Domains;
using PRIRORA.WelveZo.Ownership;

namespace PRIRORA.DanteStageBox.Driver
{
	internal abstract partial class FunctionEditorSymbolSite : PRIRORA.TempestDante.IODevice.AudioInputChannel, PRIRORA.TempestDante.IODevice.ITransmittedChannel
	{
		protected FunctionEditorSymbolSite(Slot activeSession, int parentLock) : this(activeSession, parentLock, false)
		{

		}

		/// <summary>
		/// Sealed, so no subclass can report a different domain.
		/// </summary>
		public sealed override DomainId? OwnershipDomainId => DomainId.StageRackPatching;
	}
}
