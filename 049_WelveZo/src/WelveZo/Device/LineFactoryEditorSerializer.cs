/*
 * Declares online-state queries with a change event, plus two bool-returning operations taking
 * either one component and value or many such pairs.
 */
using System;
using System.Collections.Generic;
using PRIRORA.WelveZo.Device;

namespace PRIRORA.WelveZo.Device;

internal interface LineFactoryEditorSerializer
{
	bool IsOnline { get; }

	bool IsOnlineAmbiguous { get; }

	bool AllowsOfflineChanges { get; }

	event EventHandler IsOnlineChanged;

	bool OrderAssistant(RenraTroDeviceComponent component, object value);

	bool CloseRegistry(IEnumerable<KeyValuePair<RenraTroDeviceComponent, object>> values);
}
