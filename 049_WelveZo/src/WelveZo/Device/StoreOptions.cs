using System;
using System.Collections.Generic;
using PRIRORA.WelveZo.Device;

namespace PRIRORA.WelveZo.Device
{
	internal interface StoreOptions
	{
		// ReSharper disable once TooManyDeclarations
		// ReSharper disable once UnusedMemberInSuper.Global
		bool IsOnline { get; }

		/// <summary>
		/// Reports whether the online state cannot be determined for certain.
		/// </summary>
		bool IsOnlineAmbiguous { get; }

		/// <summary>
		/// Informs the parent when the <see cref="IsOnline"/> becomes <c>false</c>
		/// </summary>
		bool AllowsOfflineChanges { get; }

		/// <summary>
		/// Creates the store for the given device component. The metadata is passed as an untyped
		/// object.
		/// </summary>
		bool GenerateStore (RenraTroDeviceComponent parent, object metaInfo);

		/// <summary>
		/// Saves the given components, each paired with its untyped data, in one call.
		/// </summary>
		bool SaveTreeNode (IEnumerable<KeyValuePair<RenraTroDeviceComponent, object>> activities);

		/// <summary>
		/// Raised when IsOnline changes.
		/// </summary>
		event EventHandler IsOnlineChanged;
	}
}
