using System.Diagnostics;

namespace PRIRORA.WelveZo.Device
{
	/// <summary>
	/// Online state of a deployment. A store with offline changes enabled may report its online
	/// state as ambiguous.
	/// </summary>
	internal interface DeploymentInfo
	{
		TraceSource TraceSource { get; }
		string Name { get; }

		/// <summary>
		/// Could potentially lead to a <see cref="StoreOptions.IsOnlineAmbiguous"/> (if <see cref="StoreOptions.AllowsOfflineChanges"/>)
		/// </summary>
		// ReSharper disable once TooManyDeclarations
		bool IsOnline { get; }
	}
}
