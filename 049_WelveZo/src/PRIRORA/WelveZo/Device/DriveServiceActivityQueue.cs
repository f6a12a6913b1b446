/*
 * Two internal interfaces: one exposes a trace source, a string and a flag, and the other adds two
 * more flags, methods that apply a single component value or a batch of component changes and
 * report success, and an event.
 */
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.WelveZo.Implementation;

namespace PRIRORA.WelveZo.Device
{
    internal interface WindowOptionsActivityQueue
    {
		TraceSource EditPartition { get; }

		string PrintCommand { get; }

		bool ExtractControl { get; }
    }

    internal interface DriveServiceActivityQueue
    {
        bool ExtractControl { get; }

        bool ReplaceAddin { get; }

        bool AllowsOfflineChanges { get; }

		bool CleanTemplate(RenraTroDeviceComponent component, object value);

		bool ExitConfig(IEnumerable<KeyValuePair<RenraTroDeviceComponent, object>> changes);

		event System.EventHandler generatorToken;
    }
}
