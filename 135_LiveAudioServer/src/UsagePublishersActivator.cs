namespace LiveAudioServer
{
	using PRIRORA.UtilsLib.Composition;
	using System.ComponentModel.Composition;

	/// <summary>
	/// Imports and activates required assigners on startup.
	/// </summary>
	[Export(typeof(IServerBootstrapComponent))]
	internal sealed class UsagePublishersActivator : InitComponentImporter<PathStreamBuilderType>, IServerBootstrapComponent
	{
	}
}
