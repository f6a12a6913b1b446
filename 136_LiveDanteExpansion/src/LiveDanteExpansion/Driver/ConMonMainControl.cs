/*
 * Exports a bootstrap component through MEF so the composition container can find it as an
 * IServerBootstrapComponent. Its base type imports the expansion's init components.
 */
using System.ComponentModel.Composition;
using PRIRORA.UtilsLib.Platform.Composition;

namespace LiveDanteExpansion.Driver
{

	class AssemblyInfoAttribute : System.Attribute
	{
		public AssemblyInfoAttribute(string str)
		{
		}
	}

	[Export(typeof(IServerBootstrapComponent))]
	internal sealed class LiveDanteExpansionBootstrapComponent : InitComponentImporter<PRIRORA.LiveDanteExpansion.Driver.ILiveDanteExpansionInitComponent>, IServerBootstrapComponent
	{
		/// <summary>
		/// MEF calls this private constructor when it composes, so construction tracing runs once
		/// for each instance it creates.
		/// </summary>
		[ImportingConstructor]
		private LiveDanteExpansionBootstrapComponent()
		{
			this.TraceConstruction();
		}

		public void TraceConstruction()
		{
			this.TraceConstructionExtension();
		}
	}
}
