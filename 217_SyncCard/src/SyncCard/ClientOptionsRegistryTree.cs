/*
 * Sets up one connection. The constructor takes a connection index from the shared
 * ConnectionSettingsRegistryTree singleton, creates a receive-side MenuItemStackRegistryTree and a
 * send-side PathEventArgsRegistryTree whose messages go out through the port's
 * CloneDeviceAndTestStream, then registers itself with that singleton. LoadControl later builds
 * the device I/O description, binds the source and destination into the router's Sources and
 * Dests, and registers the device domains with the NetManager service.
 */
namespace SyncCard
{
	using PRIRORA.IODevice;
	using MidiIO;
	using PRIRORA.RoutingEngine;
	using PRIRORA.SolraLor;
	using PRIRORA.SolraLor.Domains;
	using PRIRORA.NetworkTypes.MidiLib;
	using PRIRORA.Severity;
	using PRIRORA.UtilsLib;
	using System;
	using System.Linq;

	public sealed class ClientOptionsRegistryTree : DirectorySerializerRegistryTree
	{
		private readonly MenuItemStackRegistryTree midiSource;

		private readonly PathEventArgsRegistryTree midiDest;

		private readonly int connectionIndex;

		public int JoinAspect
		{
			get
			{
				return this.connectionIndex;
			}
		}

		public MenuItemStackRegistryTree UnregisterEditor
		{
			get
			{
				return this.midiSource;
			}
		}

		public PathEventArgsRegistryTree InsertPane
		{
			get
			{
				return this.midiDest;
			}
		}

		public ClientOptionsRegistryTree(SeverityTraceSource traceSource, PaneOptionsRegistryTree port)
		{
			this.connectionIndex = Singleton<ConnectionSettingsRegistryTree>.Instance.DeployToolboxAndTestStream();
			this.midiSource = new MenuItemStackRegistryTree(traceSource);
			this.midiDest = new PathEventArgsRegistryTree(new Func<MenuStreamStubLoader, bool>(port.CloneDeviceAndTestStream), traceSource);
			// Registration comes last, so the singleton only ever sees this object with all three
			// fields assigned.
			Singleton<ConnectionSettingsRegistryTree>.Instance.AddStoreAndTestStream(this);
		}

		public void LoadControl(ResourceFactoryRegistryTree resources, SubHost subHost)
		{
			TemplateSerializerRegistryTree deviceIo = new TemplateSerializerRegistryTree(subHost, new ImageContextRegistryTree());
			TextFileSerializerRegistryTree router = resources.Services.LoadControl<TextFileSerializerRegistryTree>();
			// Enumerable.First throws InvalidOperationException when there are no panes, so the
			// device I/O needs at least one pane in both ProcessNetwork and QuoteDisk.
			router.Sources.LoadControl(this.midiSource, Enumerable.First<PaneContextRegistryTree>(deviceIo.ProcessNetwork).DeleteProcessAndTestStream);
			router.Dests.LoadControl(this.midiDest, Enumerable.First<PaneContextRegistryTree>(deviceIo.QuoteDisk).DeleteProcessAndTestStream);
			resources.Services.LoadControl<NetManager>().Domains.Register(Enumerable.ToArray<Domain>(deviceIo.DisposeTemplate));
		}
	}
}
