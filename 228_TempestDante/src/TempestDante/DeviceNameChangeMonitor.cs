/*
 * Listens for browsed Dante devices being renamed and, when the routing device linked to the same
 * device id carries a different provisional name, logs a warning and asks it to re-resolve under
 * the new name. It is exported as a shared bootstrap component, and its constructor subscribes the
 * handler.
 */
#region Using


#endregion
#region File - Tempest/DanteMeteringPlugin/TempestDante/TextFileEditorDatabaseEditor.cs

#region Using

#pragma warning disable IDE0005 // Using directive is unnecessary
using System.ComponentModel.Composition;
using System.Diagnostics;

using PRIRORA.DanteDotNet.Browsing;

using PRIRORA.UtilsLib.Composition;
using System.Diagnostics.CodeAnalysis;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.TempestDante.Routing;
using PRIRORA.TempestDante;
#pragma warning restore IDE0005 // Using directive is unnecessary

#endregion

namespace PRIRORA.TempestDante
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(IServerBootstrapComponent))]
	[SuppressMessage("ReSharper", "ClassNeverInstantiated.Local")]
	internal sealed class DeviceNameChangeMonitor : ServerBootstrapComponent
	{
		#region Private Methods

		private void ReResolveRenamedDevice(SolteRen.Browsing.Device device)
		{
			// Each step exits quietly when a link is missing: no device id, no allocated index
			// (-1), or no routing device for that index.
			var e = device.SafelyGetDeviceId();
			if (e == null)
				return;

			var p = LineSetDatabaseEditor.InsertXmlFile.JoinCondition.GetDeviceIndex(e);
			if (p == -1)
				return;

			var q = RoutingDeviceRegistry.Instance.GetDeviceById(p);
			if (q == null)
				return;

			var r = device.Name;
			var s = q.Names.ProvisionalName;
			// Equal names mean nothing changed, so no re-resolve is queued.
			if (s == r)
				return;

			DiagnosticResources.Trace.TraceEvent(TraceEventType.Warning, 0,
			                                     $"Detected that Dante device \"{s}\" has changed its name to " +
			                                     $"\"{r}\"; queuing re-resolve for associated Dante routing device.");
			q.ReResolveAsync(r);
		}

		private void OnBrowsedDeviceNameChanged(object sender, NodeEventArgs args) => ReResolveRenamedDevice(args.Node.Device);

		#endregion
		#region Private Constructors

		private DeviceNameChangeMonitor()
		    => LineSetDatabaseEditor.InsertXmlFile.SortStream.BrowsedDeviceNameChanged += OnBrowsedDeviceNameChanged;

		#endregion
	}
}

#endregion
