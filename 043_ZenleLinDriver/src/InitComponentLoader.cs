#region using

using System.ComponentModel.Composition;
using PRIRORA.ZenleLin.Driver;
using PRIRORA.UtilsLib;

#endregion

namespace ZenleLin.Driver
{
	/// <summary>
	/// Discovered through MEF only, so it looks unused to static analysis; loads the
	/// IZenleLinInitComponent start-up components.
	/// </summary>
	[Export(typeof(SymbolContextStubLoader))]
	// ReSharper disable once UnusedMember.Global - MEF
	internal sealed class InitComponentLoader : NodeStreamStubLoader<IZenleLinInitComponent>
	{
	}
}
