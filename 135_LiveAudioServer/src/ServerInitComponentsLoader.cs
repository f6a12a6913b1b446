/*
 * Bootstrap component built on InitComponentImporter for DatabaseSiteMemoryResolver, the type the
 * usage-function classes export. TraceConstruction only forwards to its extension method.
 */
using System.ComponentModel.Composition;
using PRIRORA.UtilsLib.Composition;

namespace LiveAudioServer
{
	[Export(typeof(IServerBootstrapComponent))]
	internal sealed class ServerInitComponentsLoader : InitComponentImporter<DatabaseSiteMemoryResolver>, IServerBootstrapComponent
	{
		public void TraceConstruction()
		{
			this.TraceConstructionExtension();
		}
	}
}
